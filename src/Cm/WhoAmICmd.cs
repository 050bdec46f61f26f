/*
 * Console command that prints the current user's name, or with --seid the Data of the current
 * SEID, both obtained through UserInfo.Get(); both paths return 0.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Cm
{
    public class WhoAmICmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WHOAMI");
        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WHOAMI");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WHOAMI");
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            // --seid takes precedence: when present, only the SEID data is printed and the user
            // name is not.
            if (cla["--seid"] != null)
            {
                NotifyMessage(
                    Codice.Client.Common.UserInfo.Get().GetCurrentSEID().Data);
                return 0;
            }

            NotifyMessage(
                Codice.Client.Common.UserInfo.Get().GetCurrentUserName());
            return 0;
        }
    }
}
