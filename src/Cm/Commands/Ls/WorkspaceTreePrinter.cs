/*
 * Lists a workspace path by merging controlled items from the workspace tree with the files
 * actually on disk. A path with no tree node is listed purely from disk as private; otherwise
 * controlled children come first, sorted by name, followed by the disk entries they did not
 * account for. When a listed symlink resolves elsewhere, NodePrinter returns a different path, and
 * listing continues with the target's contents instead. With the recursive option, subdirectories
 * are walked after the whole current level has been printed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class WorkspaceTreePrinter
    {
        internal WorkspaceTreePrinter(
            WorkspaceInfo wkInfo, NodePrinter nodePrinter, LsPrinterOptions printerOptions)
        {
            mWkInfo = wkInfo;
            mNodePrinter = nodePrinter;
            mPrinterOptions = printerOptions;
        }

        /// <summary>
        /// The item itself is printed first, named "." for a directory or after the file otherwise,
        /// and then its contents.
        /// </summary>
        internal void Print(
            WorkspaceTreeNode root, string path)
        {
            if (LsPrinterParams.PrintGuids(mPrinterOptions))
                mRetriever.Init(root);

            string name = ".";
            FsNode fsNode = mFsReader.GetFsNodeFromPath(path);
            bool bRecursive = LsPrinterParams.PrintRecursive(mPrinterOptions);

            if (root == null)
            {
                // A path that is neither in the workspace tree nor on disk raises ITEM_NOT_FOUND.
                if (fsNode.IsMissing)
                    throw new CmException("ITEM_NOT_FOUND", path);

                if (!fsNode.IsDir)
                    name = fsNode.Name;

                string targetPath = PrintPrivateItem(path, name, fsNode);

                // A different returned path means a symlink was followed; the target's contents
                // are listed in place of the link's.
                if (targetPath != path)
                {
                    PrintTargetChildren(targetPath);
                    return;
                }

                PrintPrivates(path, fsNode, bRecursive);

                return;
            }

            if (root.RevInfo.Type != EnumRevisionType.enDirectory)
                name = Path.GetFileName(path);

            string targetControlledPath = PrintControlledItem(
                path, root, name, fsNode);

            if (targetControlledPath != path)
            {
                PrintTargetChildren(targetControlledPath);
                return;
            }

            PrintControlleds(targetControlledPath, root, bRecursive);
        }

        /// <summary>
        /// Only the target's contents are printed, since the item itself was already printed for
        /// the link. The target is listed as controlled or as private depending on whether it has a
        /// workspace tree node.
        /// </summary>
        void PrintTargetChildren(string targetPath)
        {
            WorkspaceTreeNode targetRoot = mTreeHandler.GetWorkspaceTree(targetPath);
            FsNode fsNode = mFsReader.GetFsNodeFromPath(targetPath);
            bool bRecursive = LsPrinterParams.PrintRecursive(mPrinterOptions);

            if (targetRoot == null)
            {
                PrintPrivates(targetPath, fsNode, bRecursive);
                return;
            }

            PrintControlleds(targetPath, targetRoot, bRecursive);
        }

        /// <summary>
        /// Non-directory nodes print nothing. Within a directory, each controlled child is printed
        /// with its disk node and removed from the disk list; the disk entries that remain are
        /// printed as private.
        /// </summary>
        void PrintControlleds(
            string path, WorkspaceTreeNode node, bool bRecurse)
        {
            if (node.RevInfo.Type != EnumRevisionType.enDirectory)
                return;

            FsNodeList fsNodeList = FsNodeList.Get(path);

            List<WorkspaceTreeNode> children = node == null || node.Children == null ?
                new List<WorkspaceTreeNode>() : new List<WorkspaceTreeNode>(node.Children);
            children.Sort(mLsTreeComparer);

            foreach (WorkspaceTreeNode child in children)
            {
                string fullPath = Path.Combine(path, child.Name);

                // Disk data such as protection and symlink status comes from the disk entry with
                // the same name.
                FsNode fsNode = fsNodeList.FindNode(child.Name);

                string childName = GetModifiedChildName(child);

                PrintControlledItem(fullPath, child, childName, fsNode);

                fsNodeList.RemoveNode(child.Name);
            }

            foreach (FsNode node2 in fsNodeList.Get())
            {
                string fullPath = Path.Combine(path, node2.Name);

                PrintPrivateItem(fullPath, node2.Name, node2);
            }

            if (!bRecurse)
                return;

            // Each controlled child is visited; non-directory children return at the first check.
            foreach (WorkspaceTreeNode child in children)
            {
                string fullPath = Path.Combine(path, child.Name);

                PrintControlleds(fullPath, child, bRecurse);
            }

            if (fsNodeList == null)
                return;

            // Only the disk entries left in the list, which are private, are walked here;
            // non-directories return at once.
            foreach (FsNode node2 in fsNodeList.Get())
            {
                string fullPath = Path.Combine(path, node2.Name);

                PrintPrivates(fullPath, node2, bRecurse);
            }
        }

        string GetModifiedChildName(WorkspaceTreeNode child)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(child))
                return GetXlinkChildName(child);

            return child.Name;
        }

        /// <summary>
        /// Prints the contents of a directory, not the directory itself. All entries at one level
        /// are printed before any of them is descended into.
        /// </summary>
        void PrintPrivates(
            string path, FsNode root, bool bRecursive)
        {
            if (!root.IsDir)
                return;

            IList<FsNode> childNodes = mFsReader.GetNodes(path);

            if (childNodes == null || childNodes.Count == 0)
                return;

            string fullPath;
            foreach (FsNode childNode in childNodes)
            {
                fullPath = Path.Combine(path, childNode.Name);
                PrintPrivateItem(fullPath, childNode.Name, childNode);
            }

            if (!bRecursive)
                return;

            foreach (FsNode childNode in childNodes)
            {
                fullPath = Path.Combine(path, childNode.Name);
                PrintPrivates(fullPath, childNode, bRecursive);
            }
        }

        /// <summary>
        /// Returns the path to keep listing from, which differs from the input only for a followed
        /// symlink.
        /// </summary>
        string PrintPrivateItem(string path, string name, FsNode fsNode)
        {
            if (fsNode.IsSymlink)
                return PrintSymlink(null, path, name, fsNode);

            mNodePrinter.PrintPrivate(path, name, fsNode);

            return path;
        }

        string PrintControlledItem(
            string path,
            WorkspaceTreeNode node,
            string name,
            FsNode fsNode)
        {
            // The workspace root is never treated as a symlink, even when it is one on disk.
            if (fsNode.IsSymlink && !PathHelper.IsSamePath(path, mWkInfo.ClientPath))
                return PrintSymlink(node, path, name, fsNode);

            mNodePrinter.PrintControlled(
                path,
                name,
                node.RevInfo,
                node.RepSpec,
                fsNode.Protection,
                GetGuid(node.RepSpec, node.RevInfo),
                GetItemGuid(node.RepSpec, node.RevInfo));

            return path;
        }

        /// <summary>
        /// A null node marks a private link. When the target cannot be resolved, targetNode stays
        /// null and NodePrinter receives the out values as the platform call left them.
        /// </summary>
        string PrintSymlink(
            WorkspaceTreeNode node,
            string path,
            string name,
            FsNode fsNode)
        {
            RevisionInfo revInfo = null;
            RepositorySpec repSpec = null;

            if (node != null)
            {
                revInfo = node.RevInfo;
                repSpec = node.RepSpec;
            }

            string target, finalPath;
            WorkspaceTreeNode targetNode = null;
            if (Platform.TryGetSymlinkTargetAndResolveFinalPath(
                path, out target, out finalPath))
            {
                targetNode = mTreeHandler.GetWorkspaceTree(finalPath);
            }

            return mNodePrinter.PrintSymlink(
                path,
                name,
                fsNode,
                targetNode,
                finalPath,
                target,
                revInfo,
                repSpec);
        }

        string GetXlinkChildName(WorkspaceTreeNode node)
        {
            ClientXlink childXlink = XlinkWorkspaceTreeNode.GetXlink(node);

            if (childXlink == null)
                return node.Name;

            return childXlink.GetReadableSpec();
        }

        /// <summary>
        /// Looks up by repository spec, unlike the selector printer, which looks up by
        /// RepositoryInfo.
        /// </summary>
        Guid GetGuid(RepositorySpec spec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(spec, revInfo.Id);
        }

        Guid GetItemGuid(RepositorySpec spec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(spec, revInfo.ItemId);
        }

        WorkspaceInfo mWkInfo;
        NodePrinter mNodePrinter;
        LsPrinterOptions mPrinterOptions;

        FsReader mFsReader = new FsReader();

        WorkspaceTreeGuidRetriever mRetriever = new WorkspaceTreeGuidRetriever();

        /// <summary>
        /// The handler is taken from the current connection when the printer is constructed and is
        /// used to find tree nodes for symlink targets.
        /// </summary>
        IWorkspaceTreeHandler mTreeHandler =
            CmConnection.Get().GetWorkspaceTreeHandler();

        /// <summary>
        /// One comparer instance is shared by all printers; it orders children by name with
        /// string.Compare.
        /// </summary>
        static IComparer<WorkspaceTreeNode> mLsTreeComparer =
            new LsTreeComparer();

        class LsTreeComparer : IComparer<WorkspaceTreeNode>
        {
            public int Compare(WorkspaceTreeNode x, WorkspaceTreeNode y)
            {
                return string.Compare(x.Name, y.Name);
            }
        }
    }
}
