using System;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Registered already; the work of this command is written with the rest of its area.
            throw new NotImplementedException();
        }
    }
}
