// Stand-in for the vendor's client library: switching and updating a workspace (whole or partial) to the tree its selector rule loads.
using System.IO;
using Codice.CM.Common.Selectors;
using Codice.Client.GameUI.Update;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    public partial class WorkspaceState
    {
        /// <summary>
        /// The load (true) and unload (false) rules of a partial workspace by repository path; the
        /// deepest rule above an item decides. Null for a whole workspace.
        /// </summary>
        public Dictionary<string, bool> Partial;
    }

    /// <summary>
    /// Writes a tree to the workspace's disk from the blobs: files no longer in the tree are
    /// removed, private files and locally changed files are kept, and the metadata records the
    /// tree, the rule and the changeset.
    /// </summary>
    public static class WorkspaceLoader
    {
        public static ChangesetState Resolve(RepositoryState repState, ItemSelector rule)
        {
            if (rule.branch != null)
            {
                BranchInfo branch = repState.GetBranch(rule.branch.name);
                return repState.GetChangeset(string.IsNullOrEmpty(rule.branch.changeset)
                    ? branch.Changeset : long.Parse(rule.branch.changeset));
            }

            if (rule.label != null)
            {
                MarkerInfo label = repState.FindLabel(rule.label);
                if (label == null)
                    throw new CmException("LABEL_DOESNTEXIST", rule.label);
                return repState.GetChangeset(label.Changeset);
            }

            if (rule.changeset != null)
                return repState.GetChangeset(long.Parse(rule.changeset));

            return GetShelveInfoFromShelvesetId.Get(repState, long.Parse(rule.shelve));
        }

        /// <summary>
        /// Loads the changeset the rule names (or, with bKeepChangeset, the loaded one again),
        /// only below scopeCmPath when one is given. With bCheckMerge, local changes on items the
        /// load would change need a merge: the merge controller runs it, or without one the load is refused.
        /// </summary>
        public static OutOfDateItemsByMount Run(
            WorkspaceInfo wkInfo, ItemSelector rule, string scopeCmPath, bool bCheckMerge,
            bool bKeepChangeset, Dictionary<string, bool> partial, UpdateNotifier updateNotifier,
            UpdateProgress progress, IRunMergeDuringUpdate mergeController = null)
        {
            PendingWorkspace pw = new PendingWorkspace(wkInfo);
            WorkspaceState state = pw.State;
            ServerStore server = pw.Server;
            RepositoryState repState = server.LoadRepository(WorkspaceStore.GetRepository(state));
            ChangesetState target = bKeepChangeset ? repState.GetChangeset(state.ChangesetId) : Resolve(repState, rule);

            if (partial != null)
                state.Partial = partial;

            TreeNode newTree = Filter(target.Tree, "/", state.Partial) ?? new TreeNode(string.Empty, target.Tree.RevInfo);
            if (scopeCmPath != null && scopeCmPath != "/")
                newTree = Graft(state.Tree, newTree, scopeCmPath);

            Dictionary<string, TreeNode> oldItems = Flatten(state.Tree);
            Dictionary<string, TreeNode> newItems = Flatten(newTree);
            Dictionary<long, long> newRevisions = newItems.Values.ToDictionary(n => n.RevInfo.ItemId, n => n.RevInfo.Id);

            HashSet<long> changed = new HashSet<long>(pw.GetChanges(LOCAL_CHANGES)
                .Where(c => c.RevInfo != null).Select(c => c.RevInfo.ItemId));

            if (bCheckMerge && oldItems.Values.Any(n => changed.Contains(n.RevInfo.ItemId) &&
                newRevisions.ContainsKey(n.RevInfo.ItemId) && newRevisions[n.RevInfo.ItemId] != n.RevInfo.Id))
            {
                if (mergeController == null)
                    throw new CmClientException("INCOMING_CHANGES_DONT_MERGE");

                // The merge leaves the merged files as pending changes on the loaded tree; the load then keeps them.
                RepositoryInfo repInfo = WorkspaceStore.GetRepository(state);
                mergeController.ProcessMerge(wkInfo, new MergeSource
                {
                    mergeOptions = MergeOptions.Merge | MergeOptions.ProcessAllMerges | MergeOptions.IncomingChanges,
                    repInfo = repInfo,
                    srcCsetId = target.ChangesetId,
                    dstCsetId = state.ChangesetId,
                }, new MountPointWithPath(new MountPoint(repInfo.GetRepSpec()), MountPointWithPath.ROOT_PATH));
                return Run(wkInfo, rule, scopeCmPath, false, bKeepChangeset, partial, updateNotifier, progress);
            }

            OutOfDateItemsByMount result = new OutOfDateItemsByMount();

            foreach (KeyValuePair<string, TreeNode> old in oldItems.OrderByDescending(i => i.Key.Length))
            {
                if (newItems.ContainsKey(old.Key))
                    continue;

                string fullPath = pw.ToFullPath(old.Key);
                if (old.Value.IsDirectory())
                {
                    if (XlinkTreeNode.IsXlinkNode(old.Value))
                        PendingWorkspace.DeleteFromDisk(fullPath);
                    else if (Directory.Exists(fullPath) && !Directory.EnumerateFileSystemEntries(fullPath).Any())
                        Directory.Delete(fullPath);
                }
                else if (File.Exists(fullPath) && !changed.Contains(old.Value.RevInfo.ItemId))
                {
                    File.Delete(fullPath);
                }
                result.Deleted.Add(new DiffChanged(Difference.DiffNodeStatus.Deleted, old.Key, old.Value.RevInfo));
            }

            List<KeyValuePair<string, TreeNode>> writes = new List<KeyValuePair<string, TreeNode>>();
            foreach (KeyValuePair<string, TreeNode> item in newItems.OrderBy(i => i.Key, StringComparer.Ordinal))
            {
                string fullPath = pw.ToFullPath(item.Key);
                TreeNode old;
                oldItems.TryGetValue(item.Key, out old);

                if (item.Value.IsDirectory())
                {
                    Directory.CreateDirectory(fullPath);
                    if (XlinkTreeNode.IsXlinkNode(item.Value) && (old == null || old.RevInfo.Id != item.Value.RevInfo.Id))
                        PendingXlinks.Write(XlinkTreeNode.GetXlink(item.Value), fullPath);
                    if (old == null)
                        result.Added.Add(new DiffChanged(Difference.DiffNodeStatus.Added, item.Key, item.Value.RevInfo));
                    continue;
                }

                // A private file where the tree brings a new item is kept, as a locally changed one.
                if (changed.Contains(item.Value.RevInfo.ItemId) || (File.Exists(fullPath) &&
                    (old == null || !PendingWorkspace.IsChanged(item.Value, fullPath))))
                    continue;

                writes.Add(item);
                (old == null ? result.Added : result.Changed).Add(
                    new DiffChanged(old == null ? Difference.DiffNodeStatus.Added : Difference.DiffNodeStatus.Changed,
                        item.Key, item.Value.RevInfo));
            }

            UpdateOperationStatus status = new UpdateOperationStatus
            {
                TotalFiles = writes.Count,
                TotalSize = writes.Sum(w => w.Value.RevInfo.Size),
            };
            if (progress != null)
            {
                progress.FilesToDownload = status.TotalFiles;
                progress.SizeToDownload = status.TotalSize;
            }

            foreach (KeyValuePair<string, TreeNode> write in writes)
            {
                string fullPath = pw.ToFullPath(write.Key);
                if (updateNotifier != null)
                    updateNotifier.NotifyMessage(fullPath);
                File.Copy(server.GetBlobPath(write.Value.RevInfo.Hash), fullPath, true);

                status.UpdatedFiles++;
                status.UpdatedSize += write.Value.RevInfo.Size;
                if (updateNotifier != null)
                    updateNotifier.SetUpdateStatus(status);
                if (progress != null)
                {
                    progress.CurrentFile = fullPath;
                    progress.DownloadedFiles = status.UpdatedFiles;
                    progress.DownloadedSize = status.UpdatedSize;
                }
            }

            state.Tree = newTree;
            state.Rule = rule;
            if (scopeCmPath == null || scopeCmPath == "/")
                state.ChangesetId = target.ChangesetId;
            state.CheckedOut.RemoveAll(id => !newRevisions.ContainsKey(id));
            state.Deleted.RemoveAll(id => !newRevisions.ContainsKey(id));
            foreach (long id in state.Moved.Keys.Where(id => !newRevisions.ContainsKey(id)).ToList())
                state.Moved.Remove(id);
            pw.Save();

            AddToProgress(result, wkInfo.ClientPath, progress);
            return result;
        }

        /// <summary>
        /// Sets the selector's rule (null keeps the workspace's) and loads it; the changed items go
        /// to the notifier, or as XML, or into the progress of an update notifier.
        /// </summary>
        public static UpdateResult Update(
            WorkspaceInfo wkInfo, WorkspaceSelector selector, string scopeCmPath, bool bCheckMerge,
            string formatString, XmlOutputConfig xmlConfig, UpdateFlags flags, ICmdNotifier notifier,
            UpdateNotifier updateNotifier, IRunMergeDuringUpdate mergeController = null)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            ItemSelector rule = state.Rule;
            if (selector != null)
            {
                RepositoryInfo repInfo = WorkspaceStore.GetRepository(state);
                RepositorySelector rep = selector.Selectors[0];
                if (rep.name != repInfo.Name && rep.name != SelectorBuilder.GetRepositoryName(repInfo))
                    throw new CmClientException("SWITCH_OPERATION_NOT_SUPPORTED");
                rule = rep.items.FirstOrDefault(i => i.path == "/") ?? rep.items[0];
            }

            UpdateNotifier progress = updateNotifier ?? notifier as UpdateNotifier;
            OutOfDateItemsByMount items = Run(wkInfo, rule, scopeCmPath, bCheckMerge, false, null, progress, null, mergeController);

            if (xmlConfig != null)
                XmlOutputSerializer.Serialize(xmlConfig, ToUpdatedItems(items, wkInfo.ClientPath));
            else if (progress == null && !CheckUpdateFlags.IsSilent(flags))
                Report(items, wkInfo, formatString, notifier);
            return new UpdateResult();
        }

        /// <summary>Prints each item the load changed: as text, in the user's format, or in machine-readable fields.</summary>
        public static void Report(OutOfDateItemsByMount items, WorkspaceInfo wkInfo, string formatString, ICmdNotifier notifier)
        {
            long changesetId = WorkspaceStore.Load(wkInfo).ChangesetId;
            if (notifier == null)
                return;

            foreach (UpdatedItem item in ToUpdatedItems(items, wkInfo.ClientPath).List)
            {
                string message = formatString == null
                    ? BaseCommandsLocalization.GetString("UpdateItem" + item.Action, item.Path)
                    : string.Format(formatString, item.Path, DateTime.Now,
                        UserInfo.Get().GetCurrentUserName(), changesetId);
                notifier.NotifyRawMessage(message, item.Action.ToString(), item.Path);
            }
        }

        public static UpdatedItems ToUpdatedItems(OutOfDateItemsByMount items, string wkPath)
        {
            UpdatedItems result = new UpdatedItems();
            foreach (DiffChanged deleted in items.Deleted)
                result.List.Add(new UpdatedItem(ToFull(wkPath, deleted.Path), deleted.RevInfo, UpdatedItem.Type.DELETED));
            foreach (DiffChanged added in items.Added)
                result.List.Add(new UpdatedItem(ToFull(wkPath, added.Path), added.RevInfo, UpdatedItem.Type.ADDED));
            foreach (DiffChanged changed in items.Changed)
                result.List.Add(new UpdatedItem(ToFull(wkPath, changed.Path), changed.RevInfo, UpdatedItem.Type.CHANGED));
            return result;
        }

        static string ToFull(string wkPath, string cmPath)
        {
            return WorkspacePath.GetWorkspacePathFromCmPath(wkPath, cmPath, Path.DirectorySeparatorChar);
        }

        static void AddToProgress(OutOfDateItemsByMount items, string wkPath, UpdateProgress progress)
        {
            if (progress == null)
                return;

            progress.AddedItems.AddRange(items.Added.Select(i => new UpdateProgress.UpdatedItem(ToFull(wkPath, i.Path))));
            progress.ChangedItems.AddRange(items.Changed.Select(i => new UpdateProgress.UpdatedItem(ToFull(wkPath, i.Path))));
            progress.DeletedItems.AddRange(items.Deleted.Select(i => new UpdateProgress.UpdatedItem(ToFull(wkPath, i.Path))));
        }

        /// <summary>The part of the tree a partial workspace loads (always at least the root).</summary>
        internal static TreeNode Filter(TreeNode node, string cmPath, Dictionary<string, bool> partial)
        {
            if (partial == null)
                return node;

            bool bLoaded = partial.Where(r => PendingWorkspace.IsSameOrUnder(cmPath, r.Key))
                .OrderByDescending(r => r.Key.Length).Select(r => r.Value).FirstOrDefault();

            if (!partial.Keys.Any(k => k != cmPath && PendingWorkspace.IsSameOrUnder(k, cmPath)))
                return bLoaded ? node : null;

            TreeNode result = new TreeNode(node.Name, node.RevInfo) { Children = new List<TreeNode>() };
            foreach (TreeNode child in node.GetChildrenCopy())
            {
                TreeNode loadedChild = Filter(child, PendingWorkspace.Join(cmPath, child.Name), partial);
                if (loadedChild != null)
                    result.AddChild(loadedChild);
            }
            return bLoaded || result.HasChildren || cmPath == "/" ? result : null;
        }

        /// <summary>The loaded tree with the item at cmPath taken from the new tree.</summary>
        static TreeNode Graft(TreeNode loaded, TreeNode newTree, string cmPath)
        {
            TreeNode result = JsonConvert.DeserializeObject<TreeNode>(JsonConvert.SerializeObject(loaded));
            TreeNode newParent = Find(newTree, PendingWorkspace.GetParent(cmPath));
            TreeNode parent = Find(result, PendingWorkspace.GetParent(cmPath));
            if (parent == null)
                return result;

            string name = cmPath.Substring(cmPath.LastIndexOf('/') + 1);
            TreeNode old = parent.GetChild(name);
            if (old != null)
                parent.Children.Remove(old);
            TreeNode replacement = newParent == null ? null : newParent.GetChild(name);
            if (replacement != null)
                parent.AddChild(replacement);
            return result;
        }

        static TreeNode Find(TreeNode tree, string cmPath)
        {
            TreeNode result = tree;
            foreach (string part in cmPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                result = result == null ? null : result.GetChild(part);
            }
            return result;
        }

        static Dictionary<string, TreeNode> Flatten(TreeNode tree)
        {
            Dictionary<string, TreeNode> result = new Dictionary<string, TreeNode>();
            AddAll(tree, "/", result);
            return result;
        }

        static void AddAll(TreeNode node, string cmPath, Dictionary<string, TreeNode> result)
        {
            result[cmPath] = node;
            foreach (TreeNode child in node.GetChildrenCopy())
                AddAll(child, PendingWorkspace.Join(cmPath, child.Name), result);
        }

        /// <summary>The changes a switch or update keeps (a file missing from the disk is loaded again).</summary>
        public const WorkspaceStatusOptions LOCAL_CHANGES =
            WorkspaceStatusOptions.FindChanged | WorkspaceStatusOptions.FindCheckouts |
            WorkspaceStatusOptions.FindAdded | WorkspaceStatusOptions.FindDeleted |
            WorkspaceStatusOptions.FindMoved;
    }
}

namespace Codice.Client.BaseCommands
{
    public partial class BaseCommandsImpl
    {
        /// <summary>
        /// Loads the head of the workspace's branch, also when its rule is pinned to a changeset of
        /// the branch (its rule's object again for a label or changeset).
        /// </summary>
        public IUpdateResult UpdateToLatest(WorkspaceInfo wkInfo, string outputFormat, XmlOutputConfig xmlOutputConfig,
            UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            WorkspaceSelector head = null;
            if (state.Rule.branch != null && !string.IsNullOrEmpty(state.Rule.branch.changeset))
            {
                head = new WorkspaceSelector();
                head.Selectors.Add(new RepositorySelector(WorkspaceStore.GetRepository(state).Name));
                head.Selectors[0].items.Add(new ItemSelector("/") { branch = new BranchSelector(state.Rule.branch.name, null) });
            }
            return WorkspaceLoader.Update(wkInfo, head, null, true, outputFormat, xmlOutputConfig, flags, notifier, null, mergeController);
        }
    }
}
