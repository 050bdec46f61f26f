/*
 * Prints the pending merge links of a workspace, given by a path or taken from the current
 * directory. WorkspaceStatusCmdImpl returns the links grouped by mount point. Each link is printed
 * as one message, together with the repository spec of its mount point.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

namespace Codice.Client.Cm.Commands
{
    internal class ShowPendingMergeLinksCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWPENDINGLINKS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWPENDINGLINKS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWPENDINGLINKS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Only the first argument is read; any further arguments are not checked.
            string path = cla.ReadArgument();
            WorkspaceInfo wkInfo = path == null ? GetCurrentWorkspace(true) : GetWorkspaceFromPath(path);

            IDictionary<MountPoint, IList<PendingMergeLink>> links =
                new WorkspaceStatusCmdImpl(this).GetPendingMergeLinks(wkInfo);

            // An empty dictionary prints nothing and still returns 0.
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> mountLinks in links)
            {
                foreach (PendingMergeLink link in mountLinks.Value)
                    NotifyMessage(PendingMergeLinkPrinter.GetText(mountLinks.Key.RepSpec, link));
            }

            return 0;
        }
    }
}
