/*
 * Prints a repository tree read from TreeContent depth-first through NodePrinter, walking local
 * and repository paths side by side. The repository path is used to look up repository info and,
 * when the options ask for it, is printed in place of the local path. Children are printed in name
 * order. When private files are requested, each directory's disk listing is read, the controlled
 * names are removed from it, and what is left is printed as private after the children. Xlinks are
 * shown with their readable spec, and unresolved ones are printed as not loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class SelectorTreePrinter
    {
        internal SelectorTreePrinter(
            TreeContent treeContent,
            WorkspaceInfo wkInfo,
            NodePrinter nodePrinter,
            LsPrinterOptions printerOptions)
        {
            mTreeContent = treeContent;
            mWkInfo = wkInfo;
            mNodePrinter = nodePrinter;
            mPrinterOptions = printerOptions;
        }

        /// <summary>
        /// The GUID retriever must be set up before any node is printed, because GetGuid and
        /// GetItemGuid read from it. A non-directory root is printed once, named after the last
        /// segment of cmPath.
        /// </summary>
        internal void Print(
            TreeNode root,
            string path,
            string cmPath)
        {
            if (LsPrinterParams.PrintGuids(mPrinterOptions))
            {
                mRetriever.Init(mTreeContent, cmPath);
            }

            if (root.IsDirectory())
            {
                PrintNode(root, ".", path, cmPath);
                return;
            }

            RepositoryInfo repInfo = GetRepInfo(cmPath);

            mNodePrinter.PrintControlled(
                LsPrinterParams.PrintCmPathOnly(mPrinterOptions) ? cmPath : path,
                MergePathOperations.GetName(cmPath),
                root.RevInfo,
                repInfo.GetRepSpec(),
                root.ItemFSProtection,
                GetGuid(repInfo, root.RevInfo),
                GetItemGuid(repInfo, root.RevInfo));
        }

        /// <summary>
        /// Descent follows whatever Children the tree holds: every child is visited here, and the
        /// recursive option only matters for a node with no children, where it decides whether that
        /// node's private files are printed.
        /// </summary>
        void PrintNode(TreeNode node, string name, string path, string cmPath)
        {
            RepositoryInfo repInfo = GetRepInfo(cmPath);

            string realPath = path;
            if (LsPrinterParams.PrintCmPathOnly(mPrinterOptions))
                realPath = cmPath;

            if (XlinkTreeNode.IsXlinkNode(node))
            {
                name = GetXlinkChildName(node);

                // Passing a null revInfo makes NodePrinter print the xlink as NotLoaded. The walk
                // stops here, so no children or privates are listed under it.
                if (IsUnresolvedXlink(node))
                {
                    mNodePrinter.PrintControlled(
                        realPath,
                        name,
                        null,
                        null,
                        node.ItemFSProtection,
                        Guid.Empty,
                        Guid.Empty);

                    return;
                }
            }

            mNodePrinter.PrintControlled(
                realPath,
                name,
                node.RevInfo,
                repInfo.GetRepSpec(),
                node.ItemFSProtection,
                GetGuid(repInfo, node.RevInfo),
                GetItemGuid(repInfo, node.RevInfo));

            FsNodeList fsNodeList = null;
            bool bPrintPrivates = LsPrinterParams.PrintPrivates(mPrinterOptions);

            // The disk listing is read only for directories and xlinks, and only when privates are
            // wanted; otherwise it stays null, which PrintPrivateFsNodes ignores.
            if (bPrintPrivates && IsContainerNode(node))
                fsNodeList = FsNodeList.Get(path);

            bool bRecursive = LsPrinterParams.PrintRecursive(mPrinterOptions);

            if (node.Children == null)
            {
                if (bRecursive && bPrintPrivates)
                    mNodePrinter.PrintPrivateFsNodes(path, fsNodeList);

                return;
            }

            // The children are copied before sorting so the tree's own child order is left
            // untouched.
            List<TreeNode> children = node.GetChildrenCopy();
            children.Sort(mLsSelectorComparer);

            foreach (TreeNode child in children)
            {
                // Repository paths always use '/', while local paths use the platform separator
                // through Path.Combine.
                string cmFullPath =
                    PathHelper.GetPathWithSlash(cmPath) + child.Name;

                string fullPath = Path.Combine(path, child.Name);

                PrintNode(child, child.Name, fullPath, cmFullPath);

                if (!bPrintPrivates || fsNodeList == null)
                    continue;

                // After the loop, only disk entries with no controlled counterpart remain in the
                // list.
                fsNodeList.RemoveNode(child.Name);
            }

            mNodePrinter.PrintPrivateFsNodes(path, fsNodeList);
        }

        string GetXlinkChildName(TreeNode node)
        {
            ClientXlink childXlink = XlinkTreeNode.GetXlink(node)
                as ClientXlink;

            if (childXlink == null)
                return node.Name;

            return childXlink.GetReadableSpec();
        }

        bool IsUnresolvedXlink(TreeNode node)
        {
            ClientXlink childXlink = XlinkTreeNode.GetXlink(node)
                as ClientXlink;

            if (childXlink == null)
                return false;

            return childXlink.IsUnresolved;
        }

        RepositoryInfo GetRepInfo(string cmPath)
        {
            return mTreeContent.GetRepositoryInfo(cmPath);
        }

        /// <summary>
        /// Yields Guid.Empty when there is no revision, as for unresolved xlinks; otherwise the
        /// retriever looks up the revision id in the given repository.
        /// </summary>
        Guid GetGuid(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(repInfo, revInfo.Id);
        }

        /// <summary>
        /// Same as GetGuid, but looks up the item id rather than the revision id.
        /// </summary>
        Guid GetItemGuid(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(repInfo, revInfo.ItemId);
        }

        bool IsContainerNode(TreeNode node)
        {
            return node.IsDirectory() || node is XlinkTreeNode;
        }

        WorkspaceInfo mWkInfo;
        NodePrinter mNodePrinter;
        LsPrinterOptions mPrinterOptions;
        TreeContent mTreeContent;

        LsSelectorComparer mLsSelectorComparer = new LsSelectorComparer();
        TreeContentGuidRetriever mRetriever = new TreeContentGuidRetriever();

        /// <summary>
        /// Uses string.Compare(string, string), which is a culture-sensitive ordering.
        /// </summary>
        internal class LsSelectorComparer : IComparer<TreeNode>
        {
            public int Compare(TreeNode x, TreeNode y)
            {
                return string.Compare(x.Name, y.Name);
            }
        }
    }
}
