// Stand-in for the vendor's client library: differences between changeset trees, item history, the workspace tree and the tree listings, from the repository and workspace stores.
using System.IO;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Selectors;

namespace Codice.Client.Common.Store
{
    public static partial class Revisions
    {
        /// <summary>What changed from one changeset tree to another, by item id.</summary>
        public static List<ClientDiff> Diff(RepositoryInfo repInfo, long srcChangesetId, long dstChangesetId)
        {
            RepositoryState state = RepositoryState.Of(repInfo);
            ChangesetState src = state.FindChangeset(srcChangesetId);
            ChangesetState dst = state.FindChangeset(dstChangesetId);
            if (src == null || dst == null)
                throw new CmException("CS_NOT_FOUND", src == null ? srcChangesetId : dstChangesetId);

            Dictionary<long, TreeNodePath> before = RepositoryState.IndexItems(src.Tree);
            Dictionary<long, TreeNodePath> after = RepositoryState.IndexItems(dst.Tree);
            MountPointWithPath mount = new MountPointWithPath(new MountPoint(repInfo.GetRepSpec()), MountPointWithPath.ROOT_PATH);
            List<Difference> result = new List<Difference>();

            foreach (TreeNodePath node in after.Values)
            {
                RevisionInfo rev = node.Node.RevInfo;
                TreeNodePath old;
                if (!before.TryGetValue(rev.ItemId, out old))
                {
                    result.Add(NewDiff(Difference.DiffNodeStatus.Added, node, null));
                    continue;
                }
                if (old.Path != node.Path)
                    result.Add(new DiffMoved(old.Path, node.Path, old.Node.RevInfo, rev)
                    {
                        Path = node.Path, IsDirectory = node.Node.IsDirectory(), ItemId = rev.ItemId, RevInfo = rev, Base = old.Node.RevInfo,
                    });
                if (!node.Node.IsDirectory() && rev.Hash != old.Node.RevInfo.Hash)
                    result.Add(NewDiff(Difference.DiffNodeStatus.Changed, node, old.Node.RevInfo));
            }

            foreach (TreeNodePath node in before.Values.Where(n => !after.ContainsKey(n.Node.RevInfo.ItemId)))
                result.Add(NewDiff(Difference.DiffNodeStatus.Deleted, node, node.Node.RevInfo));

            return result.OrderBy(d => d.Path, StringComparer.Ordinal)
                .Select(d => new ClientDiff(d, mount) { ItemMerge = GetItemMerge(state, d) }).ToList();
        }

        /// <summary>The merge links of the changeset that made the item's revision, from sources that hold the item.</summary>
        static ItemMerge GetItemMerge(RepositoryState state, Difference diff)
        {
            ChangesetState made = diff.Status == Difference.DiffNodeStatus.Deleted ? null : state.FindChangeset(diff.RevInfo.Changeset);
            if (made == null)
                return null;
            ItemMerge result = new ItemMerge();
            foreach (StoredMergeLink link in made.MergeLinks)
            {
                ChangesetState source = state.FindChangesetOrShelve(link.SourceChangesetId);
                if (source != null && RepositoryState.FindItem(source.Tree, diff.RevInfo.ItemId) != null)
                    result.Merges.Add(new RevisionMerge
                    {
                        Type = link.Type,
                        Link = new MergeLink { SourceObject = source, DestinationObject = made, Type = link.Type },
                    });
            }
            return result;
        }

        static Difference NewDiff(Difference.DiffNodeStatus status, TreeNodePath node, RevisionInfo baseRev)
        {
            return new DiffChanged(status, node.Path, node.Node.RevInfo)
            {
                IsDirectory = node.Node.IsDirectory(), Base = baseRev,
                ItemFSProtection = node.Node.ItemFSProtection,
            };
        }

        /// <summary>Line counts of what changed from one text to another: changed lines pair a removed with an added one.</summary>
        public static DiffMetricsData Metrics(string[] a, string[] b)
        {
            int added = b.Length - LineDiff.Match(a, b).Count(i => i >= 0);
            int deleted = a.Length - (b.Length - added);
            int changed = Math.Min(added, deleted);
            return new DiffMetricsData(changed, added - changed, deleted - changed);
        }

        /// <summary>The revisions of the item that holds rev, newest last, with the branches they were made on.</summary>
        public static ItemHistory GetHistory(RepositoryInfo repInfo, long itemId)
        {
            RepositoryState state = RepositoryState.Of(repInfo);
            ChangesetState last = state.Changesets.Where(c => RepositoryState.FindItem(c.Tree, itemId) != null)
                .OrderBy(c => c.ChangesetId).LastOrDefault();
            if (last == null)
                throw new CmException("ITEM_NOT_FOUND", itemId);

            ItemHistory result = new ItemHistory { RepSpec = repInfo.GetRepSpec(), ItemId = itemId };
            foreach (RevisionInfo rev in state.GetItemRevisions(RepositoryState.FindItem(last.Tree, itemId).Node.RevInfo))
            {
                result.Revisions.Add(new HistoryRevision
                {
                    Id = rev.Id, ItemId = rev.ItemId, ChangeSet = rev.Changeset, BranchId = rev.BranchId,
                    Type = rev.Type, Size = rev.Size, Hash = rev.Hash, Owner = rev.Owner,
                    Comment = rev.Comment, UtcTimeStamp = rev.UtcTimeStamp, GUID = rev.GUID, RepId = rev.RepId,
                    DataStatus = state.ArchivedRevisions.Contains(rev.Id) ? HistoryRevision.DataAvailability.ARCHIVED
                        : state.PurgedRevisions.Contains(rev.Id) ? HistoryRevision.DataAvailability.PURGED
                        : HistoryRevision.DataAvailability.AVAILABLE,
                });
                BranchInfo branch = state.Branches.FirstOrDefault(b => b.Id == rev.BranchId);
                if (branch != null)
                    result.Branches[branch.Id] = new HistoryBranch(branch.Id, branch.Name);
            }
            return result;
        }

        /// <summary>The removals ("removed") or moves ("moved") of the repository's items, each in the changeset that made it.</summary>
        public static IList FindRealizations(RepositoryState state, string what)
        {
            List<RemovedRealizationInfo> removed = new List<RemovedRealizationInfo>();
            List<MoveRealizationInfo> moved = new List<MoveRealizationInfo>();
            foreach (ChangesetState cset in state.Changesets)
            {
                ChangesetState parent = state.FindChangeset(cset.ParentId);
                if (parent == null)
                    continue;
                Dictionary<long, TreeNodePath> afterItems = RepositoryState.AllNodes(cset.Tree, "/")
                    .ToDictionary(n => n.Node.RevInfo.ItemId);
                string branch = state.Branches.Where(b => b.Id == cset.BranchId).Select(b => b.Name).FirstOrDefault();
                RevisionInfo dirRev = cset.Tree.RevInfo;
                foreach (TreeNodePath before in RepositoryState.AllNodes(parent.Tree, "/"))
                {
                    long itemId = before.Node.RevInfo.ItemId;
                    TreeNodePath after = afterItems.GetValueOrDefault(itemId);
                    if (after == null)
                        removed.Add(new RemovedRealizationInfo
                        {
                            ItemId = itemId, CmPath = before.Path, DirRev = dirRev, Branch = branch,
                            Owner = cset.Owner, UtcTimeStamp = cset.UtcTimeStamp, Comment = cset.Comment, RepId = cset.RepId,
                        });
                    else if (after.Path != before.Path)
                        moved.Add(new MoveRealizationInfo
                        {
                            ItemId = itemId, SrcCmPath = before.Path, DstCmPath = after.Path, SrcDirRev = dirRev,
                            DstDirRev = dirRev, SrcBranch = branch, DstBranch = branch,
                            Owner = cset.Owner, UtcTimeStamp = cset.UtcTimeStamp, Comment = cset.Comment, RepId = cset.RepId,
                        });
                }
            }
            return what == "removed" ? (IList)removed : moved;
        }

        /// <summary>The tree at cmPath of the changeset a selector ("rep "r" path "/" br "/main"") loads; null when there is none.</summary>
        public static TreeContent GetSelectorContent(string selector, string cmPath, bool bRecursive)
        {
            RepositorySelector rep = SelectorManager.ParseSelector(selector).Selectors[0];
            ItemSelector item = rep.items[0];
            string[] name = rep.name.Split('@', 2);
            RepositoryInfo repInfo = RepositoryState.Resolve(new RepositorySpec(name[0],
                name.Length > 1 ? name[1] : ClientConfig.Get().GetWorkspaceServer()), null, selector);
            ChangesetState cset = RepositoryState.Of(repInfo).ResolveChangeset(item.branch == null ? null : item.branch.name,
                item.label, item.changeset ?? (item.branch == null ? null : item.branch.changeset));
            if (cset == null || RepositoryState.FindNode(cset.Tree, cmPath) == null)
                return null;
            return new TreeContent(CopyTree(cset.Tree, cmPath, bRecursive), repInfo);
        }

        /// <summary>A copy of the tree at cmPath, its children down one level or all of them.</summary>
        public static TreeNode CopyTree(TreeNode tree, string cmPath, bool bRecursive)
        {
            TreeNode node = RepositoryState.FindNode(tree, cmPath);
            if (node == null)
                throw new CmException("ITEM_NOT_FOUND", cmPath);
            return Copy(node, bRecursive ? int.MaxValue : 1);
        }

        static TreeNode Copy(TreeNode node, int depth)
        {
            TreeNode result = new TreeNode(node.Name, node.RevInfo) { ItemFSProtection = node.ItemFSProtection };
            if (node.Children != null && depth > 0)
                result.Children = node.Children.Select(c => Copy(c, depth - 1)).ToList();
            return result;
        }

        /// <summary>The controlled item at a workspace path as the workspace has it now (an added one with a local revision); null for a private path.</summary>
        public static WorkspaceTreeNode GetWorkspaceNode(WorkspaceInfo wkInfo, string path, bool bRecursive, bool bChildren)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            RepositorySpec repSpec = WorkspaceStore.GetRepository(wk.State).GetRepSpec();
            Dictionary<string, WkItem> view = wk.GetView();
            return BuildNode(wk, view, repSpec, wk.ToCmPath(path), bChildren ? (bRecursive ? int.MaxValue : 1) : 0);
        }

        static WorkspaceTreeNode BuildNode(PendingWorkspace wk, Dictionary<string, WkItem> view, RepositorySpec repSpec, string cmPath, int depth)
        {
            WkItem item = view.GetValueOrDefault(cmPath);
            if (item == null)
                return null;

            string fullPath = wk.ToFullPath(cmPath);
            RevisionInfo rev = item.Node == null ? new RevisionInfo
            {
                Type = item.IsDir ? EnumRevisionType.Directory : EnumRevisionType.Text,
                Size = item.IsDir || !File.Exists(fullPath) ? 0 : new FileInfo(fullPath).Length,
                UtcTimeStamp = File.GetLastWriteTimeUtc(fullPath),
                CheckedOut = true,
            } : item.Node.RevInfo;
            if (item.Node != null && wk.State.CheckedOut.Contains(rev.ItemId))
                rev = new RevisionInfo
                {
                    Id = rev.Id, ItemId = rev.ItemId, ParentId = rev.Id, BranchId = rev.BranchId, Type = rev.Type,
                    Size = rev.Size, Hash = rev.Hash, Owner = rev.Owner, UtcTimeStamp = rev.UtcTimeStamp, RepId = rev.RepId,
                    CheckedOut = true,
                };
            string name = Path.GetFileName(cmPath == "/" ? wk.WkInfo.ClientPath : cmPath);
            ClientXlink xlink = PendingXlinks.GetXlink(wk.State, item);
            if (xlink != null)
            {
                // An xlink holds the linked tree, whose items belong to the linked repository.
                WorkspaceTreeNode xlinkNode = new XlinkWorkspaceTreeNode { Name = name, RevInfo = rev, RepSpec = repSpec, Xlink = xlink };
                if (depth > 0)
                    foreach (TreeNode child in PendingXlinks.GetLinkedTree(xlink).GetChildrenCopy())
                        xlinkNode.AddChild(Linked(child, xlink.RepSpec, depth - 1));
                return xlinkNode;
            }

            WorkspaceTreeNode result = new WorkspaceTreeNode(name, rev, repSpec);
            if (depth == 0 || !item.IsDir)
                return result;

            IEnumerable<string> children = view.Keys.Where(p => p != "/" && PendingWorkspace.GetParent(p) == cmPath)
                .OrderBy(p => p, StringComparer.Ordinal);
            result.Children = new List<WorkspaceTreeNode>();
            foreach (string child in children)
            {
                WorkspaceTreeNode node = BuildNode(wk, view, repSpec, child, depth - 1);
                if (node == null)
                    continue;
                node.Parent = result;
                result.Children.Add(node);
            }
            return result;
        }

        static WorkspaceTreeNode Linked(TreeNode node, RepositorySpec repSpec, int depth)
        {
            WorkspaceTreeNode result = new WorkspaceTreeNode(node.Name, node.RevInfo, repSpec);
            if (depth > 0)
                foreach (TreeNode child in node.GetChildrenCopy())
                    result.AddChild(Linked(child, repSpec, depth - 1));
            return result;
        }
    }
}

namespace Codice.CM.WorkspaceServer
{
    using Codice.Client.Common.Store;

    public partial class WorkspaceTreeHandler
    {
        public WorkspaceTreeNode GetWorkspaceTree(string path)
        {
            return WkGetWorkspaceTreeNode(path);
        }

        public WorkspaceTreeNode GetWorkspaceTree(WorkspaceInfo wkInfo, string path, bool bRecursive)
        {
            return Revisions.GetWorkspaceNode(wkInfo, path, bRecursive, bRecursive);
        }

        public WorkspaceTreeNode WkGetWorkspaceTreeNode(string path)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(path);
            return wkInfo == null ? null : Revisions.GetWorkspaceNode(wkInfo, path, false, false);
        }
    }
}

namespace Codice.Client.Common.Store
{
    public partial class ItemHandler
    {
        /// <summary>The changeset a branch starts from.</summary>
        public ChangesetInfo GetParentChangesetForBranch(long repId, long branchId)
        {
            RepositoryState state = LoadRepository(repId);
            BranchInfo branch = state.Branches.FirstOrDefault(b => b.Id == branchId);
            return branch == null ? null : state.FindChangeset(branch.BaseChangeset);
        }

        /// <summary>The GUIDs of branches, changesets and revisions by object id; empty for an unknown id.</summary>
        public Guid[] GetObjectGuids(long repId, Codice.CM.Common.Serialization.LongArray objectIds)
        {
            RepositoryState state = LoadRepository(repId);
            Dictionary<long, Guid> guids = new Dictionary<long, Guid>();
            foreach (ObjectInfo obj in state.Branches.Cast<ObjectInfo>().Concat(state.Changesets)
                .Concat(state.Changesets.SelectMany(c => RepositoryState.AllNodes(c.Tree, "/")).Select(n => n.Node.RevInfo)))
                guids[obj.Id] = obj.GUID;
            return objectIds.Values.Select(id => guids.GetValueOrDefault(id)).ToArray();
        }

        /// <summary>Throws when the item has no revision in the changeset the spec names.</summary>
        public void ResolveRevSpec(long repId, RevSpec revSpec)
        {
            ChangesetState cset = LoadRepository(repId).FindChangeset(revSpec.changesetNumber);
            if (cset == null || RepositoryState.FindItem(cset.Tree, revSpec.itemId) == null)
                throw new CmException("REVISION_CANT_BE_FOUND", revSpec.ToString());
        }
    }
}
