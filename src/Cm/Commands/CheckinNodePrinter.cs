/*
 * Prints one line per changed node of a check-in tree. PrintResults walks the tree depth first,
 * each node before its children, and PrintChange picks the first matching change kind in a fixed
 * order. It sends the localized text plus a short code and the path fields through the notifier
 * given to the constructor. Nodes matching no kind, unchanged nodes that are not checked out, and
 * the source side of moves print nothing.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.CM.Common;
using Codice.Client.Commands.Tree;

namespace Codice.Client.Cm.Commands
{
    internal class CheckinNodePrinter
    {
        internal CheckinNodePrinter(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        internal void PrintResults(TreeChangedNode node, WorkspaceInfo wkInfo)
        {
            // Each recursive call repeats this check, so a null child is skipped the same way as a
            // null root.
            if (node == null)
                return;

            PrintNodeResult(node, wkInfo);

            if (!node.HasChildren)
                return;

            foreach (TreeChangedNode child in node.Children)
                PrintResults(child, wkInfo);
        }

        void PrintNodeResult(
            TreeChangedNode node,
            WorkspaceInfo wkInfo)
        {
            ClientCheckinItemData ciData = node.CheckinData as ClientCheckinItemData;
            PrintChange(node, ciData, wkInfo);
        }

        void PrintChange(
            TreeChangedNode node,
            ClientCheckinItemData ciData,
            WorkspaceInfo wkInfo)
        {
            // A move is reported once, at its destination node, which finds its source through
            // GetMoveReference; printing here as well would list the move twice.
            if (node.MovedSrc)
                return;

            // The first matching flag prints and returns, so a node carrying more than one flag is
            // reported only under the earliest kind in this sequence: normal, added, deleted,
            // replace-copied, simple-copied, moved.
            if (node.Normal)
            {
                // An unchanged node counts only when it is checked out, and is then printed with
                // code CO and its client path.
                if (!node.CheckedOut)
                    return;

                mNotifier.NotifyRawMessage(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultCheckedOut),
                    node.GetClientPath(wkInfo.ClientPath)), "CO", node.GetClientPath(wkInfo.ClientPath));
                return;
            }

            if (node.Added)
            {
                mNotifier.NotifyRawMessage(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultAdded),
                    node.GetClientPath(wkInfo.ClientPath)), "AD", node.GetClientPath(wkInfo.ClientPath));
                return;
            }

            if (node.Deleted)
            {
                string path = node.GetClientPath(wkInfo.ClientPath);

                mNotifier.NotifyRawMessage(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultDeleted),
                    path), "DE", path);
                return;
            }

            if (node.ReplaceCopied)
            {
                mNotifier.NotifyRawMessage(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultReplaceCopied),
                    node.GetClientPath(wkInfo.ClientPath)), "RP", node.GetClientPath(wkInfo.ClientPath));
                return;
            }

            if (node.SimpleCopied)
            {
                mNotifier.NotifyRawMessage(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultSimpleCopied),
                    node.GetClientPath(wkInfo.ClientPath)), "CP", node.GetClientPath(wkInfo.ClientPath));
                return;
            }

            if (node.MovedDst)
            {
                // The move reference is cast to TreeChangedNode to get the source's client path,
                // which goes into both the text and the fields ahead of the destination path.
                string movedSrcPath = ((TreeChangedNode)node.GetMoveReference()).GetClientPath(wkInfo.ClientPath);

                // A moved node that is also checked out gets the combined code MV+CO; otherwise it
                // is printed as MV with the moved-hijacked text.
                if (node.CheckedOut)
                {
                    mNotifier.NotifyRawMessage(
                        string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultMovedCheckedout),
                            movedSrcPath, node.GetClientPath(wkInfo.ClientPath)), "MV+CO", movedSrcPath, node.GetClientPath(wkInfo.ClientPath));
                }
                else
                {
                    mNotifier.NotifyRawMessage(
                        string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeResultMovedHijacked),
                            movedSrcPath, node.GetClientPath(wkInfo.ClientPath)), "MV", movedSrcPath, node.GetClientPath(wkInfo.ClientPath));
                }
                return;
            }
        }

        /// <summary>
        /// Set once by the constructor; every line this class prints goes through it.
        /// </summary>
        ICmdNotifier mNotifier;
    }
}
