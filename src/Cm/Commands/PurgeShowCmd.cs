/*
 * Implements a console command that prints the report of one purge request. TryValidateArguments
 * takes a single purge id plus --verbose and --server. DoExecute fetches the report and prints a
 * header with totals, then one line per file type. With --verbose the report is requested with
 * file and revision details, and any items and revisions present are printed under their file
 * type, indented by two and four spaces. A missing report or bad arguments print one error and
 * return 1.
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
    class PurgeShowCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE_SHOW");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE_SHOW");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE_SHOW");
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

        bool TryValidateArguments(
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver,
            out Arguments validatedArguments,
            out string errorMessage)
        {
            validatedArguments = null;

            var options = new List<string> {
                "--verbose",
                "--server"
            };

            if (!CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                return false;
            }

            // The purge id must be the only positional argument, and neither an empty id nor one
            // parsing to Guid.Empty is accepted.
            string rawPurgeId = cla.ReadArgument();

            if (string.IsNullOrEmpty(rawPurgeId))
            {
                errorMessage = DoGetUsage();
                return false;
            }

            if (!TryParsePurgeId.TryParse(rawPurgeId, out Guid purgeId)
                || purgeId == Guid.Empty)
            {
                errorMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ERROR_PURGE_INVALID_ID,
                    rawPurgeId);
                return false;
            }

            if (cla.ReadArgument() != null)
            {
                errorMessage = DoGetUsage();
                return false;
            }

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

            // --verbose combines IncludeFileDetails and IncludeRevisionDetails, and otherwise None
            // is sent.
            validatedArguments = new Arguments()
            {
                Server = server,
                PurgeId = purgeId,
                Options = isVerbose ? 
                    PurgeReportOptions.IncludeFileDetails | PurgeReportOptions.IncludeRevisionDetails : 
                    PurgeReportOptions.None
            };

            return true;
        }

        /// <summary>
        /// Unlike the execute and unregister commands, no status or owner check is made, so any
        /// existing report is shown.
        /// </summary>
        static int DoExecute(Arguments arguments, ICmdNotifier notifier)
        {
            PurgeReport report = CmConnection.Get().GetItemHandler(arguments.Server)
                .GetPurgeReport(arguments.PurgeId, arguments.Options);

            if (report == null)
            {
                notifier.NotifyError(
                    string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.INVALID_PURGE_REQUEST_NOT_EXIST),
                        arguments.PurgeId));
                return 1;
            }

            // Revisions and sizes are added up over the file types, so null FileTypes shows 0
            // revisions in the header.
            long storageInBytes = 0;
            long numRevisions = 0;
            if (report.FileTypes != null)
            {
                foreach (PurgeReport.FileType fileType in report.FileTypes)
                {
                    storageInBytes += fileType.StorageSizeInBytes;
                    numRevisions += fileType.NumRevisions;
                }
            }

            // {0} is the newline. {5} holds the completion line with its own newline only for
            // Completed, and is an empty string otherwise, so no gap is left.
            notifier.NotifyMessage(string.Format(
                "PurgeId: {1}{0}" +
                "Repository: {2}{0}" +
                "Author: {3}{0}" +
                "Status: {4}{0}" +
                "{5}" +
                "Purge size: {6} revisions, {7}",
                Environment.NewLine,
                report.Id,
                report.RepositoryName,
                UserInfo.Get().GetNameFromSeidOnServer(arguments.Server, report.Owner),
                report.Status,
                report.Status == PurgeStatus.Completed ? "Completion date: " +
                    report.FinishedUtcTimeStamp.ToLocalTime().ToString() + Environment.NewLine : 
                        string.Empty,
                numRevisions,
                BaseServices.GetFileSizeStr(storageInBytes)));

            // Without file types the command ends after the header and still returns 0.
            if (report.FileTypes == null)
                return 0;

            foreach (PurgeReport.FileType fileType in report.FileTypes)
            {
                notifier.NotifyMessage(string.Format(
                    "{0}: {1} revisions, {2}",
                    fileType.Extension,
                    fileType.NumRevisions,
                    BaseServices.GetFileSizeStr(fileType.StorageSizeInBytes)));

                // Null item and revision lists are skipped, so a report without details prints
                // only the file-type lines.
                if (fileType.Items == null)
                    continue;

                foreach (PurgeReport.Item item in fileType.Items)
                {
                    notifier.NotifyMessage(string.Format(
                        "  {0}: ({1} revisions, {2})",
                        item.Path,
                        item.NumRevisions,
                        BaseServices.GetFileSizeStr(item.StorageSizeInBytes)));

                    if (item.Revisions == null)
                        continue;

                    // Prints one line per revision with its changeset, size, branch, owner name
                    // resolved on this server and local creation time.
                    foreach(PurgeReport.Revision revision in item.Revisions)
                    {
                        notifier.NotifyMessage(string.Format(
                            "    cs:{0}, size {1}, br:{2}, by {3}, at {4}",
                            revision.ChangesetId,
                            BaseServices.GetFileSizeStr(revision.StorageSizeInBytes),
                            revision.BranchName,
                            UserInfo.Get().GetNameFromSeidOnServer(arguments.Server, revision.Owner),
                            revision.CreationUtcTimeStamp.ToLocalTime()));
                    }
                }
            }

            return 0;
        }

        class Arguments
        {
            internal string Server;
            internal Guid PurgeId;
            internal PurgeReportOptions Options;
        }
    }
}
