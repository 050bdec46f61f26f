// Stand-in for the vendor's client library: the merge calculated from the repository trees, its application to a workspace or a branch, merge links and shelves.
using System.IO;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    /// <summary>A merge link: the changeset merged from, its kind, and the base of an interval.</summary>
    public class StoredMergeLink
    {
        public long Id;
        public long SourceChangesetId;
        public Guid SourceChangesetGuid;
        public long BaseChangesetId = -1;
        public MergeChangeType Type;
    }

    public partial class ChangesetState
    {
        public List<StoredMergeLink> MergeLinks = new List<StoredMergeLink>();
    }

    /// <summary>Shelves are changesets with negative numbers, kept apart from the branches.</summary>
    public partial class RepositoryState
    {
        public List<ChangesetState> Shelves = new List<ChangesetState>();
        public long LastShelveNumber;

        public ChangesetState FindChangesetOrShelve(long changesetId)
        {
            return changesetId < 0
                ? Shelves.FirstOrDefault(s => s.ChangesetId == changesetId)
                : FindChangeset(changesetId);
        }

        /// <summary>The changeset and every changeset it comes from, through parents and merge links.</summary>
        public HashSet<long> GetAncestors(long changesetId)
        {
            HashSet<long> result = new HashSet<long>();
            Stack<long> pending = new Stack<long>();
            pending.Push(changesetId);

            while (pending.Count > 0)
            {
                ChangesetState cset = FindChangesetOrShelve(pending.Pop());
                if (cset == null || !result.Add(cset.ChangesetId))
                    continue;
                if (cset.ChangesetId != 0)
                    pending.Push(cset.ParentId);
                foreach (StoredMergeLink link in cset.MergeLinks.Where(l => l.Type == MergeChangeType.Merge))
                    pending.Push(link.SourceChangesetId);
            }
            return result;
        }
    }

    public partial class WorkspaceState
    {
        public List<StoredMergeLink> PendingMergeLinks = new List<StoredMergeLink>();

        /// <summary>Items a merge added, by path: the check-in keeps their item ids.</summary>
        public Dictionary<string, long> MergedItemIds = new Dictionary<string, long>();
    }

    /// <summary>The merge of two trees against their common ancestor, and its application.</summary>
    public static class StoreMerge
    {
        class Item
        {
            public string Path;
            public TreeNode Node;
            public long ParentItemId = -1;
        }

        public static RepositoryState Load(RepositoryInfo repInfo)
        {
            return ServerStore.For(repInfo.Server).LoadRepository(repInfo);
        }

        /// <summary>The tree a merge goes into: the workspace's loaded tree (its changeset's whole tree when partial) with the local contents, or the destination branch head.</summary>
        public static TreeNode GetDestinationTree(WorkspaceInfo wkInfo, MergeSource source, RepositoryState repState)
        {
            if (source.dstBranch != null || wkInfo == null)
                return repState.GetChangeset(source.dstCsetId).Tree;
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            TreeNode tree = state.Partial == null ? state.Tree : repState.GetChangeset(state.ChangesetId).Tree;
            return WithLocalContents(wkInfo, tree);
        }

        /// <summary>A copy of the tree whose locally changed files have the content on the disk.</summary>
        static TreeNode WithLocalContents(WorkspaceInfo wkInfo, TreeNode tree)
        {
            TreeNode result = JsonConvert.DeserializeObject<TreeNode>(JsonConvert.SerializeObject(tree));
            Dictionary<long, Item> items = Index(result);
            Item item;
            foreach (ChangeInfo change in new PendingWorkspace(wkInfo).GetChanges(WorkspaceStatusOptions.FindChanged))
            {
                if (change.RevInfo != null && items.TryGetValue(change.RevInfo.ItemId, out item))
                    item.Node.RevInfo.Hash = PendingWorkspace.HashFile(change.Path);
            }
            return result;
        }

        public static MergeResult Calculate(
            WorkspaceInfo wkInfo, MergeSource source, MergeConflictArray solvedConflicts)
        {
            RepositoryState repState = Load(source.repInfo);
            ChangesetState src = repState.FindChangesetOrShelve(source.srcCsetId);
            if (src == null)
                throw new CmException(source.IsShelve ? "SHELVE_DOESNTEXIST" : "CHANGESET_DOESNTEXIST",
                    source.IsShelve ? "sh:" + (-source.srcCsetId) : source.srcCsetId.ToString());

            MergeResult result = new MergeResult { ResultStatus = MergeResultStatus.MERGE_DETERMINED };
            // An xlinked repository merges into the changeset the xlink loads, not into the workspace's tree.
            if (wkInfo != null && !source.repInfo.GetRepSpec().EqualsToRepInfo(WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo))))
                wkInfo = null;
            HashSet<long> dstAncestors = repState.GetAncestors(source.dstCsetId);
            if (wkInfo != null && source.dstBranch == null && HasPendingLink(wkInfo, src.ChangesetId))
            {
                result.ResultStatus = MergeResultStatus.ALREADY_CONNECTED_BUT_IN_PENDING;
                return result;
            }

            long baseId;
            if (source.ancestorCsetId >= 0)
                baseId = source.ancestorCsetId;
            else if (MergeOptionsChecker.IsCherrypick(source.mergeOptions))
                baseId = src.ParentId;
            else if (dstAncestors.Contains(src.ChangesetId))
            {
                result.ResultStatus = MergeResultStatus.ALREADY_CONNECTED;
                return result;
            }
            else
                baseId = repState.GetAncestors(src.ChangesetId).Where(dstAncestors.Contains).Max();

            result.AncestorCsetIds.Add(baseId);
            Compare(Index(repState.GetChangeset(baseId).Tree), Index(src.Tree),
                Index(GetDestinationTree(wkInfo, source, repState)), result.ResultConflicts,
                solvedConflicts ?? new MergeConflictArray());
            return result;
        }

        /// <summary>A link left by a merge whose changes were all undone no longer counts.</summary>
        public static bool HasPendingLink(WorkspaceInfo wkInfo, long srcCsetId)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            return wk.State.PendingMergeLinks.Any(l => l.SourceChangesetId == srcCsetId) &&
                wk.GetChanges(WorkspaceStatusOptions.FindAdded | WorkspaceStatusOptions.FindCheckouts |
                    WorkspaceStatusOptions.FindDeleted | WorkspaceStatusOptions.FindMoved).Count > 0;
        }

        /// <summary>After an undo that left no pending change, the merge links (and merged item ids) go with the merge.</summary>
        public static void ForgetUndoneMerges(PendingWorkspace wk)
        {
            if (wk.GetChanges(WorkspaceStatusOptions.FindAdded | WorkspaceStatusOptions.FindCheckouts |
                    WorkspaceStatusOptions.FindDeleted | WorkspaceStatusOptions.FindMoved).Count > 0)
                return;
            wk.State.PendingMergeLinks.Clear();
            wk.State.MergedItemIds.Clear();
        }

        static Dictionary<long, Item> Index(TreeNode root)
        {
            Dictionary<long, Item> result = new Dictionary<long, Item>();
            AddItems(root, "/", -1, result);
            return result;
        }

        static void AddItems(TreeNode node, string path, long parentItemId, Dictionary<long, Item> result)
        {
            result[node.RevInfo.ItemId] = new Item { Path = path, Node = node, ParentItemId = parentItemId };
            foreach (TreeNode child in node.GetChildrenCopy())
                AddItems(child, PendingWorkspace.Join(path, child.Name), node.RevInfo.ItemId, result);
        }

        static void Compare(Dictionary<long, Item> b, Dictionary<long, Item> s, Dictionary<long, Item> d,
            MergeTreeResult result, MergeConflictArray solved)
        {
            Dictionary<string, Item> dstByPath = d.Values.ToDictionary(i => i.Path);

            foreach (long itemId in b.Keys.Union(s.Keys).OrderBy(id => id))
            {
                Item bi, si, di;
                b.TryGetValue(itemId, out bi);
                s.TryGetValue(itemId, out si);
                d.TryGetValue(itemId, out di);

                if (bi == null)
                {
                    if (di != null || (si.ParentItemId >= 0 && !s.ContainsKey(si.ParentItemId)))
                        continue;
                    string path = GetDstPath(si, s, d);
                    Item twin;
                    DiffChanged added = new DiffChanged(Difference.DiffNodeStatus.Added, path, si.Node.RevInfo)
                    {
                        IsDirectory = si.Node.IsDirectory()
                    };
                    if (path != null && dstByPath.TryGetValue(path, out twin))
                        Twin(IsMoved(b, twin)
                            ? new AddMoveConflict(added, Moved(b[twin.Node.RevInfo.ItemId], twin), true)
                            : new EvilTwinConflict(added, ToDiff(twin, Difference.DiffNodeStatus.Added), false),
                            twin, () => result.AddsToApply.Add(added), solved, result);
                    else if (path != null)
                        result.AddsToApply.Add(added);
                    continue;
                }

                bool bDstChanged = di != null && IsChanged(bi, di);
                bool bDstMoved = di != null && IsMoved(bi, di);

                if (si == null)
                {
                    if (bi.ParentItemId >= 0 && !s.ContainsKey(bi.ParentItemId))
                        continue;
                    DiffChanged deleted = new DiffChanged(Difference.DiffNodeStatus.Deleted, bi.Path, bi.Node.RevInfo)
                    {
                        IsDirectory = bi.Node.IsDirectory()
                    };
                    if (di == null)
                        result.DeleteDeleteWarnings.Add(new DeleteDeleteWarning(deleted, deleted));
                    else if (bDstMoved)
                        Conflict(new MoveDeleteConflict(deleted, Moved(bi, di), false),
                            solved, result, () => result.DeletesToApply.Add(ToDiff(di, Difference.DiffNodeStatus.Deleted)), null);
                    else if (bDstChanged)
                        Conflict(new ChangeDeleteConflict(deleted, ToDiff(di, Difference.DiffNodeStatus.Changed), false),
                            solved, result, () => result.DeletesToApply.Add(ToDiff(di, Difference.DiffNodeStatus.Deleted)), null);
                    else
                        result.DeletesToApply.Add(ToDiff(di, Difference.DiffNodeStatus.Deleted));
                    continue;
                }

                bool bSrcChanged = IsChanged(bi, si);
                bool bSrcMoved = IsMoved(bi, si);
                if (!bSrcChanged && !bSrcMoved)
                    continue;

                if (di == null)
                {
                    if (bi.ParentItemId >= 0 && !d.ContainsKey(bi.ParentItemId))
                        continue;
                    DiffChanged restored = new DiffChanged(Difference.DiffNodeStatus.Added, GetDstPath(si, s, d) ?? si.Path, si.Node.RevInfo)
                    {
                        IsDirectory = si.Node.IsDirectory()
                    };
                    DiffChanged dstDeleted = new DiffChanged(Difference.DiffNodeStatus.Deleted, bi.Path, bi.Node.RevInfo);
                    if (bSrcMoved)
                        Conflict(new MoveDeleteConflict(Moved(bi, si), dstDeleted, true),
                            solved, result, () => result.AddsToApply.Add(restored), null);
                    else
                        Conflict(new ChangeDeleteConflict(ToDiff(si, Difference.DiffNodeStatus.Changed), dstDeleted, true),
                            solved, result, () => result.AddsToApply.Add(restored), null);
                    continue;
                }

                if (bSrcMoved)
                {
                    DiffMoved move = new DiffMoved(di.Path, GetDstPath(si, s, d) ?? si.Path, di.Node.RevInfo, si.Node.RevInfo);
                    Item occupant, cycle = FindMovedAncestorUnder(d.GetValueOrDefault(si.ParentItemId), di, b, d);
                    if (cycle != null)
                        Conflict(new CycleMoveConflict(Moved(bi, si), Moved(b[cycle.Node.RevInfo.ItemId], cycle)), solved, result,
                            () => result.MovesToApply.AddRange(new[] {
                                new DiffMoved(cycle.Path, b[cycle.Node.RevInfo.ItemId].Path, cycle.Node.RevInfo, cycle.Node.RevInfo),
                                new DiffMoved(di.Path, si.Path, di.Node.RevInfo, si.Node.RevInfo) }), null);
                    else if (!bDstMoved && dstByPath.TryGetValue(move.DstPath, out occupant) && occupant != di &&
                        (!b.ContainsKey(occupant.Node.RevInfo.ItemId) || IsMoved(b, occupant)))
                        Twin(IsMoved(b, occupant)
                            ? new EvilTwinConflict(Moved(bi, si), Moved(b[occupant.Node.RevInfo.ItemId], occupant), true)
                            : new AddMoveConflict(Moved(bi, si), ToDiff(occupant, Difference.DiffNodeStatus.Added), false),
                            occupant, () => result.MovesToApply.Add(move), solved, result);
                    else if (!bDstMoved)
                        result.MovesToApply.Add(move);
                    else if (di.ParentItemId != si.ParentItemId || di.Node.Name != si.Node.Name)
                        Conflict(new DivergentMoveConflict(Moved(bi, si), Moved(bi, di)),
                            solved, result, () => result.MovesToApply.Add(move), null);
                }

                if (!bSrcChanged || si.Node.RevInfo.Hash == di.Node.RevInfo.Hash)
                    continue;
                FileConflict file = new FileConflict(
                    ToDiff(si, Difference.DiffNodeStatus.Changed), ToDiff(di, Difference.DiffNodeStatus.Changed), bi.Node.RevInfo);
                if (bDstChanged)
                    result.FileConflicts.Add(file);
                else
                    result.FilesModifiedOnSource.Add(file);
            }
        }

        /// <summary>Two items for one destination path: keeping the source deletes the destination's, a rename moves it aside.</summary>
        static void Twin(DirectoryConflict conflict, Item twin, Action applySource, MergeConflictArray solved, MergeTreeResult result)
        {
            Conflict(conflict, solved, result,
                () => { result.DeletesToApply.Add(ToDiff(twin, Difference.DiffNodeStatus.Deleted)); applySource(); },
                name => { result.MovesToApply.Add(new DiffMoved(twin.Path, PendingWorkspace.Join(PendingWorkspace.GetParent(twin.Path), name), twin.Node.RevInfo, twin.Node.RevInfo)); applySource(); });
        }

        static bool IsMoved(Dictionary<long, Item> b, Item after)
        {
            Item before;
            return b.TryGetValue(after.Node.RevInfo.ItemId, out before) && IsMoved(before, after);
        }

        /// <summary>A source move of an item under a directory the destination moved under that item: the directory, or null.</summary>
        static Item FindMovedAncestorUnder(Item parent, Item moved, Dictionary<long, Item> b, Dictionary<long, Item> d)
        {
            for (Item item = parent; item != null && MergePathOperations.IsSameOrUnder(item.Path, moved.Path);
                item = item.ParentItemId < 0 ? null : d[item.ParentItemId])
            {
                if (item != moved && IsMoved(b, item))
                    return item;
            }
            return null;
        }

        /// <summary>A conflict solved earlier (same kind, same item) applies its answer; otherwise it is reported.</summary>
        static void Conflict(DirectoryConflict conflict, MergeConflictArray solved, MergeTreeResult result,
            Action keepSource, Action<string> rename)
        {
            DirectoryConflict answer = solved.OfType<DirectoryConflict>().FirstOrDefault(c =>
                c.GetType() == conflict.GetType() && c.GetSrcItemId() == conflict.GetSrcItemId() && c.IsResolved());

            if (answer == null)
            {
                result.DirectoryConflicts.Add(conflict);
                return;
            }
            if (answer.Resolution == DirectoryConflictResolution.KeepSource)
                keepSource();
            else if (answer.Resolution == DirectoryConflictResolution.RenameDestination && rename != null)
                rename(answer.NewName);
        }

        static DiffChanged ToDiff(Item item, Difference.DiffNodeStatus status)
        {
            return new DiffChanged(status, item.Path, item.Node.RevInfo) { IsDirectory = item.Node.IsDirectory() };
        }

        static DiffMoved Moved(Item before, Item after)
        {
            return new DiffMoved(before.Path, after.Path, before.Node.RevInfo, after.Node.RevInfo);
        }

        static bool IsChanged(Item before, Item after)
        {
            return !before.Node.IsDirectory() && before.Node.RevInfo.Hash != after.Node.RevInfo.Hash;
        }

        static bool IsMoved(Item before, Item after)
        {
            return before.ParentItemId != after.ParentItemId || before.Node.Name != after.Node.Name;
        }

        /// <summary>Where a source item goes in the destination: under its parent as the destination has it.</summary>
        static string GetDstPath(Item si, Dictionary<long, Item> s, Dictionary<long, Item> d)
        {
            Item parent;
            if (d.TryGetValue(si.ParentItemId, out parent))
                return PendingWorkspace.Join(parent.Path, si.Node.Name);
            if (!s.TryGetValue(si.ParentItemId, out parent))
                return null;
            string parentPath = GetDstPath(parent, s, d);
            return parentPath == null ? null : PendingWorkspace.Join(parentPath, si.Node.Name);
        }

        /// <summary>The content a file conflict takes: the source's or the destination's, as the options or the user say.</summary>
        public static RevisionInfo ChooseContent(FileConflict conflict, MergeResolutionOptions options, ICmdNotifier notifier)
        {
            switch (options == null ? MergeContributorType.ContributorToMerge : options.Contributor)
            {
                case MergeContributorType.DestinationChangeset:
                case MergeContributorType.Destination:
                    return conflict.Dst.RevInfo;
                case MergeContributorType.ChangesetToMerge:
                case MergeContributorType.None:
                    break;
                default:
                    return conflict.Src.RevInfo;
            }

            // An update merges incoming changes with no contributor: it has no --keepsource or --keepdestination.
            string unsolved = options.Contributor == MergeContributorType.None
                ? "UPDATE_FILE_CONFLICT_UNSOLVED" : "MERGE_FILE_CONFLICT_UNSOLVED";
            if (options.NonInteractive)
                throw new CmClientException(unsolved, conflict.Dst.Path);

            while (true)
            {
                string question = string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ChooseFileContributor), conflict.Dst.Path);
                if (notifier != null)
                    notifier.NotifyMessage(question);
                else
                    Console.Out.WriteLine(question);
                string reply = Console.ReadLine();
                if (reply == null)
                    throw new CmClientException(unsolved, conflict.Dst.Path);
                reply = reply.Trim().ToLowerInvariant();
                if (reply == "src" || reply == "s")
                    return conflict.Src.RevInfo;
                if (reply == "dst" || reply == "d")
                    return conflict.Dst.RevInfo;
            }
        }

        /// <summary>Brings the merge into the workspace as pending changes with a pending merge link.</summary>
        public static void ApplyToWorkspace(WorkspaceInfo wkInfo, MergeSource source, MergeResult mergeResult,
            MergeResolutionOptions options, ICmdNotifier notifier)
        {
            MergeTreeResult r = mergeResult.ResultConflicts;
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            Dictionary<long, WkItem> loaded = wk.GetLoadedItems();
            List<KeyValuePair<string, RevisionInfo>> contents = r.FilesModifiedOnSource
                .Select(f => new KeyValuePair<string, RevisionInfo>(f.Dst.Path, f.Src.RevInfo))
                .Concat(r.FileConflicts.Select(f => new KeyValuePair<string, RevisionInfo>(f.Dst.Path,
                    ChooseContent(f, IsLocalEdit(f, loaded) ? AskForLocalEdit(options) : options, notifier))))
                .ToList();

            foreach (DiffChanged deleted in r.DeletesToApply)
                wk.Delete(wk.ToFullPath(deleted.Path), false);

            foreach (DiffMoved moved in r.MovesToApply.OrderBy(m => m.DstPath.Length))
                wk.Move(wk.ToFullPath(moved.SrcPath), wk.ToFullPath(moved.DstPath));

            foreach (DiffChanged added in r.AddsToApply.OrderBy(a => a.Path.Length))
            {
                string fullPath = wk.ToFullPath(added.Path);
                if (added.IsDirectory)
                    Directory.CreateDirectory(fullPath);
                else
                    WriteContent(wk, added.RevInfo, fullPath);
                wk.State.Added.Add(added.Path);
                wk.State.MergedItemIds[added.Path] = added.ItemId;
            }

            foreach (KeyValuePair<string, RevisionInfo> content in contents)
            {
                string fullPath = wk.ToFullPath(content.Key);
                wk.Checkout(fullPath);
                if (!File.Exists(fullPath) || PendingWorkspace.HashFile(fullPath) != content.Value.Hash)
                    WriteContent(wk, content.Value, fullPath);
            }

            if (!source.IsShelve && (source.mergeOptions & MergeOptions.IncomingChanges) == 0)
            {
                wk.State.PendingMergeLinks.RemoveAll(l => l.SourceChangesetId == source.srcCsetId);
                wk.State.PendingMergeLinks.Add(NewLink(source));
            }
            wk.Save();
        }

        static bool IsLocalEdit(FileConflict conflict, Dictionary<long, WkItem> loaded)
        {
            WkItem item;
            return loaded.TryGetValue(conflict.Dst.ItemId, out item) && item.Node.RevInfo.Hash != conflict.Dst.RevInfo.Hash;
        }

        /// <summary>A shelve's side does not win over a local edit: the user is asked, as in an update.</summary>
        static MergeResolutionOptions AskForLocalEdit(MergeResolutionOptions options)
        {
            if (options == null || (options.Contributor != MergeContributorType.OnlyFromSource && options.Contributor != MergeContributorType.Shelve))
                return options;
            return new MergeResolutionOptions(options.ResolutionType, MergeContributorType.None, options.SkipPromotedCheck, options.NonInteractive);
        }

        static StoredMergeLink NewLink(MergeSource source)
        {
            ChangesetState src = Load(source.repInfo).GetChangeset(source.srcCsetId);
            return new StoredMergeLink
            {
                SourceChangesetId = src.ChangesetId,
                SourceChangesetGuid = src.GUID,
                BaseChangesetId = source.ancestorCsetId,
                Type = MergeOptionsChecker.IsCherrypick(source.mergeOptions)
                    ? MergeChangeType.Cherrypicking : MergeChangeType.Merge,
            };
        }

        static void WriteContent(PendingWorkspace wk, RevisionInfo revInfo, string fullPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.Copy(wk.Server.GetBlobPath(revInfo.Hash), fullPath, true);
        }

        /// <summary>Merges into the head of the destination branch and creates the changeset there, with its merge link; with CreateShelve a shelve, and the head stays.</summary>
        public static long ApplyToBranch(MergeSource source, MergeResult mergeResult, MergeResolutionOptions options,
            string comment, ICmdNotifier notifier)
        {
            return RepositoryState.Edit(source.repInfo, repState =>
            {
                BranchInfo branch = repState.Branches.First(b => b.Id == source.dstBranch.Id);
                bool bShelve = (source.mergeOptions & MergeOptions.CreateShelve) != 0;
                ChangesetState cset = new ChangesetState
                {
                    Id = repState.NewObjectId(),
                    ChangesetId = bShelve ? -(++repState.LastShelveNumber) : repState.Changesets.Max(c => c.ChangesetId) + 1,
                    BranchId = branch.Id,
                    ParentId = branch.Changeset,
                    RepId = source.repInfo.Id,
                    GUID = Guid.NewGuid(),
                    Owner = UserInfo.Get().GetCurrentSEID(),
                    Comment = comment,
                    UtcTimeStamp = DateTime.UtcNow,
                };
                JsonSerializerSettings typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                TreeNode tree = JsonConvert.DeserializeObject<TreeNode>(
                    JsonConvert.SerializeObject(repState.GetChangeset(branch.Changeset).Tree, typed), typed);
                MergeTreeResult r = mergeResult.ResultConflicts;

                foreach (DiffChanged deleted in r.DeletesToApply)
                    Detach(tree, deleted.Path);
                foreach (DiffMoved moved in r.MovesToApply.OrderBy(m => m.DstPath.Length))
                {
                    TreeNode node = Detach(tree, moved.SrcPath);
                    node.Name = MergePathOperations.GetName(moved.DstPath);
                    Find(tree, MergePathOperations.GetParent(moved.DstPath)).AddChild(node);
                    node.RevInfo = NewRevision(node.RevInfo, cset, repState);
                }
                foreach (DiffChanged added in r.AddsToApply.OrderBy(a => a.Path.Length))
                    Find(tree, MergePathOperations.GetParent(added.Path)).AddChild(
                        new TreeNode(MergePathOperations.GetName(added.Path), NewRevision(added.RevInfo, cset, repState)));
                foreach (FileConflict file in r.FilesModifiedOnSource)
                    Find(tree, file.Dst.Path).RevInfo = NewRevision(file.Src.RevInfo, cset, repState);
                foreach (FileConflict file in r.FileConflicts)
                    Find(tree, file.Dst.Path).RevInfo = NewRevision(ChooseContent(file, options, notifier), cset, repState);

                tree.RevInfo = NewRevision(tree.RevInfo, cset, repState);
                cset.Tree = tree;
                cset.RootRevisionId = tree.RevInfo.Id;
                StoredMergeLink link = NewLink(source);
                link.Id = repState.NewObjectId();
                cset.MergeLinks.Add(link);
                if (bShelve)
                {
                    repState.Shelves.Add(cset);
                    return cset.ChangesetId;
                }
                repState.Changesets.Add(cset);
                branch.Changeset = cset.ChangesetId;
                return cset.ChangesetId;
            });
        }

        static RevisionInfo NewRevision(RevisionInfo content, ChangesetState cset, RepositoryState repState)
        {
            return new RevisionInfo
            {
                Id = repState.NewObjectId(),
                ItemId = content.ItemId,
                ParentId = content.Id,
                BranchId = cset.BranchId,
                Changeset = cset.ChangesetId,
                Type = content.Type,
                RepId = cset.RepId,
                Owner = cset.Owner,
                Comment = cset.Comment,
                UtcTimeStamp = cset.UtcTimeStamp,
                GUID = Guid.NewGuid(),
                Size = content.Size,
                Hash = content.Hash,
            };
        }

        static TreeNode Find(TreeNode tree, string cmPath)
        {
            TreeNode result = tree;
            foreach (string part in cmPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
                result = result == null ? null : result.GetChild(part);
            return result;
        }

        static TreeNode Detach(TreeNode tree, string cmPath)
        {
            TreeNode node = Find(tree, cmPath);
            Find(tree, MergePathOperations.GetParent(cmPath)).Children.Remove(node);
            return node;
        }

        /// <summary>At check-in: merged adds keep their item ids and the changeset records the pending merge links.</summary>
        internal static void OnCheckin(WorkspaceState state, ChangesetState cset, TreeNode tree, RepositoryState repState)
        {
            foreach (KeyValuePair<string, long> merged in state.MergedItemIds)
            {
                TreeNode node = Find(tree, merged.Key);
                if (node != null)
                    node.RevInfo.ItemId = merged.Value;
            }
            foreach (StoredMergeLink link in state.PendingMergeLinks)
                link.Id = repState.NewObjectId();
            cset.MergeLinks.AddRange(state.PendingMergeLinks);
            state.MergedItemIds.Clear();
            state.PendingMergeLinks.Clear();
        }

        /// <summary>Applies a shelve (a negative changeset id) to a workspace; its file conflicts take the shelve's content.</summary>
        public static MergeResult ApplyShelve(WorkspaceInfo wkInfo, long shelveId, ICmdNotifier notifier)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            MergeSource source = GetMergeSourceFromShelve.Get(WorkspaceStore.GetRepository(state),
                new ChangesetInfo { ChangesetId = shelveId });
            source.dstCsetId = state.ChangesetId;
            MergeResult result = Calculate(wkInfo, source, null);
            AssertNoPendingDirectoryConflicts.Check(result);
            if (state.Partial != null)
                LoadTouchedPaths(wkInfo, state, result.ResultConflicts);
            ApplyToWorkspace(wkInfo, source, result,
                new MergeResolutionOptions("forced", MergeContributorType.OnlyFromSource, false, true), notifier);
            return result;
        }

        /// <summary>A partial workspace first loads the items (and the parents of the adds) the shelve changes.</summary>
        static void LoadTouchedPaths(WorkspaceInfo wkInfo, WorkspaceState state, MergeTreeResult r)
        {
            Dictionary<string, bool> partial = new Dictionary<string, bool>(state.Partial);
            foreach (string path in r.FilesModifiedOnSource.Concat(r.FileConflicts).Select(f => f.Dst.Path)
                .Concat(r.DeletesToApply.Select(d => d.Path)).Concat(r.MovesToApply.Select(m => m.SrcPath))
                .Concat(r.AddsToApply.Select(a => MergePathOperations.GetParent(a.Path))))
            {
                if (Find(state.Tree, path) == null)
                    partial[path] = true;
            }
            WorkspaceLoader.Run(wkInfo, state.Rule, null, false, true, partial, null, null);
        }
    }

}

namespace Codice.CM.WorkspaceServer
{
    using System.IO;

    public partial class WorkspaceTreeHandler
    {
        /// <summary>The pending changes of the workspace, one node each under the root; null when it has none.</summary>
        public TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            List<ChangeInfo> changes = wk.GetChanges(WorkspaceLoader.LOCAL_CHANGES);
            if (changes.Count == 0)
                return null;

            TreeChangedNode result = new TreeChangedNode(string.Empty, "/") { Normal = true };
            foreach (ChangeInfo change in changes)
                result.AddChild(new TreeChangedNode(Path.GetFileName(change.Path), wk.ToCmPath(change.Path))
                {
                    RevInfo = change.RevInfo,
                    Added = change.Is(ChangeTypes.Added),
                    Deleted = change.Is(ChangeTypes.Deleted),
                    CheckedOut = change.Is(ChangeTypes.CheckedOut),
                });
            return result;
        }
    }

}

namespace Codice.Client.Common
{
    /// <summary>The stand-in's operations run in-process: the handler only stands for the server that runs them.</summary>
    public class StoreOperationsHandler : IOperationsHandler
    {
    }

    public partial class CmConnection
    {
        public IOperationsHandler GetOperationsHandler()
        {
            return new StoreOperationsHandler();
        }
    }
}
