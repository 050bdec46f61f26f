/*
 * Implements "admin readonly enter | leave | status [server]", which switches a server's read-only
 * mode or reports it. The server comes from the optional third argument, falling back to the
 * default, and the resulting state is always printed.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands.Admin
{
    internal class AdminCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ADMIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ADMIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ADMIN");
        }

        /// <summary>"readonly enter | leave | status [&lt;server&gt;]".</summary>
        public override int Execute(CommandLineArguments cla)
        {
            // No options are accepted.
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            string task = cla.ReadArgument();
            string action = cla.ReadArgument();

            // Any other task word, or an action outside enter, leave and status, prints the usage
            // and exits with 1.
            if (task != "readonly" || (action != "enter" && action != "leave" && action != "status"))
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            ServerStore store = ServerStore.For(GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver));

            // "status" changes nothing; "enter" turns read-only on and "leave" turns it off.
            if (action != "status")
                store.SetReadOnly(action == "enter");

            // The state is read again after any change, so the message reports the mode now in
            // effect.
            NotifyMessage(BaseCommandsLocalization.GetString("ADMIN_READONLY_STATUS", store.Server,
                BaseCommandsLocalization.GetString(store.IsReadOnly() ? "ADMIN_READONLY_ON" : "ADMIN_READONLY_OFF")));
            return 0;
        }
    }
}
