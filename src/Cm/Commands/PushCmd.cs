/*
 * Push command: runs the shared branch replication in ReplicateCmd and passes itself in, so usage
 * and messages come from the push command. It returns whatever ReplicateBranch returns.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PushCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PUSH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PUSH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PUSH");
        }

        public override int Execute(CommandLineArguments cla)
        {
            return ReplicateCmd.ReplicateBranch(this, cla);
        }
    }
}
