using System;

using Codice.Client.Common;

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

        public override int Execute(CommandLineArguments cla)
        {
            // Registered already; the work of this command is written with the rest of its area.
            throw new NotImplementedException();
        }
    }
}
