/*
 * Changes the current user's password on the default server from the console. The command accepts
 * no options and checks that the server works in user/password mode. It then prompts for the
 * current password, the new one and its repeat, reading each with ConsoleUtils.ReadPassword. The
 * server's security handler is called with the current user name and both passwords only when the
 * new password is non-empty and matches its repeat, and success is reported after that call.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    internal class ChangeUserPasswordCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PASSWD");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PASSWD");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PASSWD");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, null, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            // The working mode is checked before any prompt, so nothing is read from the console
            // on a server that works in another mode.
            string server = GetServerNameOrDefault(null, UnityOrgResolver);
            if (CmConnection.Get().GetServerSecurityWorkingMode(server) != SEIDWorkingMode.UPWorkingMode)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString("PASSWD_ONLY_UP_MODE"));
                return 1;
            }

            Console.Write(BaseCommandsLocalization.GetString("PASSWD_CURRENT"));
            // A null read becomes an empty string, so ChangePassword always receives a string for
            // the current password.
            string currentPassword = ConsoleUtils.ReadPassword() ?? string.Empty;

            Console.Write(BaseCommandsLocalization.GetString("PASSWD_NEW"));
            string newPassword = ConsoleUtils.ReadPassword();

            Console.Write(BaseCommandsLocalization.GetString("PASSWD_REPEAT"));
            // Because || stops at the first true operand, an empty new password fails before the
            // repeat is read. Both an empty and a non-matching new password show the same mismatch
            // error.
            if (string.IsNullOrEmpty(newPassword) || newPassword != ConsoleUtils.ReadPassword())
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString("PASSWD_MISMATCH"));
                return 1;
            }

            CmConnection.Get().GetSecurityHandler(server).ChangePassword(
                UserInfo.Get().GetCurrentUserName(), currentPassword, newPassword);

            notifier.NotifyMessage(BaseCommandsLocalization.GetString("PASSWD_CHANGED"));
            return 0;
        }
    }
}
