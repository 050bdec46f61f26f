/*
 * Prints the name of every permission in Permissions.All, one per line, as ClientPermissions names
 * them. Any option makes it print the offending option and return 1; positional arguments are
 * never read.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShowPermissionsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWPERMISSIONS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWPERMISSIONS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWPERMISSIONS");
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

            // The names appear in whatever order GetPermissionNames returns them.
            foreach (string permission in ClientPermissions.GetPermissionNames(Permissions.All))
                notifier.NotifyMessage(permission);

            return 0;
        }
    }
}
