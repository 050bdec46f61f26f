/*
 * Implements a console command that removes a registered purge request from a server.
 * TryValidateArguments reads one purge id and an optional --server. DoExecute fetches the report,
 * checks that its status allows deletion and calls TryUnregisterPurgeRequest. There is no
 * confirmation prompt and no owner check before the call. A refusal for not being the owner comes
 * back as a CmException and becomes the not-owner message. Each failure prints one error and
 * returns 1.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Purge;
using Codice.CM.Interfaces;

namespace Codice.Client.Cm.Commands
{
    class PurgeUnregisterCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE_UNREGISTER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE_UNREGISTER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE_UNREGISTER");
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

            // --server is the only option allowed here; it is read below.
            if (!CheckCommandOptions.Check(cla, new string[] { "--server" }, out errorMessage))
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

            validatedArguments = new Arguments()
            {
                Server = server,
                PurgeId = purgeId
            };

            return true;
        }

        static int DoExecute(Arguments arguments, ICmdNotifier notifier)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(arguments.Server);

            // The report is fetched only to confirm that the id exists and to read its status.
            PurgeReport report = itemHandler.GetPurgeReport(
                arguments.PurgeId, PurgeReportOptions.None);

            if (report == null)
            {
                notifier.NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.INVALID_PURGE_REQUEST_NOT_EXIST),
                        arguments.PurgeId));
                return 1;
            }

            // The error text comes from GetPurgeStatusError.ForUnregister, so the message depends
            // on the refusing status.
            if (!CheckPurgeStatus.CanBeDeleted(report.Status))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    GetPurgeStatusError.ForUnregister(report.Status)));
                return 1;
            }

            try
            {
                // A false result gives a generic unregister error.
                if (!itemHandler.TryUnregisterPurgeRequest(arguments.PurgeId))
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ERROR_PURGE_UNREGISTER));
                    return 1;
                }
            }
            catch (CmException ex)
            {
                // Only the CmException with this KeyMessage is handled. Any other is rethrown with
                // "throw;", which keeps its stack trace.
                if (ex.KeyMessage != "PURGE_CAN_ONLY_BE_DELETED_BY_ITS_OWNER")
                    throw;

                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ERROR_PURGE_NOT_OWNER));
                return 1;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MSG_PURGE_UNREGISTERED));
            return 0;
        }

        class Arguments
        {
            internal string Server;
            internal Guid PurgeId;
        }
    }
}
