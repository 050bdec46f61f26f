/*
 * Prints a server's license, read through that server's security handler: the edition, the number
 * of licensed users, and the expiry date.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LicenseInfoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LICENSEINFO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LICENSEINFO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LICENSEINFO");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Errors and messages go through the ICmdNotifier view of this command.
            ICmdNotifier notifier = this;

            string illegalOption;
            // A bad option prints only the error here, not the usage.
            if (!CheckCommandOptions.Check(cla, null, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            // Without an argument, a default server is resolved through UnityOrgResolver.
            string server = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);

            LicenseInfo licenseInfo = CmConnection.Get().GetSecurityHandler(server).GetLicenseInfo();

            // The expiry comes as a UTC date and is shown in the machine's local time.
            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                "LICENSE_INFO",
                licenseInfo.Edition,
                licenseInfo.LicensedUsers,
                licenseInfo.ExpirationUtcDate.ToLocalTime()));
            return 0;
        }
    }
}
