/*
 * Creates one branch. Execute allows only the changeset, label and comment options. It requires
 * exactly one positional branch spec and hands it to BranchCmdImpl.CreateBranch with the current
 * workspace and repository, the option values and the comment. It returns 1 for a usage error and
 * 0 otherwise.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class BranchCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, new string[] { "--changeset", "--label", "-c", "--comment", "--commentsfile" }, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string branchSpec = cla.ReadArgument();

            // The second ReadArgument runs only when a spec was read. Any extra positional
            // argument makes this a usage error, so exactly one is allowed.
            if (branchSpec == null || cla.ReadArgument() != null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // GetCurrentWorkspace(false) and GetCurrentRepository yield null outside a workspace
            // instead of throwing. --changeset and --label are null when absent, and GetComment
            // may open the editor.
            new BranchCmdImpl(this).CreateBranch(
                GetCurrentWorkspace(false),
                GetCurrentRepository(),
                branchSpec,
                cla["--changeset"],
                cla["--label"],
                GetComment(cla),
                UnityOrgResolver);
            return 0;
        }
    }
}
