/*
 * Pull command: runs the shared branch replication in ReplicateCmd and passes itself in, so usage
 * and messages come from the pull command. It returns whatever ReplicateBranch returns.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PullCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PULL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PULL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PULL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            return ReplicateCmd.ReplicateBranch(this, cla);
        }
    }
}
