/*
 * Deletes branches. Execute checks the options, then collects every remaining argument as a branch
 * spec. It passes the whole list to BranchCmdImpl.DeleteBranches in one call with the current
 * repository. No spec at all is a usage error with exit code 1.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class BranchDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            List<string> branchSpecs = new List<string>();

            string spec;
            // ReadArgument returns null once the arguments run out, which ends the loop. Specs
            // keep the order in which they were given.
            while ((spec = cla.ReadArgument()) != null)
                branchSpecs.Add(spec);

            if (branchSpecs.Count == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // All specs go in a single call, not one call per branch.
            new BranchCmdImpl(this).DeleteBranches(GetCurrentRepository(), branchSpecs, UnityOrgResolver);
            return 0;
        }
    }
}
