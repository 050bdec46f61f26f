/*
 * Unhides branches. With no options allowed, it collects every positional argument as a branch and
 * passes them all, with the current repository, to BranchCmdImpl.UnhideBranches.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    class BranchUnhideCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CommonCmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_UNHIDE");
        }

        protected override string DoGetUsage()
        {
            return CommonCmHelpLocalization.GetString("CMD_USAGE_BRANCH_UNHIDE");
        }

        protected override string DoGetHelp()
        {
            return CommonCmHelpLocalization.GetString("CMD_HELP_BRANCH_UNHIDE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] optionsList = new string[0];

            string errorMsg;
            if (!CheckCommandOptions.Check(cla, optionsList, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            BranchCmdImpl cmd = new BranchCmdImpl(notifier);
            System.Collections.Generic.List<string> paths = new System.Collections.Generic.List<string>();

            // Every remaining argument is read until ReadArgument returns null, so all names go to
            // one call.
            string path;
            while ((path = cla.ReadArgument()) != null)
                paths.Add(path);

            // At least one argument is required; otherwise the usage is printed and 1 is returned.
            if (paths.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Returns 0 whenever UnhideBranches returns.
            cmd.UnhideBranches(GetCurrentRepository(), paths, UnityOrgResolver);
            return 0;
        }
    }
}
