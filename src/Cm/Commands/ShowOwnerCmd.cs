using System;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShowOwnerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Registered already; the work of this command is written with the rest of its area.
            throw new NotImplementedException();
        }
    }
}
