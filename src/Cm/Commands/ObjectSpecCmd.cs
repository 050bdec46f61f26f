/*
 * Help-only command: executing it ignores every argument, prints the same localized help text that
 * the help accessor returns, and always returns 0.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ObjectSpecCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_OBJECTSPEC");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_OBJECTSPEC");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_OBJECTSPEC");
        }

        public override int Execute(CommandLineArguments cla)
        {
            NotifyMessage(CmHelpLocalization.GetString("CMD_HELP_OBJECTSPEC"));
            return 0;
        }
    }
}
