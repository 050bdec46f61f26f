/*
 * Lists locks, optionally narrowed to one server, to the current user or to the current workspace.
 * Each lock is printed with a user format whose named fields map to positions in a fixed argument
 * list.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LockListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LOCK_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LOCK_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LOCK_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            List<string> options = new List<string>
                { "--server", "--onlycurrentuser", "--onlycurrentworkspace", "--format" };
            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // --onlycurrentworkspace only turns the filter on; the workspace is always the current
            // one. Without the option, null means locks from every workspace are listed.
            WorkspaceInfo wkInfo = cla["--onlycurrentworkspace"] != null ? GetCurrentWorkspace(true) : null;
            // The names are listed in the same order as the string.Format arguments below, guid at
            // 0 through path at 5. Changing one list without the other shifts every field.
            string format = FormatString.GetInfoFormatString(
                cla["--format"], DEFAULT_FORMAT,
                new string[] { "guid", "date", "owner", "workspace", "branch", "path" });

            foreach (LockInfo lockInfo in new LockCmdImpl().ListLocks(
                cla["--server"], cla["--onlycurrentuser"] != null, wkInfo))
            {
                NotifyMessage(string.Format(format, lockInfo.Id, lockInfo.LocalTimeStamp,
                    lockInfo.Owner, lockInfo.WorkspaceName, lockInfo.Branch, lockInfo.Path));
            }
            return 0;
        }

        /// <summary>
        /// The default shows guid, owner, workspace and path, and leaves out date and branch.
        /// </summary>
        const string DEFAULT_FORMAT = "{0} {2} {3} {5}";
    }
}
