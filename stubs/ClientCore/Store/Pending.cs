// Stand-in for the vendor's client library: pending changes of a workspace (adds, deletes, moves, checkouts, locks) found against its loaded tree, and their check-in.
using System.IO;
using System.Security.Cryptography;
using Codice.Client.Commands.Tree;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// Pending changes are kept by item id (deletes, moves to a new path, checkouts) and by path
    /// (adds); local changes come from comparing the disk with the loaded tree.
    /// </summary>
    public partial class WorkspaceState
    {
        public List<string> Added = new List<string>();
        public List<long> Deleted = new List<long>();
        public Dictionary<long, string> Moved = new Dictionary<long, string>();
        public List<long> CheckedOut = new List<long>();
        public List<StoredChangeList> ChangeLists = new List<StoredChangeList>();
        public List<ItemLock> Locks = new List<ItemLock>();
    }

    /// <summary>An exclusive lock taken by a checkout of a file.</summary>
    public class ItemLock
    {
        public Guid Id;
        public long ItemId;
        public string CmPath;
        public string Owner;
        public string Branch;
        public DateTime UtcTimeStamp;
    }

    public partial class ServerStore
    {
        /// <summary>File contents are blobs named by their hash.</summary>
        public string GetBlobPath(string hash)
        {
            return Path.Combine(mFolder, "blobs", hash);
        }
    }

    /// <summary>An item of the workspace as it is now: where it is and what was loaded for it.</summary>
    public class WkItem
    {
        public string CmPath;
        public string LoadedPath;
        public TreeNode Node;
        public bool IsDir;
    }

    /// <summary>A workspace opened to read or change its pending changes.</summary>
    public class PendingWorkspace
    {
        public static PendingWorkspace ForPath(string path)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(path);
            if (wkInfo == null)
                throw new CmException("ITEM_ISNOT_IN_WK", path);
            return new PendingWorkspace(wkInfo);
        }

        public PendingWorkspace(WorkspaceInfo wkInfo)
        {
            WkInfo = wkInfo;
            State = WorkspaceStore.Load(wkInfo);
        }

        public WorkspaceInfo WkInfo { get; private set; }
        public WorkspaceState State { get; private set; }

        public void Save()
        {
            WorkspaceStore.Save(WkInfo, State);
        }

        public ServerStore Server { get { return ServerStore.For(State.Server); } }

        public string ToCmPath(string path)
        {
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (full == WkInfo.ClientPath)
                return "/";
            if (!full.StartsWith(WkInfo.ClientPath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new CmException("ITEM_ISNOT_IN_WK", path);
            return full.Substring(WkInfo.ClientPath.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        public string ToFullPath(string cmPath)
        {
            return new TreeChangedNode(null, cmPath).GetClientPath(WkInfo.ClientPath);
        }

        /// <summary>Every item of the workspace by its current path (added ones without a node).</summary>
        public Dictionary<string, WkItem> GetView()
        {
            Dictionary<string, WkItem> result = new Dictionary<string, WkItem>();
            result["/"] = new WkItem { CmPath = "/", LoadedPath = "/", Node = State.Tree, IsDir = true };
            Walk(State.Tree, "/", "/", result);

            foreach (string added in State.Added)
                result[added] = new WkItem { CmPath = added, IsDir = Directory.Exists(ToFullPath(added)) };
            return result;
        }

        void Walk(TreeNode dir, string loadedDir, string currentDir, Dictionary<string, WkItem> result)
        {
            foreach (TreeNode child in dir.GetChildrenCopy())
            {
                long itemId = child.RevInfo.ItemId;
                if (State.Deleted.Contains(itemId))
                    continue;
                string loaded = Join(loadedDir, child.Name);
                string current;
                if (!State.Moved.TryGetValue(itemId, out current))
                    current = Join(currentDir, child.Name);
                result[current] = new WkItem
                {
                    CmPath = current, LoadedPath = loaded, Node = child, IsDir = child.IsDirectory()
                };
                if (child.IsDirectory())
                    Walk(child, loaded, current, result);
            }
        }

        /// <summary>Every loaded item by its item id, with its loaded path.</summary>
        public Dictionary<long, WkItem> GetLoadedItems()
        {
            Dictionary<long, WkItem> result = new Dictionary<long, WkItem>();
            AddLoaded(State.Tree, "/", result);
            return result;
        }

        static void AddLoaded(TreeNode node, string path, Dictionary<long, WkItem> result)
        {
            result[node.RevInfo.ItemId] = new WkItem
            {
                CmPath = path, LoadedPath = path, Node = node, IsDir = node.IsDirectory()
            };
            foreach (TreeNode child in node.GetChildrenCopy())
                AddLoaded(child, Join(path, child.Name), result);
        }

        public static string Join(string dir, string name)
        {
            return dir == "/" ? "/" + name : dir + "/" + name;
        }

        public static string GetParent(string cmPath)
        {
            int index = cmPath.LastIndexOf('/');
            return index <= 0 ? "/" : cmPath.Substring(0, index);
        }

        /// <summary>The controlled items right in a directory of a workspace that the disk no longer has (deleted, moved away).</summary>
        public static IEnumerable<FsNode> GetMissingNodes(string dir)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(dir);
            if (wkInfo == null)
                return Enumerable.Empty<FsNode>();
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            string dirCm = wk.ToCmPath(dir);
            return wk.GetView().Values.Concat(wk.GetLoadedItems().Values)
                .Where(i => i.CmPath != "/" && GetParent(i.CmPath) == dirCm &&
                    !File.Exists(wk.ToFullPath(i.CmPath)) && !Directory.Exists(wk.ToFullPath(i.CmPath)))
                .GroupBy(i => i.CmPath).Select(g => new FsNode(Path.GetFileName(g.Key), g.First().IsDir, false, true, 0, DateTime.MinValue, -1));
        }

        public static bool IsSameOrUnder(string cmPath, string dir)
        {
            return dir == "/" || cmPath == dir || cmPath.StartsWith(dir + "/", StringComparison.Ordinal);
        }

        /// <summary>The pending and local changes of the workspace, as the status options ask.</summary>
        public List<ChangeInfo> GetChanges(WorkspaceStatusOptions options)
        {
            Dictionary<string, WkItem> view = GetView();
            List<ChangeInfo> result = new List<ChangeInfo>();

            foreach (WkItem item in view.Values)
            {
                if (item.CmPath == "/")
                    continue;

                if (item.Node == null)
                {
                    result.Add(NewChange(item, item.CmPath, ChangeTypes.Added));
                    continue;
                }

                ChangeTypes types = ChangeTypes.None;
                long itemId = item.Node.RevInfo.ItemId;
                if (State.CheckedOut.Contains(itemId))
                    types |= ChangeTypes.CheckedOut;
                if (State.Moved.ContainsKey(itemId))
                    types |= ChangeTypes.Moved;

                string fullPath = ToFullPath(item.CmPath);
                if (item.IsDir ? !Directory.Exists(fullPath) : !File.Exists(fullPath))
                    types |= ChangeTypes.LocalDeleted;
                else if (!item.IsDir && IsChanged(item.Node, fullPath))
                    types |= ChangeTypes.Changed;

                if (types != ChangeTypes.None)
                    result.Add(NewChange(item, item.CmPath, types));
            }

            Dictionary<long, WkItem> loaded = GetLoadedItems();
            foreach (long itemId in State.Deleted)
            {
                WkItem item;
                if (loaded.TryGetValue(itemId, out item))
                    result.Add(NewChange(item, item.LoadedPath, ChangeTypes.Deleted));
            }

            if ((options & (WorkspaceStatusOptions.FindPrivates | WorkspaceStatusOptions.FindIgnored |
                WorkspaceStatusOptions.FindLocallyMoved)) != 0)
            {
                FindPrivates(WkInfo.ClientPath, view, LoadIgnoreRules(), result);
                MatchLocalMoves(result);
            }

            return result.Where(c => IsWanted(c.ChangeTypes, options)).OrderBy(c => c.Path, StringComparer.Ordinal).ToList();
        }

        ChangeInfo NewChange(WkItem item, string cmPath, ChangeTypes types)
        {
            ChangeInfo result = new ChangeInfo
            {
                Path = ToFullPath(cmPath),
                ChangeTypes = types,
                IsDirectory = item.IsDir,
                RevInfo = item.Node == null ? null : item.Node.RevInfo,
            };
            if ((types & ChangeTypes.Moved) != 0)
                result.OldPath = ToFullPath(item.LoadedPath);
            if (File.Exists(result.Path))
                result.LocalInfo = new LocalItemInfo
                {
                    Size = new FileInfo(result.Path).Length,
                    LastModifiedUtc = File.GetLastWriteTimeUtc(result.Path),
                };
            else
                result.LocalInfo.IsMissing = !Directory.Exists(result.Path);
            return result;
        }

        void FindPrivates(string dir, Dictionary<string, WkItem> view, List<string> ignoreRules, List<ChangeInfo> result)
        {
            foreach (string entry in Directory.GetFileSystemEntries(dir).OrderBy(e => e, StringComparer.Ordinal))
            {
                string cmPath = ToCmPath(entry);
                if (cmPath == "/" + WorkspaceStore.METADATA_FOLDER)
                    continue;
                bool bIsDir = Directory.Exists(entry);
                if (view.ContainsKey(cmPath))
                {
                    if (bIsDir && !PendingXlinks.IsXlink(State, view[cmPath]))
                        FindPrivates(entry, view, ignoreRules, result);
                    continue;
                }
                result.Add(new ChangeInfo
                {
                    Path = entry,
                    IsDirectory = bIsDir,
                    ChangeTypes = IsIgnored(cmPath, ignoreRules) ? ChangeTypes.Ignored : ChangeTypes.Private,
                    LocalInfo = new LocalItemInfo
                    {
                        Size = bIsDir ? 0 : new FileInfo(entry).Length,
                        LastModifiedUtc = File.GetLastWriteTimeUtc(entry),
                    },
                });
            }
        }

        /// <summary>A file missing from its place and a private file with the same content are a local move.</summary>
        static void MatchLocalMoves(List<ChangeInfo> changes)
        {
            foreach (ChangeInfo deleted in changes.Where(c => c.ChangeTypes == ChangeTypes.LocalDeleted && !c.IsDirectory).ToList())
            {
                ChangeInfo moved = changes.FirstOrDefault(c => c.ChangeTypes == ChangeTypes.Private &&
                    !c.IsDirectory && HashFile(c.Path) == deleted.RevInfo.Hash);
                if (moved == null)
                    continue;
                changes.Remove(deleted);
                moved.ChangeTypes = ChangeTypes.LocalMoved;
                moved.OldPath = deleted.Path;
                moved.RevInfo = deleted.RevInfo;
                moved.SimilarityPerUnit = 1;
            }
        }

        List<string> LoadIgnoreRules()
        {
            // The workspace's own patterns, then those of every workspace.
            return new[] { Path.Combine(WkInfo.ClientPath, "ignore.conf"),
                    ConfigFileLocation.GetConfigFilePathWithFallback(null, "ignore.conf") }
                .Where(File.Exists).SelectMany(File.ReadAllLines)
                .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
        }

        /// <summary>A rule starting with "/" matches that path and below; any other rule matches a name (both with * and ?).</summary>
        static bool IsIgnored(string cmPath, List<string> rules)
        {
            foreach (string rule in rules)
            {
                if (rule.StartsWith("/")
                    ? System.Text.RegularExpressions.Regex.IsMatch(cmPath, "^" + ToRegex(rule.TrimEnd('/'), "[^/]") + "(/.*)?$")
                    : cmPath.Split('/').Any(part => System.Text.RegularExpressions.Regex.IsMatch(part, "^" + ToRegex(rule, ".") + "$")))
                    return true;
            }
            return false;
        }

        /// <summary>A rule as a regular expression: * and ? stand for any characters of the kind given.</summary>
        static string ToRegex(string rule, string anyChar)
        {
            return System.Text.RegularExpressions.Regex.Escape(rule).Replace("\\*", anyChar + "*").Replace("\\?", anyChar);
        }

        static bool IsWanted(ChangeTypes types, WorkspaceStatusOptions options)
        {
            ChangeTypes wanted = ChangeTypes.None;
            if ((options & WorkspaceStatusOptions.FindAdded) != 0) wanted |= ChangeTypes.Added;
            if ((options & WorkspaceStatusOptions.FindCheckouts) != 0) wanted |= ChangeTypes.CheckedOut;
            if ((options & WorkspaceStatusOptions.FindChanged) != 0) wanted |= ChangeTypes.Changed;
            if ((options & WorkspaceStatusOptions.FindDeleted) != 0) wanted |= ChangeTypes.Deleted;
            if ((options & WorkspaceStatusOptions.FindLocallyDeleted) != 0) wanted |= ChangeTypes.LocalDeleted;
            if ((options & WorkspaceStatusOptions.FindMoved) != 0) wanted |= ChangeTypes.Moved;
            if ((options & WorkspaceStatusOptions.FindLocallyMoved) != 0) wanted |= ChangeTypes.LocalMoved;
            if ((options & WorkspaceStatusOptions.FindPrivates) != 0) wanted |= ChangeTypes.Private;
            if ((options & WorkspaceStatusOptions.FindIgnored) != 0) wanted |= ChangeTypes.Ignored;
            return (types & wanted) != 0;
        }

        public static bool IsChanged(TreeNode node, string fullPath)
        {
            return new FileInfo(fullPath).Length != node.RevInfo.Size || HashFile(fullPath) != node.RevInfo.Hash;
        }

        public static string HashFile(string fullPath)
        {
            using (FileStream stream = File.OpenRead(fullPath))
                return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
        }

        /// <summary>Writes the loaded content of a node (a whole directory tree) at fullPath.</summary>
        public void Restore(TreeNode node, string fullPath)
        {
            if (node.IsDirectory())
            {
                Directory.CreateDirectory(fullPath);
                foreach (TreeNode child in node.GetChildrenCopy())
                    Restore(child, Path.Combine(fullPath, child.Name));
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.Copy(Server.GetBlobPath(node.RevInfo.Hash), fullPath, true);
        }

        // --- Changes of the pending state ---

        /// <summary>Adds a private item (and its private parents); with bRecurse, its private contents too.</summary>
        public List<string> Add(string path, bool bRecurse)
        {
            string cmPath = ToCmPath(path);
            string fullPath = ToFullPath(cmPath);
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
                throw new CmException("CMD_ITEM_DOES_NOT_EXIST", path);

            Dictionary<string, WkItem> view = GetView();
            List<string> result = new List<string>();
            List<string> parents = new List<string>();
            for (string parent = GetParent(cmPath); !view.ContainsKey(parent); parent = GetParent(parent))
                parents.Insert(0, parent);
            foreach (string parent in parents)
                AddOne(parent, view, result);

            AddOne(cmPath, view, result);
            if (bRecurse && Directory.Exists(fullPath))
            {
                List<string> rules = LoadIgnoreRules();
                foreach (string entry in Directory.GetFileSystemEntries(fullPath, "*", SearchOption.AllDirectories)
                    .OrderBy(e => e, StringComparer.Ordinal))
                {
                    string entryCmPath = ToCmPath(entry);
                    if (!IsIgnored(entryCmPath, rules) && !IsSameOrUnder(entryCmPath, "/" + WorkspaceStore.METADATA_FOLDER))
                        AddOne(entryCmPath, view, result);
                }
            }
            return result;
        }

        void AddOne(string cmPath, Dictionary<string, WkItem> view, List<string> result)
        {
            if (view.ContainsKey(cmPath))
                return;
            State.Added.Add(cmPath);
            view[cmPath] = new WkItem { CmPath = cmPath };
            result.Add(ToFullPath(cmPath));
        }

        public WkItem GetItem(string path)
        {
            WkItem result;
            if (!GetView().TryGetValue(ToCmPath(path), out result))
                throw new CmException("CMD_ITEM_DOES_NOT_EXIST", path);
            return result;
        }

        /// <summary>
        /// Checks out a controlled item; a file also gets the exclusive lock, unless another workspace of
        /// the repository holds it: then a checkout asked for (bRefuseLocked) is refused, one of a merge goes without.
        /// </summary>
        public WkItem Checkout(string path, bool bRefuseLocked = false)
        {
            WkItem item = GetItem(path);
            if (item.Node == null)
                return item;
            long itemId = item.Node.RevInfo.ItemId;
            bool bLockedElsewhere = false;
            foreach (WorkspaceInfo other in WorkspaceStore.GetAll().Where(w => !item.IsDir && !w.Equals(WkInfo)))
            {
                WorkspaceState otherState = WorkspaceStore.Load(other);
                ItemLock held = otherState.Locks.FirstOrDefault(l => l.ItemId == itemId);
                if (held == null || !otherState.RepositoryId.Equals(State.RepositoryId) ||
                    !string.Equals(otherState.Server, State.Server, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (bRefuseLocked)
                    throw new CmException("ITEM_LOCKED", path, held.Owner, other.Name);
                bLockedElsewhere = true;
            }
            if (!State.CheckedOut.Contains(itemId))
                State.CheckedOut.Add(itemId);
            if (!item.IsDir && !bLockedElsewhere && !State.Locks.Any(l => l.ItemId == itemId))
                State.Locks.Add(new ItemLock
                {
                    Id = Guid.NewGuid(),
                    ItemId = itemId,
                    CmPath = item.CmPath,
                    Owner = UserInfo.Get().GetCurrentUserName(),
                    Branch = State.Rule.branch == null ? null : State.Rule.branch.name,
                    UtcTimeStamp = DateTime.UtcNow,
                });
            return item;
        }

        /// <summary>Moves an item on disk and records the move; into an existing directory it keeps its name.</summary>
        public string Move(string srcPath, string dstPath)
        {
            WkItem item = GetItem(srcPath);
            string srcFull = ToFullPath(item.CmPath);
            string dstFull = Path.GetFullPath(dstPath);
            if (Directory.Exists(dstFull))
                dstFull = Path.Combine(dstFull, Path.GetFileName(srcFull));
            string dstCm = ToCmPath(dstFull);
            if (GetView().ContainsKey(dstCm) || File.Exists(dstFull) || Directory.Exists(dstFull))
                throw new CmException("WK_PATH_ALREADY_EXISTS", dstFull);
            if (IsSameOrUnder(dstCm, item.CmPath))
                throw new CmException("NOT_VALID_CM_PATH", dstFull);

            if (item.IsDir)
                Directory.Move(srcFull, dstFull);
            else if (File.Exists(srcFull))
                File.Move(srcFull, dstFull);

            State.Added = State.Added.Select(a => IsSameOrUnder(a, item.CmPath)
                ? dstCm + a.Substring(item.CmPath.Length) : a).ToList();
            if (item.Node != null)
            {
                long itemId = item.Node.RevInfo.ItemId;
                if (dstCm == item.LoadedPath)
                    State.Moved.Remove(itemId);
                else
                    State.Moved[itemId] = dstCm;
            }
            return dstFull;
        }

        /// <summary>Deletes an item; a controlled one is recorded as deleted, an added one goes back to private.</summary>
        public void Delete(string path, bool bKeepOnDisk)
        {
            WkItem item = GetItem(path);
            if (item.CmPath == "/")
                throw new CmException("NOT_VALID_CM_PATH", path);

            State.Added.RemoveAll(a => IsSameOrUnder(a, item.CmPath));
            if (item.Node != null)
            {
                long itemId = item.Node.RevInfo.ItemId;
                State.Moved.Remove(itemId);
                State.CheckedOut.Remove(itemId);
                State.Locks.RemoveAll(l => l.ItemId == itemId);
                State.Deleted.Add(itemId);
            }
            if (!bKeepOnDisk)
                DeleteFromDisk(ToFullPath(item.CmPath));
        }

        public static void DeleteFromDisk(string fullPath)
        {
            if (Directory.Exists(fullPath))
                Directory.Delete(fullPath, true);
            else if (File.Exists(fullPath))
                File.Delete(fullPath);
        }

        /// <summary>Undoes a change: the disk gets back the loaded item where it was loaded.</summary>
        public void Undo(ChangeInfo change, bool bKeepContent)
        {
            string cmPath = ToCmPath(change.Path);
            bool bXlinkUndone = State.Xlinks.Remove(cmPath);
            if (change.Is(ChangeTypes.Added))
            {
                State.Added.RemoveAll(a => IsSameOrUnder(a, cmPath));
                return;
            }
            if (change.RevInfo == null)
                return;

            long itemId = change.RevInfo.ItemId;
            WkItem loaded = GetLoadedItems()[itemId];
            string loadedFull = ToFullPath(loaded.LoadedPath);

            if (change.Is(ChangeTypes.Moved) && (File.Exists(change.Path) || Directory.Exists(change.Path)) &&
                !File.Exists(loadedFull) && !Directory.Exists(loadedFull))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(loadedFull));
                if (change.IsDirectory)
                    Directory.Move(change.Path, loadedFull);
                else
                    File.Move(change.Path, loadedFull);
            }

            State.Moved.Remove(itemId);
            State.Deleted.Remove(itemId);
            State.CheckedOut.Remove(itemId);
            State.Locks.RemoveAll(l => l.ItemId == itemId);

            if (change.IsDirectory)
            {
                if (bXlinkUndone)
                    PendingXlinks.Write(XlinkTreeNode.GetXlink(loaded.Node), loadedFull);
                else if (!Directory.Exists(loadedFull))
                    Restore(loaded.Node, loadedFull);
                return;
            }
            if (!bKeepContent && (!File.Exists(loadedFull) || IsChanged(loaded.Node, loadedFull)))
                Restore(loaded.Node, loadedFull);
        }

        // --- Check-in ---

        /// <summary>
        /// Creates a changeset on the workspace's branch with the changes given (as status found
        /// them): a new tree where changed, added and moved items get new revisions (item ids stay),
        /// and the workspace then loads it with those changes no longer pending.
        /// </summary>
        /// With bShelve the changeset is a shelve (negative number, on no branch head) and the
        /// workspace keeps its changes.
        public CheckinResult Checkin(List<ChangeInfo> changes, string comment, bool bShelve = false)
        {
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(State);
            RepositoryState repState = Server.LoadRepository(repInfo);
            BranchInfo branch = repState.FindBranch(State.Rule.branch == null ? null : State.Rule.branch.name);
            if (!bShelve && (branch == null || branch.Changeset != State.ChangesetId))
                throw new CmException("CHECKIN_OUT_OF_DATE", branch == null ? string.Empty : branch.Name);

            ChangesetState cset = new ChangesetState
            {
                Id = repState.NewObjectId(),
                ChangesetId = bShelve ? -(++repState.LastShelveNumber) : repState.Changesets.Max(c => c.ChangesetId) + 1,
                BranchId = branch.Id,
                ParentId = State.ChangesetId,
                RepId = repInfo.Id,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                Comment = comment,
                UtcTimeStamp = DateTime.UtcNow,
            };

            // Typed, so that xlink nodes stay xlink nodes. A partial workspace changes the whole tree of
            // its changeset, so that the items it does not load stay in the new one.
            JsonSerializerSettings typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            TreeNode tree = JsonConvert.DeserializeObject<TreeNode>(JsonConvert.SerializeObject(
                State.Partial == null ? State.Tree : repState.GetChangeset(State.ChangesetId).Tree, typed), typed);
            Dictionary<long, TreeNode> parents = new Dictionary<long, TreeNode>();
            Dictionary<long, TreeNode> nodes = new Dictionary<long, TreeNode>();
            IndexTree(tree, null, parents, nodes);

            TreeChangedNode result = new TreeChangedNode(string.Empty, "/") { Normal = true };
            // A directory whose children are added, moved or deleted gets a new revision too.
            HashSet<TreeNode> changedDirs = new HashSet<TreeNode>();

            foreach (ChangeInfo change in changes.Where(c => c.Is(ChangeTypes.Deleted | ChangeTypes.LocalDeleted)))
            {
                long itemId = change.RevInfo.ItemId;
                parents[itemId].Children.Remove(nodes[itemId]);
                changedDirs.Add(parents[itemId]);
                result.AddChild(new TreeChangedNode(Path.GetFileName(change.Path), ToCmPath(change.Path)) { Deleted = true });
                Forget(itemId, change.Path);
            }

            foreach (ChangeInfo change in changes.Where(c => c.Is(ChangeTypes.Moved | ChangeTypes.LocalMoved))
                .OrderBy(c => c.Path.Length))
            {
                long itemId = change.RevInfo.ItemId;
                string dstCm = ToCmPath(change.Path);
                TreeNode node = nodes[itemId];
                parents[itemId].Children.Remove(node);
                TreeNode newParent = FindDir(tree, GetParent(dstCm));
                changedDirs.Add(parents[itemId]);
                changedDirs.Add(newParent);
                node.Name = Path.GetFileName(change.Path);
                newParent.AddChild(node);
                parents[itemId] = newParent;
                NewRevision(node, cset, repState, change.IsDirectory ? null : change.Path);

                TreeChangedNode src = new TreeChangedNode(Path.GetFileName(change.OldPath), ToCmPath(change.OldPath)) { MovedSrc = true };
                TreeChangedNode dst = new TreeChangedNode(node.Name, dstCm)
                {
                    MovedDst = true, CheckedOut = change.Is(ChangeTypes.CheckedOut | ChangeTypes.Changed), MoveReference = src
                };
                src.MoveReference = dst;
                result.AddChild(src);
                result.AddChild(dst);
                Forget(itemId, change.Path);
            }

            foreach (ChangeInfo change in changes.Where(c => c.Is(ChangeTypes.Added | ChangeTypes.Private))
                .OrderBy(c => c.Path.Length))
            {
                string cmPath = ToCmPath(change.Path);
                TreeNode node = new TreeNode(Path.GetFileName(change.Path), new RevisionInfo
                {
                    ItemId = repState.NewObjectId(),
                    Type = change.IsDirectory ? EnumRevisionType.Directory
                        : new FileTypeChecker(null, null, false).IsBinary(change.Path)
                        ? EnumRevisionType.Binary : EnumRevisionType.Text,
                });
                node = PendingXlinks.ToNode(State, cmPath, node);
                TreeNode parentDir = FindDir(tree, GetParent(cmPath));
                parentDir.AddChild(node);
                changedDirs.Add(parentDir);
                NewRevision(node, cset, repState, change.IsDirectory ? null : change.Path);
                result.AddChild(new TreeChangedNode(node.Name, cmPath) { Added = true });
                State.Added.Remove(cmPath);
            }

            foreach (ChangeInfo change in changes.Where(c => !c.Is(ChangeTypes.Added | ChangeTypes.Private |
                ChangeTypes.Deleted | ChangeTypes.LocalDeleted | ChangeTypes.Moved | ChangeTypes.LocalMoved)))
            {
                long itemId = change.RevInfo.ItemId;
                if (!change.IsDirectory && IsChanged(nodes[itemId], change.Path))
                    NewRevision(nodes[itemId], cset, repState, change.Path);
                else if (change.IsDirectory && State.Xlinks.ContainsKey(ToCmPath(change.Path)))
                    NewRevision(PendingXlinks.ToNode(State, ToCmPath(change.Path), nodes[itemId]), cset, repState, null);
                result.AddChild(new TreeChangedNode(Path.GetFileName(change.Path), ToCmPath(change.Path))
                {
                    Normal = true, CheckedOut = true
                });
                Forget(itemId, change.Path);
            }

            foreach (TreeNode dir in changedDirs.Where(d => d != tree && d.RevInfo.Changeset != cset.ChangesetId))
                NewRevision(dir, cset, repState, null);
            if (!bShelve)
                StoreMerge.OnCheckin(State, cset, tree, repState);
            NewRevision(tree, cset, repState, null);
            cset.Tree = tree;
            cset.RootRevisionId = tree.RevInfo.Id;
            if (bShelve)
                return Shelve(cset, repState, repInfo, result);
            repState.Changesets.Add(cset);
            branch.Changeset = cset.ChangesetId;
            Server.SaveRepository(repInfo, repState);

            State.Tree = WorkspaceLoader.Filter(tree, "/", State.Partial);
            State.ChangesetId = cset.ChangesetId;
            // The moves left pending now start from the paths of the new tree.
            Dictionary<string, WkItem> view = GetView();
            foreach (WkItem item in view.Values.Where(i => i.Node != null))
            {
                if (State.Moved.ContainsKey(item.Node.RevInfo.ItemId) && item.CmPath == item.LoadedPath)
                    State.Moved.Remove(item.Node.RevInfo.ItemId);
            }
            Save();

            CheckinResult ciResult = new CheckinResult
            {
                ChangedTree = result,
                wkInfo = WkInfo,
                RepSpec = repInfo.GetRepSpec(),
                LastCreatedChangesetId = cset.ChangesetId,
            };
            ciResult.CreatedChangesets.Add(string.Format("cs:{0}@br:{1}@{2}@{3}",
                cset.ChangesetId, branch.Name, repInfo.Name, repInfo.Server));
            return ciResult;
        }

        CheckinResult Shelve(ChangesetState cset, RepositoryState repState, RepositoryInfo repInfo, TreeChangedNode changed)
        {
            repState.Shelves.Add(cset);
            Server.SaveRepository(repInfo, repState);
            CheckinResult result = new CheckinResult
            {
                ChangedTree = changed, wkInfo = WkInfo, RepSpec = repInfo.GetRepSpec(), LastCreatedChangesetId = cset.ChangesetId,
            };
            result.CreatedChangesets.Add(string.Format("sh:{0}@{1}@{2}", -cset.ChangesetId, repInfo.Name, repInfo.Server));
            return result;
        }

        void Forget(long itemId, string fullPath)
        {
            State.Deleted.Remove(itemId);
            State.Moved.Remove(itemId);
            State.CheckedOut.Remove(itemId);
            State.Locks.RemoveAll(l => l.ItemId == itemId);
            foreach (StoredChangeList list in State.ChangeLists)
                list.Paths.Remove(fullPath);
        }

        void NewRevision(TreeNode node, ChangesetState cset, RepositoryState repState, string fullPath)
        {
            RevisionInfo previous = node.RevInfo;
            RevisionInfo rev = new RevisionInfo
            {
                Id = repState.NewObjectId(),
                ItemId = previous.ItemId,
                ParentId = previous.Changeset < 0 ? -1 : previous.Id,
                BranchId = cset.BranchId,
                Changeset = cset.ChangesetId,
                Type = previous.Type,
                RepId = cset.RepId,
                Owner = cset.Owner,
                Comment = cset.Comment,
                UtcTimeStamp = cset.UtcTimeStamp,
                GUID = Guid.NewGuid(),
                Size = previous.Size,
                Hash = previous.Hash,
            };
            if (fullPath != null)
            {
                rev.Hash = HashFile(fullPath);
                rev.Size = new FileInfo(fullPath).Length;
                string blob = Server.GetBlobPath(rev.Hash);
                Directory.CreateDirectory(Path.GetDirectoryName(blob));
                if (!File.Exists(blob))
                    File.Copy(fullPath, blob);
            }
            node.RevInfo = rev;
        }

        static void IndexTree(TreeNode node, TreeNode parent, Dictionary<long, TreeNode> parents, Dictionary<long, TreeNode> nodes)
        {
            nodes[node.RevInfo.ItemId] = node;
            if (parent != null)
                parents[node.RevInfo.ItemId] = parent;
            foreach (TreeNode child in node.GetChildrenCopy())
                IndexTree(child, node, parents, nodes);
        }

        static TreeNode FindDir(TreeNode tree, string cmPath)
        {
            TreeNode result = tree;
            foreach (string part in cmPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                result = result.GetChild(part);
                if (result == null)
                    throw new CmException("CMD_ITEM_DOES_NOT_EXIST", cmPath);
            }
            return result;
        }
    }
}
