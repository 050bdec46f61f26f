/*
 * Implements a console command that runs a registered purge on a server after several checks and a
 * yes/no prompt. Execute turns the command line into an Arguments instance holding a purge id and
 * a resolved server. DoExecute then fetches the purge report and stops if the report is missing,
 * if its status is not ready to run, or if the caller is not its owner. Otherwise it prints a
 * summary through PrintConfirmationReport and asks for confirmation, and only a Yes answer reaches
 * TryExecutePurge. The exit code is 1 for any error and 0 for success or a declined prompt.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Find;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.AttributeChecker;
using Codice.CM.Common.Purge;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    class PurgeExecuteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE_EXECUTE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE_EXECUTE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE_EXECUTE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // The command is its own ICmdNotifier, so errors and messages go out through the base
            // console command.
            ICmdNotifier cmdNotifier = this;

            if (!TryValidateArguments(cla,
                    UnityOrgResolver,
                    out Arguments arguments,
                    out string errorMessage))
            {
                cmdNotifier.NotifyError(errorMessage);
                return 1;
            }

            // The prompt is built only after validation succeeds, writing through the console
            // printer and reading from the console reader.
            UserAnswer userAnswer = new UserAnswer(
                GetConsolePrinter(), GetConsoleReader());
            return DoExecute(arguments, userAnswer, cmdNotifier);
        }

        /// <summary>
        /// Fills validatedArguments only on success. On each false return it stays null, and
        /// errorMessage holds the checker's message, the usage text or a localized error.
        /// </summary>
        bool TryValidateArguments(
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver,
            out Arguments validatedArguments,
            out string errorMessage)
        {
            validatedArguments = null;

            var options = new List<string>() {
                "--server"
            };

            // The checker's own message is passed back unchanged when the command line does not
            // fit this option list.
            if (!CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                return false;
            }

            // The purge id is the first positional argument, and without one the usage text is the
            // error.
            string rawPurgeId = cla.ReadArgument();

            if (string.IsNullOrEmpty(rawPurgeId))
            {
                errorMessage = DoGetUsage();
                return false;
            }

            // A string that parses but yields Guid.Empty is rejected the same way as one that does
            // not parse.
            if (!TryParsePurgeId.TryParse(rawPurgeId, out Guid purgeId)
                || purgeId == Guid.Empty)
            {
                errorMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ERROR_PURGE_INVALID_ID,
                    rawPurgeId);
                return false;
            }

            // A second positional argument makes the usage text the error, so the id must stand
            // alone.
            if (cla.ReadArgument() != null)
            {
                errorMessage = DoGetUsage();
                return false;
            }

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

            // Both an explicit and a default server pass through ResolveServer.FromUserInput, so
            // DoExecute always receives the resolved form.
            server = ResolveServer.FromUserInput(server, unityOrgResolver);

            validatedArguments = new Arguments()
            {
                Server = server,
                PurgeId = purgeId
            };

            return true;
        }

        /// <summary>
        /// The checks run in this order: the report exists, its status is ready to run, and the
        /// current user owns it. Each failure prints one error and returns 1 before anything is
        /// printed or asked.
        /// </summary>
        static int DoExecute(
            Arguments arguments,
            UserAnswer userAnswer,
            ICmdNotifier notifier)
        {
            IItemHandler itemHandler = CmConnection.Get()
                .GetItemHandler(arguments.Server);

            PurgeReport report = itemHandler.GetPurgeReport(
                arguments.PurgeId, PurgeReportOptions.None);

            if (report == null)
            {
                notifier.NotifyError(
                    string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.INVALID_PURGE_REQUEST_NOT_EXIST),
                        arguments.PurgeId));
                return 1;
            }

            if (!CheckPurgeStatus.IsReadyToRun(report.Status))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(GetPurgeStatusError.ForExecute(report.Status)));
                return 1;
            }

            // The current user's id from FindSeidResolver must equal report.Owner, so only the
            // purge's owner can run it.
            if (!((ISeidResolver)new FindSeidResolver(arguments.Server))
                    .GetCurrentUser().Equals(report.Owner))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ERROR_PURGE_NOT_OWNER));
                return 1;
            }

            PrintConfirmationReport(arguments.Server, report, notifier);

            // Any answer other than Yes ends the command with 0 and nothing is executed, so
            // declining is not an error.
            if (userAnswer.AskYesNo(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MSG_PURGE_EXECUTE_CONFIRMATION,
                    arguments.PurgeId,
                    ResolveServer.ToDisplayString(arguments.Server)))
                != UserAnswer.Answer.Yes)
            {
                return 0;
            }

            // A false result from TryExecutePurge gives a generic execute error and exit code 1.
            if (!itemHandler.TryExecutePurge(arguments.PurgeId))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ERROR_PURGE_EXECUTE));
                return 1;
            }

            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MSG_PURGE_EXECUTED));
            return 0;
        }

        /// <summary>
        /// Prints a header with totals, then one line per file type, then a blank line, all before
        /// DoExecute asks its question.
        /// </summary>
        static void PrintConfirmationReport(
            string server,
            PurgeReport report,
            ICmdNotifier notifier)
        {
            // Totals are summed in long across file types. For example, .psd with 3 revisions and
            // .fbx with 2 gives "Purge size: 5 revisions" plus the sum of both sizes through
            // GetFileSizeStr. With null FileTypes both totals stay 0.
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

            // {0} is the newline, so the fields start at {1}, and the owner id is turned into a
            // name on this server.
            notifier.NotifyMessage(string.Format(
                "PurgeId: {1}{0}" +
                "Repository: {2}{0}" +
                "Author: {3}{0}" +
                "Status: {4}{0}" +
                "Purge size: {5} revisions, {6}",
                Environment.NewLine,
                report.Id,
                report.RepositoryName,
                UserInfo.Get().GetNameFromSeidOnServer(server, report.Owner),
                report.Status,
                numRevisions,
                BaseServices.GetFileSizeStr(storageInBytes)));

            // When there are no file types, only the header is printed.
            if (report.FileTypes == null)
                return;

            foreach (PurgeReport.FileType fileType in report.FileTypes)
            {
                notifier.NotifyMessage(string.Format(
                    "{0}: {1} revisions, {2}",
                    fileType.Extension,
                    fileType.NumRevisions,
                    BaseServices.GetFileSizeStr(fileType.StorageSizeInBytes)));
            }

            // The empty message leaves a blank line before the confirmation question.
            notifier.NotifyMessage(string.Empty);
        }

        /// <summary>
        /// Holds the validated input: the resolved server and a non-empty purge id.
        /// </summary>
        class Arguments
        {
            internal string Server;
            internal Guid PurgeId;
        }
    }
}
