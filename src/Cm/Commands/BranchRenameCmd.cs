/*
 * Renames a branch from the command line. It reads the old and new names as positional arguments,
 * refuses a new name given as a "br:" spec, and hands both names, with the current workspace and
 * repository, to BranchCmdImpl.RenameBranch.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

using BaseCommandsLocalization = Codice.Client.BaseCommands.BaseCommandsLocalization;
using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    class BranchRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CommonCmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CommonCmHelpLocalization.GetString("CMD_USAGE_BRANCH_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CommonCmHelpLocalization.GetString("CMD_HELP_BRANCH_RENAME");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string errorMsg;

            // No allowed option list is passed here.
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string oldName = cla.ReadArgument();
            string newName = cla.ReadArgument();

            // Only newName is checked: because arguments are read in order, a null new name covers
            // both zero and one argument.
            if (newName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A new name starting with "br:" is refused with a localized message, e.g.
            // "br:/main/task1" fails while "task1" goes on to the rename.
            if (newName.StartsWith("br:"))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.RenameBranch_RenameWithRoute));
                return 1;
            }

            BranchCmdImpl branchCmd = new BranchCmdImpl(notifier);
            branchCmd.RenameBranch(
                GetCurrentWorkspace(false),
                GetCurrentRepository(),
                oldName,
                newName,
                UnityOrgResolver);

            // Returns 0 whenever RenameBranch returns.
            return 0;
        }
    }
}
