using System;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal partial class TriggerCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Registered already; the work of this command is written with the rest of its area.
            throw new NotImplementedException();
        }
    }
}
