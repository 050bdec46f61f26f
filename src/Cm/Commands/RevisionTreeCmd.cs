/*
 * Provides the help texts for the revision tree command, but Execute only prints a fixed message
 * that the tree is no longer available and returns 0 without reading any argument.
 */
using Codice.CM.Common;
using Codice.Client.Common;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands
{
    internal class RevisionTreeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REVISION_TREE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REVISION_TREE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REVISION_TREE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            NotifyMessage("The revision tree is not available anymore.");
            // Returning 0 makes the command count as successful even though nothing was done.
            return 0;
        }
    }
}
