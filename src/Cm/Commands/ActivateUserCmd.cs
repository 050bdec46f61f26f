/*
 * Implements the activateuser command: it accepts only --server, resolves one target server, then
 * tries to activate every user name given as an argument. Each name is tried even after another
 * fails. The exit code is 1 if any activation failed or no name was given, and 0 otherwise.
 */
using System;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.Common.Connection;
using CmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    internal class ActivateUserCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_ACTIVATEUSER");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_ACTIVATEUSER");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_ACTIVATEUSER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            int commandResult = 0;

            string[] validOptions = { "--server" };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // When --server is absent its null value is passed as is to GetServerNameOrDefault
            // with UnityOrgResolver; the resulting server is used for every user in the loop.
            string server = GetServerNameOrDefault(cla["--server"], UnityOrgResolver);

            string userName;
            while ((userName = cla.ReadArgument()) != null)
            {
                if (!ActivateUser(
                    notifier, userName, server))
                {
                    // A failure only marks the overall result and the loop goes on, so for names a
                    // and b where a is not found, b is still activated and the command returns 1.
                    commandResult = 1;
                }
            }

            // With no names the loop never ran and the result is still 0, so this check turns that
            // case into a usage error.
            if (cla.ArgumentReadCount() > 0)
            {
                return commandResult;
            }

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Resolves the name to its SEID and then activates it through the server's security
        /// handler. Returns true only on success; a user that is not found and any exception are
        /// reported through the notifier and return false, so the caller's loop never stops on one
        /// bad name.
        /// </summary>
        static bool ActivateUser(
            ICmdNotifier notifier,
            string userName,
            string server)
        {
            try
            {
                // The user is looked up on the server chosen by --server, where it is activated.
                SEID idSeid = Codice.Client.Common.UserInfo.Get().GetSeidFromNameOnServer(
                    server, userName, false);

                if (idSeid == null)
                {
                    notifier.NotifyError(Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                        Codice.Client.BaseCommands.BaseCommandsLocalization.Name.UserNotFoundMessage, userName));

                    return false;
                }

                Codice.Client.Common.CmConnection.Get().GetSecurityHandler(server)
                    .ActivateUser(idSeid);

                notifier.NotifyMessage(Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.Name.UserActivatedMessage, userName));

                return true;
            }
            catch (Exception ex)
            {
                notifier.NotifyError(Codice.CM.Common.Localization.GetCorrectExceptionMessage(ex.Message));

                return false;
            }
        }
    }
}
