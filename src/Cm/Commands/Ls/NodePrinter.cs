/*
 * Turns single ls entries into LsDisplayObject records and passes each one to the command
 * notifier; the tree printers decide which entries to visit. Each entry is marked Controlled,
 * Private or NotLoaded. Entries whose name does not match the regex are silently dropped. For
 * symlinks it either describes the link itself or, depending on the options, describes the file it
 * resolves to under the link's path and name. Every record also carries the path relative to the
 * workspace root.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class NodePrinter
    {
        /// <summary>
        /// The show-symlinks flag is read once from the options and then decides every later
        /// symlink call.
        /// </summary>
        internal NodePrinter(
            WorkspaceInfo wkInfo,
            Regex pattern,
            LsPrinterOptions printerOptions,
            BranchInfoRetriever brRetriever,
            ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mFileTypeChecker = new FileTypeChecker(
                GlobalConfig.Instance, wkInfo, true);

            mPattern = pattern;

            mbShowSymlinkNode = LsPrinterParams.ShowSymLinks(printerOptions);

            mCmdNotifier = notifier;

            mBranchInfoRetriever = brRetriever;
        }

        /// <summary>
        /// An empty name is turned into "." before the pattern test, so a root entry can still
        /// match. A null revInfo marks an item with no loaded revision, which is printed as
        /// NotLoaded with no revision or branch data.
        /// </summary>
        internal void PrintControlled(
            string path,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            int chmod,
            Guid guid,
            Guid itemGuid)
        {
            name = GetName(name);

            if (!mPattern.IsMatch(name))
                return;

            if (revInfo == null)
            {
                PrintNotLoaded(
                    path, name, revInfo, repSpec);
                return;
            }

            DoPrintControlled(
                path, name, revInfo, repSpec, chmod, guid, itemGuid);
        }

        /// <summary>
        /// Returns the path the caller should keep listing from. When link nodes are shown, it
        /// returns the link's own path, so the caller does not descend into the target. Otherwise
        /// it prints the resolved target and returns finalPath. If the link did not resolve,
        /// finalPath is null, nothing is printed and null is returned.
        /// </summary>
        internal string PrintSymlink(
            string path,
            string name,
            FsNode fsNode,
            WorkspaceTreeNode targetNode,
            string finalPath,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            if (mbShowSymlinkNode)
            {
                PrintSymlinkItem(
                    path, name, fsNode, target, revInfo, repSpec);
                return path;
            }

            if (finalPath != null)
            {
                PrintSymlinkTarget(
                    path, name, targetNode, finalPath,
                    target, revInfo, repSpec);
            }

            return finalPath;
        }

        /// <summary>
        /// A null list, or a list whose Get() returns null, prints nothing. Every remaining node is
        /// printed as private under parentPath, subject to the name pattern.
        /// </summary>
        internal void PrintPrivateFsNodes(
            string parentPath, FsNodeList fsNodes)
        {
            if (fsNodes == null || fsNodes.Get() == null)
                return;

            foreach (FsNode node in fsNodes.Get())
            {
                string fullPath = Path.Combine(parentPath, node.Name);

                PrintPrivate(fullPath, node.Name, node);
            }
        }

        /// <summary>
        /// The record keeps the link's path and name but takes its data from the target: its disk
        /// node for size, date and protection, and its workspace tree node, if any, for revision
        /// and repository. A null targetNode means the target is not under version control.
        /// </summary>
        void PrintSymlinkTarget(
            string path,
            string name,
            WorkspaceTreeNode targetNode,
            string finalPath,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            FsNode targetFsNode = mFsReader.GetFsNodeFromPath(finalPath);

            if (targetNode == null)
            {
                PrintSymlinkPrivate(
                    path, name, target, targetFsNode);
                return;
            }

            // The caller's revision arguments are replaced, so a controlled target is reported
            // with its own revision even when the link itself is private.
            revInfo = targetNode.RevInfo;
            repSpec = targetNode.RepSpec;

            PrintSymlinkControlled(
                path,
                name,
                revInfo,
                repSpec,
                target,
                targetFsNode.Protection);
        }

        /// <summary>
        /// Describes the link itself; a link with no revision is printed as private.
        /// </summary>
        void PrintSymlinkItem(
            string path,
            string name,
            FsNode fsNode,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            if (revInfo == null)
            {
                PrintSymlinkPrivate(path, name, target, fsNode);
                return;
            }

            PrintSymlinkControlled(
                path,
                name,
                revInfo,
                repSpec,
                target,
                fsNode.Protection);
        }

        /// <summary>
        /// Size, last-write time (converted from UTC to local time), type and protection all come
        /// from the disk node.
        /// </summary>
        internal void PrintPrivate(string path, string name, FsNode fsNode)
        {
            if (!mPattern.IsMatch(name))
                return;

            string fsNodeType = GetPrivateType(fsNode, path);

            LsDisplayObject data = new LsDisplayObject();
            InitFromBase(data, path, name, GetWorkspaceRelativePath(path), fsNode.Protection);
            data.Size = fsNode.Size;
            data.Date = fsNode.LastModifiedUtc.ToLocalTime();
            data.Type = fsNodeType;
            data.Status = LsDisplayItemStatus.Private;

            DisplayObject(data);
        }

        /// <summary>
        /// Checks are made in order: a directory wins over a symlink, and only plain files reach
        /// the binary check. That check is given the path, not the node.
        /// </summary>
        string GetPrivateType(FsNode fsNode, string path)
        {
            string fsNodeType;

            if (fsNode.IsDir)
            {
                fsNodeType = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DirFsNodeType);
            }
            else if (fsNode.IsSymlink)
            {
                fsNodeType = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SymlinkFsNodeType);
            }
            else
            {
                if (mFileTypeChecker.IsBinary(path))
                {
                    fsNodeType = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.BinaryFsNodeType);
                }
                else
                {
                    fsNodeType = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.TextFsNodeType);
                }
            }

            return fsNodeType;
        }

        /// <summary>
        /// No size or date is set here; the record carries branch, repository, revision, link
        /// target and the disk protection passed in as chmod.
        /// </summary>
        void PrintSymlinkControlled(
            string path,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            string target,
            int chmod)
        {
            if (!mPattern.IsMatch(name))
                return;

            BranchInfo brInfo = mBranchInfoRetriever.GetBranchInfo(repSpec, revInfo);

            LsDisplayObject data = new LsDisplayObject();
            InitFromBase(data, path, name, GetWorkspaceRelativePath(path), chmod);
            data.BrInfo = brInfo;
            data.RepSpec = repSpec;
            data.RevInfo = revInfo;
            data.SymlinkTarget = target;
            data.Status = LsDisplayItemStatus.Controlled;

            DisplayObject(data);
        }

        /// <summary>
        /// When link nodes are shown the type is always the localized symlink label. Otherwise it
        /// is the type of the given disk node, which for a followed link is the target's node.
        /// </summary>
        void PrintSymlinkPrivate(
            string path, string name, string symlinkTarget, FsNode fsNode)
        {
            if (!mPattern.IsMatch(name))
                return;

            string fsNodeType;

            if (mbShowSymlinkNode)
            {
                fsNodeType = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SymlinkFsNodeType);
            }
            else
            {
                fsNodeType = GetPrivateType(fsNode, path);
            }

            LsDisplayObject data = new LsDisplayObject();
            InitFromBase(data, path, name, GetWorkspaceRelativePath(path), fsNode.Protection);
            data.Size = fsNode.Size;
            data.Date = fsNode.LastModifiedUtc.ToLocalTime();
            data.Type = fsNodeType;
            data.SymlinkTarget = symlinkTarget;
            data.Status = LsDisplayItemStatus.Private;

            DisplayObject(data);
        }

        /// <summary>
        /// Only the path, name, workspace path and a chmod of -1 are filled in; the revision and
        /// repository arguments are not read.
        /// </summary>
        void PrintNotLoaded(
            string currPath,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, currPath, name, GetWorkspaceRelativePath(currPath), -1);
            obj.Status = LsDisplayItemStatus.NotLoaded;
            DisplayObject(obj);
        }

        /// <summary>
        /// An empty name is reported as "."; any other name is returned unchanged.
        /// </summary>
        string GetName(string name)
        {
            if (name == string.Empty)
                return ".";

            return name;
        }

        void DisplayObject(LsDisplayObject obj)
        {
            mCmdNotifier.DisplayObject(obj);
        }

        /// <summary>
        /// Returns the path unchanged when there is no workspace, and an empty string for the
        /// workspace root. For example, with root "C:\wk" and path "C:\wk\src\a.cs", the root
        /// becomes "C:\wk\" and the result is "src\a.cs". The lower-case prefix test alone would
        /// also pass for a sibling such as "C:\wk2\x"; that case is left to the containment check
        /// against the separator-terminated root.
        /// </summary>
        string GetWorkspaceRelativePath(string path)
        {
            if (mWkInfo == null)
                return path;

            if (PathHelper.IsSamePath(path, mWkInfo.ClientPath))
                return string.Empty;

            if (!path.ToLower().StartsWith(mWkInfo.ClientPath.ToLower()))
                return path;

            char sep = WorkspacePath.GetDirectorySeparator(path);
            string clientPath = mWkInfo.ClientPath;

            // The separator is added so that the Substring below also drops it, not only the root
            // text.
            if (clientPath[clientPath.Length - 1] != sep)
                clientPath = clientPath + sep;

            if (!PathHelper.IsContainedOn(path, clientPath))
                return path;

            return path.Substring(clientPath.Length);
        }

        void InitFromBase(LsDisplayObject obj, string currentPath, string name, string wkpath, int chmod)
        {
            obj.CurrentPath = currentPath;
            obj.Name = name;
            obj.WorkspacePath = wkpath;
            obj.Chmod = chmod;
        }

        /// <summary>
        /// Branch info is fetched for every controlled item; only this path fills in the two GUID
        /// fields.
        /// </summary>
        void DoPrintControlled(
            string currPath,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            int chmod,
            Guid guid,
            Guid itemGuid)
        {
            BranchInfo brInfo = mBranchInfoRetriever.GetBranchInfo(repSpec, revInfo);

            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, currPath, name, GetWorkspaceRelativePath(currPath), chmod);
            obj.BrInfo = brInfo;
            obj.RepSpec = repSpec;
            obj.RevInfo = revInfo;
            obj.Guid = guid;
            obj.ItemGuid = itemGuid;
            obj.Status = LsDisplayItemStatus.Controlled;
            DisplayObject(obj);
        }

        bool mbShowSymlinkNode;
        WorkspaceInfo mWkInfo;
        /// <summary>
        /// Used only to read the disk node of a resolved symlink target.
        /// </summary>
        FsReader mFsReader = new FsReader();
        ICmdNotifier mCmdNotifier;
        Regex mPattern;
        BranchInfoRetriever mBranchInfoRetriever;
        FileTypeChecker mFileTypeChecker;
    }
}
