/*
 * Implements a console command that lists purge history from a server, with paging, sort order and
 * an optional verbose mode. TryValidateArguments turns --skip, --limit, --sort, --verbose and
 * --server into an Arguments instance, and DoExecute passes them to GetPurgeHistory and prints the
 * result. Without --verbose it asks only for summaries and prints one id and status per line. With
 * --verbose it prints a block per entry with dates, totals and per-file-type lines. Any argument
 * error prints one message and returns 1.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Purge;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    class PurgeHistoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE_HISTORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE_HISTORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE_HISTORY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            if (!TryValidateArguments(cla,
                    UnityOrgResolver,
                    out Arguments arguments,
                    out string errorMessage))
            {
                cmdNotifier.NotifyError(errorMessage);
                return 1;
            }

            return DoExecute(arguments, cmdNotifier);
        }

        /// <summary>
        /// Takes no positional argument. Every setting comes from options, and an absent option
        /// keeps the default set below.
        /// </summary>
        bool TryValidateArguments(
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver,
            out Arguments validatedArguments,
            out string errorMessage)
        {
            validatedArguments = null;

            var options = new List<string>() {
                "--skip",
                "--limit",
                "--sort",
                "--verbose",
                "--server"
            };

            if (!CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                return false;
            }

            // Any positional argument makes the usage text the error.
            if (cla.ReadArgument() != null)
            {
                errorMessage = DoGetUsage();
                return false;
            }

            int start = 0;
            // Skip starts at 0, and int.MaxValue leaves the count uncapped unless --limit is
            // given.
            int limit = int.MaxValue;
            OrderType orderType = OrderType.NoOrderOrTop;

            if (cla.TryGetOption("--skip", out string optionValue))
            {
                // Values that are not integers, or are negative, are rejected, while 0 is accepted
                // for both --skip and --limit. For example, "--skip -1" gives the invalid-value
                // error for --skip followed by the usage text.
                if (!int.TryParse(optionValue, out start) || start < 0)
                {
                    errorMessage = GetInvalidValueForOptionError("--skip", optionValue);
                    return false;
                }
            }

            if (cla.TryGetOption("--limit", out optionValue))
            {
                if (!int.TryParse(optionValue, out limit) || limit < 0)
                {
                    errorMessage = GetInvalidValueForOptionError("--limit", optionValue);
                    return false;
                }
            }

            if (cla.TryGetOption("--sort", out optionValue))
            {
                // Only "asc" and "desc" are accepted, after trimming and matched case-sensitively.
                // Without --sort the order stays NoOrderOrTop.
                switch (optionValue.Trim())
                {
                    case "asc":
                        orderType = OrderType.Asc;
                        break;
                    case "desc":
                        orderType = OrderType.Desc;
                        break;
                    default:
                        errorMessage = GetInvalidValueForOptionError("--sort", optionValue);
                        return false;
                }
            }

            // --verbose is a flag that is only checked for presence.
            bool isVerbose = cla.ContainsOption("--verbose");

            // Without --server the default comes from TryGetPurgeServer, and the command stops if
            // no default is found.
            if (!cla.TryGetOption("--server", out string server))
            {
                if (!TryGetPurgeServer.TryGet(out server))
                {
                    errorMessage = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorDefaultWorkspaceRequired);
                    return false;
                }
            }

            server = ResolveServer.FromUserInput(server, unityOrgResolver);

            // Verbose mode asks for full entries with PurgeHistoryOptions.None. Otherwise only the
            // summary is requested, and the short output uses just each entry's id and status.
            validatedArguments = new Arguments()
            {
                Server = server,
                Start = start,
                Limit = limit,
                SortType = orderType,
                Options = isVerbose ? PurgeHistoryOptions.None : PurgeHistoryOptions.OnlySummary,
                IsVerbose = isVerbose
            };

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Skip, limit and sort are only passed on to GetPurgeHistory, and this method prints the
        /// entries in the order it receives them.
        /// </summary>
        static int DoExecute(Arguments arguments, ICmdNotifier notifier)
        {
            PurgeHistoryResult historyResult = CmConnection.Get().GetItemHandler(
                arguments.Server).GetPurgeHistory(
                    arguments.Start,
                    arguments.Limit,
                    arguments.SortType,
                    arguments.Options);

            if (!arguments.IsVerbose)
            {
                foreach (PurgeHistoryEntry entry in historyResult.History)
                {
                    // Short mode prints one line per entry in the form "<id> <status>", with no
                    // totals or file types.
                    notifier.NotifyMessage(entry.Id.ToString() + " " + entry.Status.ToString());
                }
                return 0;
            }

            foreach (PurgeHistoryEntry entry in historyResult.History)
            {
                // Totals are reset for each entry and summed over its file types, so null
                // FileTypes leaves them at 0.
                long numRevisions = 0;
                long storageSizeInBytes = 0;
                if (entry.FileTypes != null)
                {
                    foreach (PurgeHistoryEntry.FileType fileType in entry.FileTypes)
                    {
                        numRevisions += fileType.NumRevisions;
                        storageSizeInBytes += fileType.StorageSizeInBytes;
                    }
                }

                // The start date appears for any status ordered at or after Running in
                // PurgeStatus, and the end date only for Completed. Each date carries its own
                // newline or is an empty string, so a skipped date leaves no blank line. For
                // example, a Running entry shows a start date but no end date.
                notifier.NotifyMessage(string.Format(
                    "PurgeId: {1}{0}" +
                    "Repository: {2}{0}" +
                    "Author: {3}{0}" +
                    "Status: {4}{0}" +
                    "{5}{6}" +
                    "Purge size: {7} revisions, {8}",
                    Environment.NewLine,
                    entry.Id,
                    entry.RepositoryName,
                    UserInfo.Get().GetNameFromSeidOnServer(arguments.Server, entry.Owner),
                    entry.Status,
                    entry.Status >= PurgeStatus.Running ?
                        "Purge start date: " + entry.StartUtcTimeStamp.ToLocalTime().ToString() + Environment.NewLine :
                        string.Empty,
                    entry.Status == PurgeStatus.Completed ?
                        "Purge end date: " + entry.EndUtcTimeStamp.ToLocalTime().ToString() + Environment.NewLine :
                        string.Empty,
                    numRevisions,
                    BaseServices.GetFileSizeStr(storageSizeInBytes)));

                // The per-file-type lines follow the entry's header, and no blank line separates
                // one entry from the next.
                if (entry.FileTypes != null)
                {
                    foreach (PurgeHistoryEntry.FileType fileType in entry.FileTypes)
                    {
                        notifier.NotifyMessage(string.Format(
                            "{0}: {1} revisions, {2}",
                            fileType.Extension,
                            fileType.NumRevisions,
                            BaseServices.GetFileSizeStr(fileType.StorageSizeInBytes)));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds the localized invalid-value message naming the option and its value, then adds
        /// the usage text on a new line.
        /// </summary>
        string GetInvalidValueForOptionError(string option, string value)
        {
            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ERROR_INVALID_VALUE_FOR_OPTION,
                option,
                value) + Environment.NewLine + DoGetUsage();
        }

        /// <summary>
        /// Holds the validated options, with Options and IsVerbose kept consistent by
        /// TryValidateArguments.
        /// </summary>
        class Arguments
        {
            internal string Server;
            internal int Start;
            internal int Limit;
            internal OrderType SortType;
            internal PurgeHistoryOptions Options;
            internal bool IsVerbose;
        }
    }
}
