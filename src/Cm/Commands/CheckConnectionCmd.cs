/*
 * Checks the workspace server set in the client configuration. The command first asks CmConnection
 * whether the server name is valid. It then has the server's security handler check the current
 * user name with the password taken from the configured security data. Only after that does it
 * print a message with the server, its security working mode and the user.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CheckConnectionCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKCONNECTION");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHECKCONNECTION");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHECKCONNECTION");
        }

        /// <summary>
        /// Checks the configured server: a valid name that answers with its working mode and
        /// accepts the configured user and password.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string server = ClientConfig.Get().GetWorkspaceServer();

            // An invalid server stops the command before any credential check, returning 1 with
            // the server name in the error.
            if (!CmConnection.Get().IsValidServer(server))
            {
                NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.InvalidServer, server));
                return 1;
            }

            string securityConfig = ClientConfig.Get().GetClientConfigData().SecurityConfig;
            // The success message below is reached only after this credential check returns.
            CmConnection.Get().GetSecurityHandler(server).CheckCredentials(
                UserInfo.Get().GetCurrentUserName(), UserInfo.GetPasswordFromSecurityConfig(securityConfig));

            NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CheckConnectionOk,
                server,
                CmConnection.Get().GetServerSecurityWorkingMode(server),
                UserInfo.Get().GetCurrentUserName()));
            return 0;
        }
    }
}
