using System;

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

        public override int Execute(CommandLineArguments cla)
        {
            // Registered already; the work of this command is written with the rest of its area.
            throw new NotImplementedException();
        }
    }
}
