// Stand-in for the vendor's client library: the pending-changes operations (add, checkout, move, delete, status, find, undo, check-in) answered from the workspace store.
using System.IO;
using Codice.Client.BaseCommands.UndoCmdImpl;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.WkTree;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Codice.CM.WorkspaceServer.DataStore.Merge;

namespace Codice.Client.BaseCommands
{
    public partial class AddCmdImpl
    {
        public WkAddResult Add(string[] paths, AddOptions options, out IList originalSelection)
        {
            originalSelection = paths.ToList();
            WkAddResult result = new WkAddResult();
            string server = TriggerRunner.ServerOf(paths);
            Dictionary<string, string> environment = TriggerRunner.Items(paths);
            TriggerRunner.RunBefore(server, EnumTriggerType.add, environment);
            foreach (string path in paths)
            {
                try
                {
                    PendingWorkspace wk = PendingWorkspace.ForPath(path);
                    foreach (string added in wk.Add(path, options.Recurse))
                    {
                        if (InfoFormat != null && mNotifier != null)
                            mNotifier.NotifyMessage(string.Format(InfoFormat, added, 0));
                    }
                    wk.Save();
                }
                catch (CmException ex) when (options.IgnoreFailed)
                {
                    result.SkippedErrors.Add(new ItemError(path, ex));
                }
            }
            result.AfterTriggerException = TriggerRunner.RunAfter(server, EnumTriggerType.add, environment);
            return result;
        }
    }

    public partial class BaseCommandsImpl
    {
        public WkCheckoutResult CheckOut(string[] paths, CheckoutModifiers modifiers)
        {
            WkCheckoutResult result = new WkCheckoutResult();
            string server = TriggerRunner.ServerOf(paths);
            Dictionary<string, string> environment = TriggerRunner.Items(paths);
            TriggerRunner.RunBefore(server, EnumTriggerType.checkout, environment);
            foreach (string path in paths)
            {
                try
                {
                    PendingWorkspace wk = PendingWorkspace.ForPath(path);
                    WkItem item = wk.Checkout(path, true);
                    wk.Save();
                    result.WkNodes.Add(new WorkspaceTreeNode(path, item.Node == null ? null : item.Node.RevInfo, null));
                }
                catch (CmException ex) when ((modifiers & CheckoutModifiers.IgnoreFailed) != 0)
                {
                    result.SkippedErrors.Add(new ItemError(path, ex));
                }
            }
            result.AfterTriggerException = TriggerRunner.RunAfter(server, EnumTriggerType.checkout, environment);
            return result;
        }

        public void Move(string srcPath, string dstPath, MoveModifiers modifiers)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(srcPath);
            wk.Move(srcPath, dstPath);
            wk.Save();
        }

        public void Delete(string path, DeleteModifiers modifiers)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            wk.Delete(path, (modifiers & DeleteModifiers.KeepOnDisk) != 0);
            wk.Save();
        }

        /// <summary>The stand-in runs one operation at a time on a workspace: none is left locked.</summary>
        public bool IsWorkspaceLocked(WorkspaceInfo wkInfo)
        {
            return false;
        }

        public IList GetWorkspaceChanges(WorkspaceInfo wkInfo, WorkspaceStatusOptions options, MovedMatchingOptions movedOptions)
        {
            return new PendingWorkspace(wkInfo).GetChanges(options);
        }

        public void UndoCheckout(WorkspaceInfo wkInfo, IList<string> paths, IList<string> skippedPaths, UndoCheckoutModifiers modifiers, IProgressNotifier progressNotifier)
        {
            PendingLocal.UndoCheckout(wkInfo, paths, modifiers, path =>
            {
                if (progressNotifier == null)
                    return;
                progressNotifier.SetProgressElement(new ProgressEventArgs(path));
                progressNotifier.NotifyProgress();
            });
        }

        public ICheckinOperation CreateCheckInOperation()
        {
            return new CheckinOperation();
        }
    }

    /// <summary>A full check-in of the given paths (their pending changes) with a comment.</summary>
    public class CheckinOperation : ICheckinOperation
    {
        public void Run(CheckinParams ciParams)
        {
            PartialCheckinCmdImpl impl = new PartialCheckinCmdImpl(null, WorkspaceStore.FindByPath(ciParams.paths[0]));
            mProgress = impl.Progress;
            impl.PartialCheckin(ciParams.paths, ciParams.comment, true, false, false, out List<ItemError> _);
        }

        public CheckinStatus GetCheckinStatus()
        {
            CheckinProgress progress = mProgress ?? new CheckinProgress();
            return new CheckinStatus
            {
                StatusString = progress.GetStatusStringForCheckin(),
                TotalSize = progress.SizeToUpload,
                TransferredSize = progress.UploadedSize,
            };
        }

        CheckinProgress mProgress;
    }

    public partial class PartialCheckinCmdImpl
    {
        /// <summary>Turns the local changes of the paths (as the options ask) into pending ones.</summary>
        public bool ApplyChanged(ApplyLocalChangesOptions options, List<string> paths, out List<ItemError> errors)
        {
            errors = new List<ItemError>();
            PendingLocal.Apply(mWkInfo, paths, options.TypesToApply);
            return true;
        }

        public CheckinTree PartialCheckin(
            IList<string> paths,
            string comment,
            bool bRecurse,
            bool bIgnoreFailed,
            bool bShelve,
            out List<ItemError> ignoredErrors)
        {
            ignoredErrors = new List<ItemError>();
            Progress.CurrentStage = CheckinProgress.Stage.Calculating;
            PendingWorkspace wk = new PendingWorkspace(mWkInfo);
            List<ChangeInfo> changes = PendingLocal.Select(wk, paths, CHECKIN_TYPES, bRecurse);
            if (changes.Count == 0)
                throw new CmClientException("NO_CHANGES_TO_CHECKIN");

            Dictionary<string, string> environment = TriggerRunner.Items(changes.Select(c => c.Path));
            environment["CM_COMMENT"] = comment ?? string.Empty;
            TriggerRunner.RunBefore(wk.State.Server, EnumTriggerType.checkin, environment);

            Progress.CurrentStage = CheckinProgress.Stage.Uploading;
            Progress.FilesToUpload = changes.Count(c => !c.IsDirectory && !c.Is(ChangeTypes.Deleted));
            Progress.SizeToUpload = changes.Sum(c => c.LocalInfo.Size);
            CheckinResult result = wk.Checkin(changes, comment, bShelve);
            Progress.UploadedFiles = Progress.FilesToUpload;
            Progress.UploadedSize = Progress.SizeToUpload;
            Progress.CurrentStage = CheckinProgress.Stage.Finished;

            RepositoryInfo repInfo = WorkspaceStore.GetRepository(wk.State);
            environment["CM_CHANGESET"] = string.Format("cs:{0}@{1}@{2}", result.LastCreatedChangesetId, repInfo.Name, repInfo.Server);
            TriggerRunner.Report(TriggerRunner.RunAfter(wk.State.Server, EnumTriggerType.checkin, environment), mNotifier);

            return new CheckinTree
            {
                HeadChgTree = result.ChangedTree,
                RepInfo = repInfo,
                CreatedChangesetId = result.LastCreatedChangesetId,
            };
        }

        const WorkspaceStatusOptions CHECKIN_TYPES = WorkspaceStatusOptions.FindAdded |
            WorkspaceStatusOptions.FindCheckouts | WorkspaceStatusOptions.FindDeleted | WorkspaceStatusOptions.FindMoved;
    }

    /// <summary>Picks the changes under some paths and applies local changes to the pending ones.</summary>
    public static class PendingLocal
    {
        public static List<ChangeInfo> Select(
            PendingWorkspace wk, IList<string> paths, WorkspaceStatusOptions options, bool bRecurse)
        {
            List<string> cmPaths = paths.Select(p => wk.ToCmPath(p)).ToList();
            return wk.GetChanges(options).Where(c => cmPaths.Any(p =>
                Matches(wk.ToCmPath(c.Path), p, bRecurse) ||
                (c.OldPath != null && Matches(wk.ToCmPath(c.OldPath), p, bRecurse)))).ToList();
        }

        static bool Matches(string cmPath, string given, bool bRecurse)
        {
            return bRecurse ? PendingWorkspace.IsSameOrUnder(cmPath, given) : cmPath == given;
        }

        /// <summary>Undoes the pending changes under the paths (local-only changes stay); tells each undone path.</summary>
        public static void UndoCheckout(WorkspaceInfo wkInfo, IList<string> paths, UndoCheckoutModifiers flags, Action<string> undone)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            TriggerRunner.Around(wk.State.Server, EnumTriggerType.undocheckout, () =>
            {
                foreach (ChangeInfo change in Select(wk, paths, WorkspaceStatusOptions.Controlled, true))
                {
                    if (change.ChangeTypes == ChangeTypes.Changed || change.ChangeTypes == ChangeTypes.LocalDeleted)
                        continue;
                    wk.Undo(change, UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.KeepChanges));
                    undone(change.Path);
                }
                StoreMerge.ForgetUndoneMerges(wk);
                wk.Save();
                return 0;
            }, null, "CM_ITEMS", string.Join("\n", paths));
        }

        /// <summary>Locally deleted items become deleted, locally moved ones moved, changed ones checked out.</summary>
        public static List<ChangeInfo> Apply(WorkspaceInfo wkInfo, List<string> paths, ChangeTypes types)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            List<ChangeInfo> result = new List<ChangeInfo>();
            foreach (ChangeInfo change in Select(wk, paths, WorkspaceStatusOptions.FindChanged |
                WorkspaceStatusOptions.FindLocallyDeleted | WorkspaceStatusOptions.FindLocallyMoved, true))
            {
                ChangeTypes applied = change.ChangeTypes & types &
                    (ChangeTypes.Changed | ChangeTypes.LocalDeleted | ChangeTypes.LocalMoved);
                if (applied == ChangeTypes.None)
                    continue;
                long itemId = change.RevInfo.ItemId;
                if ((applied & ChangeTypes.LocalDeleted) != 0)
                    wk.State.Deleted.Add(itemId);
                else if ((applied & ChangeTypes.LocalMoved) != 0)
                    wk.State.Moved[itemId] = wk.ToCmPath(change.Path);
                else if (!wk.State.CheckedOut.Contains(itemId))
                    wk.State.CheckedOut.Add(itemId);
                result.Add(change);
            }
            wk.Save();
            return result;
        }
    }

    public partial class ApplyLocalChangesCmdImpl
    {
        public ApplyLocalChangesResult ApplyLocalChanges(List<string> paths, ApplyLocalChangesOptions options)
        {
            ApplyLocalChangesResult result = new ApplyLocalChangesResult();
            foreach (ChangeInfo change in PendingLocal.Apply(mWkInfo, paths, options.TypesToApply))
                result.AppliedChanges.Add(change);
            return result;
        }
    }

    public static partial class ApplyChanges
    {
        public static bool Apply(
            WorkspaceInfo wkInfo,
            List<string> paths,
            ApplyLocalChangesOptions options,
            ICmdNotifier notifier,
            out List<string> skippedLocks,
            out List<ItemError> skippedItemErrors)
        {
            skippedLocks = new List<string>();
            skippedItemErrors = new List<ItemError>();
            PendingLocal.Apply(wkInfo, paths, options.TypesToApply);
            return true;
        }
    }

    public partial class WorkspaceStatusCmdImpl
    {
        /// <summary>The loaded changeset and the repository, as the header shows them; then the selector when asked.</summary>
        public IList GetStatus(WorkspaceInfo wkInfo, bool bSelector)
        {
            // Outside a workspace there is no status: the caller has reported it already.
            if (wkInfo == null)
                return null;
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            List<WorkspaceStatus> result = new List<WorkspaceStatus>
            {
                new WorkspaceStatus("cs", "cs:" + state.ChangesetId,
                    WorkspaceStore.GetRepository(state).GetRepSpec().ToString()),
            };
            if (bSelector)
                result.Add(new WorkspaceStatus("selector",
                    CmConnection.Get().GetSelectorHandler().GetSelector(wkInfo, false).ToString(), null));
            return result;
        }

        /// <summary>The merge links the next check-in records, under the root mount; none without a pending merge.</summary>
        public IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(WorkspaceInfo wkInfo)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            Dictionary<MountPoint, IList<PendingMergeLink>> result = new Dictionary<MountPoint, IList<PendingMergeLink>>();
            if (state.PendingMergeLinks.Count > 0)
                result[new MountPoint(WorkspaceStore.GetRepository(state).GetRepSpec())] = state.PendingMergeLinks
                    .Select(l => new PendingMergeLink
                    {
                        MergeType = l.Type, SourceChangesetId = l.SourceChangesetId,
                        SourceChangesetGuid = l.SourceChangesetGuid, BaseChangesetId = l.BaseChangesetId,
                    }).ToList();
            return result;
        }

        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions)
        {
            return new WorkspaceStatusResult(new PendingWorkspace(wkInfo).GetChanges(options));
        }

        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            string path,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions,
            RecursionDepth recursionDepth)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            return new WorkspaceStatusResult(PendingLocal.Select(wk, new[] { path ?? wkInfo.ClientPath }, options, true));
        }
    }

    public partial class GetStatusCmdImpl
    {
        public void GetStatus(string path, GetStatusModifiers modifiers)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            Dictionary<string, WkItem> view = wk.GetView();
            string cmPath = wk.ToCmPath(path);
            List<ChangeInfo> changes = wk.GetChanges(WorkspaceStatusOptions.All);
            IEnumerable<string> paths = (modifiers & GetStatusModifiers.Recursive) != 0 && Directory.Exists(path)
                ? new[] { path }.Concat(Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories)
                    .Where(p => !wk.ToCmPath(p).StartsWith("/" + WorkspaceStore.METADATA_FOLDER)).OrderBy(p => p, StringComparer.Ordinal))
                : new[] { path };
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(wk.State);
            List<BranchInfo> branches = wk.Server.LoadRepository(repInfo).Branches;

            foreach (string itemPath in paths)
            {
                string fullPath = Path.GetFullPath(itemPath);
                if (!view.ContainsKey(wk.ToCmPath(fullPath)) && !File.Exists(fullPath) && !Directory.Exists(fullPath))
                    throw new CmException("CMD_ITEM_DOES_NOT_EXIST", itemPath);
                Status status = ToGetStatus(PendingStatus.Of(wk, view, changes, fullPath));
                WkItem item;
                if ((modifiers & GetStatusModifiers.WithRevInfo) != 0 && view.TryGetValue(wk.ToCmPath(fullPath), out item) && item.Node != null)
                    mNotifier.DisplayObject(new object[] { fullPath, status, item.Node.RevInfo, repInfo,
                        branches.FirstOrDefault(b => b.Id == item.Node.RevInfo.BranchId) });
                else
                    mNotifier.DisplayObject(new object[] { fullPath, status });
            }
        }
    }

    public partial class GetStatusCmdImpl
    {
        /// <summary>getstatus tells the pending states in their item-status form.</summary>
        static Status ToGetStatus(Status status)
        {
            switch (status)
            {
                case Status.Added: return Status.PrivateAdded;
                case Status.CheckedOut: return Status.PrivateChanged;
                case Status.Changed: return Status.LocalChanged;
                case Status.Ignored: return Status.ExcludedRule;
                default: return status;
            }
        }
    }

    /// <summary>The status of one path, from the changes found.</summary>
    public static class PendingStatus
    {
        public static Status Of(PendingWorkspace wk, Dictionary<string, WkItem> view, List<ChangeInfo> changes, string fullPath)
        {
            ChangeInfo change = changes.FirstOrDefault(c => c.Path == fullPath);
            if (change == null)
                return view.ContainsKey(wk.ToCmPath(fullPath)) ? Status.Controlled : Status.NONE;
            if (change.Is(ChangeTypes.Added)) return Status.Added;
            if (change.Is(ChangeTypes.CheckedOut)) return Status.CheckedOut;
            if (change.Is(ChangeTypes.Changed)) return Status.Changed;
            if (change.Is(ChangeTypes.Ignored)) return Status.Ignored;
            if (change.Is(ChangeTypes.Private)) return Status.Private;
            return Status.Controlled;
        }
    }

    public partial class FindChangedCmdImpl
    {
        public void FindChanged(string path, FindChangedModifiers modifiers)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            WorkspaceStatusOptions options = WorkspaceStatusOptions.FindChanged;
            if ((modifiers & FindChangedModifiers.OnlyChanged) == 0)
                options |= WorkspaceStatusOptions.FindAdded | WorkspaceStatusOptions.FindCheckouts;
            string cmPath = wk.ToCmPath(path);
            bool bRecursive = (modifiers & FindChangedModifiers.Recursive) != 0;
            // Without -R only the path itself and the items right in it.
            foreach (ChangeInfo change in PendingLocal.Select(wk, new[] { path }, options, true).Where(c => bRecursive ||
                wk.ToCmPath(c.Path) == cmPath || PendingWorkspace.GetParent(wk.ToCmPath(c.Path)) == cmPath))
            {
                // The node as the workspace has it: a checked-out or added item carries its local revision.
                mNotifier.DisplayObject(new ChangedItem(change.Path,
                    Revisions.GetWorkspaceNode(wk.WkInfo, change.Path, false, false)));
            }
        }
    }

    public partial class FindCheckedoutCmdImpl
    {
        public void FindCheckedout(WorkspaceInfo wkInfo, string basePath)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(wk.State);
            RepositoryState repState = wk.Server.LoadRepository(repInfo);
            BranchInfo branch = repState.FindBranch(wk.State.Rule.branch.name);
            foreach (ChangeInfo change in PendingLocal.Select(wk, new[] { basePath ?? wkInfo.ClientPath },
                WorkspaceStatusOptions.FindCheckouts, true).Where(c => c.Is(ChangeTypes.CheckedOut)))
            {
                mNotifier.DisplayObject(new object[] { repInfo, new RevisionCheckoutInfo
                {
                    wkPath = change.Path, revInfo = change.RevInfo, wkInfo = wkInfo, brInfo = branch,
                } });
            }
        }
    }

    public partial class FindPrivateCmdImpl
    {
        public void FindPrivate(string path, bool bRecursive, bool bUseExclusions, bool bShowPrivates)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            WorkspaceStatusOptions options = WorkspaceStatusOptions.FindPrivates;
            if (!bUseExclusions)
                options |= WorkspaceStatusOptions.FindIgnored;
            string cmPath = wk.ToCmPath(path);
            foreach (ChangeInfo change in wk.GetChanges(options))
            {
                string changeCmPath = wk.ToCmPath(change.Path);
                if (bRecursive ? PendingWorkspace.IsSameOrUnder(changeCmPath, cmPath) : PendingWorkspace.GetParent(changeCmPath) == cmPath)
                    mNotifier.NotifyMessage(change.Path);
            }
        }
    }

    public partial class WkTreeNodeStatusCmdImpl
    {
        public Status GetStatus(string path)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            return PendingStatus.Of(wk, wk.GetView(), wk.GetChanges(WorkspaceStatusOptions.All), Path.GetFullPath(path));
        }
    }

    public partial class UncoUnchangedCmdImpl
    {
        public void UncoUnchanged(WorkspaceInfo wkInfo, List<string> paths, UncoUnchangedModifiers modifiers)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            foreach (ChangeInfo change in PendingLocal.Select(wk, paths, WorkspaceStatusOptions.FindCheckouts,
                (modifiers & UncoUnchangedModifiers.EnableRecursive) != 0))
            {
                if (change.ChangeTypes != ChangeTypes.CheckedOut)
                    continue;
                wk.Undo(change, false);
                mNotifier.DisplayObject(change.Path);
            }
            wk.Save();
        }
    }

    public partial class UndoChangeCmdImpl
    {
        /// <summary>Puts back the loaded content of changed files (those under a directory), keeping them checked out.</summary>
        public void UndoChange(IList<string> paths)
        {
            foreach (string path in paths)
            {
                try
                {
                    PendingWorkspace wk = PendingWorkspace.ForPath(path);
                    WkItem item = wk.GetItem(path);
                    string fullPath = Path.GetFullPath(path);
                    if (item.IsDir)
                    {
                        foreach (ChangeInfo change in PendingLocal.Select(wk, new[] { path }, WorkspaceStatusOptions.FindChanged, true))
                        {
                            wk.Restore(wk.GetItem(change.Path).Node, change.Path);
                            mNotifier.DisplayObject(change.Path);
                        }
                        continue;
                    }
                    if (item.Node == null || item.IsDir || !File.Exists(fullPath) ||
                        !PendingWorkspace.IsChanged(item.Node, fullPath))
                        throw new CmException("CMD_GENERIC_ITEMDOESNOTEXIST", path);
                    wk.Restore(item.Node, fullPath);
                    mNotifier.DisplayObject(fullPath);
                }
                catch (CmException ex)
                {
                    mNotifier.NotifyException(ex, path);
                }
            }
        }
    }

    public partial class UndoCheckoutCmdImpl
    {
        public static bool IsAllowedUpdateOnDeletedObject(WorkspaceInfo wkInfo, bool bMachineReadable)
        {
            return true;
        }

        /// <summary>skippedLocks may be null.</summary>
        public void UndoCheckout(List<string> paths, List<string> skippedLocks, UndoCheckoutModifiers flags)
        {
            PendingLocal.UndoCheckout(mWkInfo, paths, flags, path =>
            {
                if (!IsFlagEnabled(flags, UndoCheckoutModifiers.Silent))
                    mNotifier.NotifyMessage(string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.FORMAT_ITEM_AS_MERGE), path));
            });
        }
    }

    public static partial class WorkingBranchCalculator
    {
        public static BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(state);
            return ServerStore.For(state.Server).LoadRepository(repInfo)
                .Branches.FirstOrDefault(b => state.Rule.branch != null && b.Name == state.Rule.branch.name);
        }
    }

    public static partial class IsWorkspaceChangesetDeleted
    {
        public static bool Check(WorkspaceInfo wkInfo)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(state);
            return ServerStore.For(state.Server).LoadRepository(repInfo).FindChangeset(state.ChangesetId) == null;
        }
    }

    public partial class CloakedFilesFilter
    {
        /// <summary>The stand-in keeps no cloaked rules.</summary>
        public bool IsCloaked(string path)
        {
            return false;
        }
    }
}

namespace Codice.Client.BaseCommands.UndoCmdImpl
{
    public partial class UndoCmdImpl
    {
        /// <summary>Undoes the changes of the items, and of what is in the directories.</summary>
        public int Execute(UndoOptions options, FsReader fsReader)
        {
            PendingWorkspace wk = new PendingWorkspace(options.wkInfo);
            // A pending xlink is an item, also where it is named as a directory.
            List<ChangeInfo> changes = wk.GetChanges(WorkspaceStatusOptions.Controlled).Where(c =>
                IsSelected(c.Path, options) || (c.OldPath != null && IsSelected(c.OldPath, options)) ||
                (options.Directories.Contains(c.Path) && wk.State.Xlinks.ContainsKey(wk.ToCmPath(c.Path)))).ToList();

            foreach (ChangeInfo change in changes)
            {
                if (!IsWanted(change, options))
                    continue;
                wk.Undo(change, false);
                if (!options.IsSilent)
                    mNotifier.NotifyMessage(string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.FORMAT_ITEM_AS_MERGE), change.Path));
            }
            StoreMerge.ForgetUndoneMerges(wk);
            wk.Save();
            return 0;
        }

        static bool IsSelected(string path, UndoOptions options)
        {
            string parent = Path.GetDirectoryName(path);
            return options.Items.Any(i => path == i || (options.IsRecursive && path.StartsWith(i + Path.DirectorySeparatorChar))) ||
                options.Directories.Any(d => parent == d || (options.IsRecursive && path.StartsWith(d + Path.DirectorySeparatorChar)));
        }

        static bool IsWanted(ChangeInfo change, UndoOptions options)
        {
            if (options.OnlyCheckedOut && !change.Is(ChangeTypes.CheckedOut))
                return false;
            if (options.OnlyUnchanged && change.ChangeTypes != ChangeTypes.CheckedOut)
                return false;
            if (options.DirOnly && !change.IsDirectory)
                return false;
            ChangeTypes wanted = ChangeTypes.None;
            if ((options.Flags & UndoFlags.Changed) != 0) wanted |= ChangeTypes.CheckedOut | ChangeTypes.Changed;
            if ((options.Flags & UndoFlags.Deleted) != 0) wanted |= ChangeTypes.Deleted | ChangeTypes.LocalDeleted;
            if ((options.Flags & UndoFlags.Moved) != 0) wanted |= ChangeTypes.Moved | ChangeTypes.LocalMoved;
            if ((options.Flags & UndoFlags.Added) != 0) wanted |= ChangeTypes.Added;
            return change.Is(wanted);
        }
    }
}

namespace Codice.CM.WorkspaceServer
{
    /// <summary>The stand-in runs one command at a time on a workspace: its transactions do nothing.</summary>
    public partial class TransactionManager
    {
        public void LockWorkspace(WorkspaceInfo wkInfo, LockingOperationType operation) { }

        public void UnlockWorkspace(WorkspaceInfo wkInfo) { }

        public void CreateMainWorkspaceTransaction(WorkspaceInfo wkInfo, LockingOperationType operation) { }

        public void CommitMainWorkspaceTransaction(WorkspaceInfo wkInfo) { }

        public void RollbackMainWorkspaceTransaction(WorkspaceInfo wkInfo) { }
    }

    public partial class WorkspaceTreeHandler
    {
        /// <summary>A partial workspace loads only the paths its load rules name.</summary>
        public bool IsGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            return WorkspaceStore.Load(wkInfo).Partial != null;
        }

        public MountPointWithPath GetMountPointFromPath(string path)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(path);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo));
            return new MountPointWithPath(new MountPoint(repInfo.GetRepSpec()), MountPointWithPath.ROOT_PATH);
        }
    }

    namespace DataStore.ChangeList
    {
        public partial class ChangeListStorage
        {
            public static ChangeListStorage CreateFromWorkspace(WorkspaceInfo wkInfo)
            {
                ChangeListStorage result = new ChangeListStorage(wkInfo);
                result.ChangeLists.AddRange(WorkspaceStore.Load(wkInfo).ChangeLists);
                return result;
            }

            public void ReplaceAll(List<StoredChangeList> changeLists)
            {
                WorkspaceState state = WorkspaceStore.Load(mWkInfo);
                state.ChangeLists = changeLists.Where(l => !l.Info.IsDefault).ToList();
                WorkspaceStore.Save(mWkInfo, state);
                ChangeLists.Clear();
                ChangeLists.AddRange(state.ChangeLists);
            }
        }
    }

    namespace DataStore.Merge
    {
        public static partial class MergeDataStoreFactory
        {
            /// <summary>The stand-in has no merges yet: no change comes from one.</summary>
            public static IChangedItemsMergesFinder BuildChangedItemsMergesFinder(WorkspaceInfo wkInfo)
            {
                return new NoMergesFinder();
            }

            class NoMergesFinder : IChangedItemsMergesFinder
            {
                public IList<string> GetMergesForItem(string fullPath)
                {
                    return new List<string>();
                }
            }
        }
    }
}

namespace Codice.Client.Common.Store
{
    using System.Data;
    using Codice.CM.Common.Purge;
    using Codice.CM.Interfaces;

    /// <summary>The changesets of a server's repositories, as status reads them.</summary>
    public partial class ItemHandler
    {
        public ChangesetInfo GetChangesetInfo(long repId, long changesetId)
        {
            return LoadRepository(repId).FindChangesetOrShelve(changesetId);
        }

        public ChangesetInfo GetLastChangesetOnBranch(long repId, long branchId)
        {
            RepositoryState state = LoadRepository(repId);
            BranchInfo branch = state.Branches.FirstOrDefault(b => b.Id == branchId);
            return branch == null ? null : state.FindChangeset(branch.Changeset);
        }

        RepositoryState LoadRepository(long repId)
        {
            return mStore.LoadRepository(mStore.GetRepositories().First(r => r.Id == repId));
        }

        public void DeleteChangeset(long repId, long changesetId)
        {
            RepositoryInfo repInfo = mStore.GetRepositories().First(r => r.Id == repId);
            RepositoryState state = mStore.LoadRepository(repInfo);
            ChangesetState cset = state.FindChangesetOrShelve(changesetId);
            if (cset == null)
                throw new CmException(changesetId < 0 ? "SHELVE_DOESNTEXIST" : "CHANGESET_DOESNTEXIST", changesetId < 0 ? "sh:" + (-changesetId) : changesetId.ToString());
            if (changesetId < 0)
                state.Shelves.Remove(cset);
            else
                state.DeleteChangeset(cset);
            mStore.SaveRepository(repInfo, state);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    using System.IO;

    /// <summary>An exclusive lock as listed: the item, who holds it and where.</summary>
    public class LockInfo
    {
        public Guid Id { get; set; }
        public string Owner { get; set; }
        public string WorkspaceName { get; set; }
        public string Path { get; set; }
        public string Branch { get; set; }
        public DateTime LocalTimeStamp { get; set; }
    }

    /// <summary>Lists and releases the exclusive locks that checkouts of files took.</summary>
    public class LockCmdImpl
    {
        /// <summary>The locks held in the workspaces working on the server (null for the configured one).</summary>
        public List<LockInfo> ListLocks(string server, bool bOnlyCurrentUser, WorkspaceInfo onlyWkInfo)
        {
            string serverName = ServerStore.For(server).Server;
            string user = UserInfo.Get().GetCurrentUserName();
            List<LockInfo> result = new List<LockInfo>();
            foreach (WorkspaceInfo wkInfo in WorkspaceStore.GetAll())
            {
                if (onlyWkInfo != null && !wkInfo.Equals(onlyWkInfo))
                    continue;
                PendingWorkspace wk = new PendingWorkspace(wkInfo);
                if (!string.Equals(wk.State.Server, serverName, StringComparison.OrdinalIgnoreCase))
                    continue;
                result.AddRange(wk.State.Locks.Where(l => !bOnlyCurrentUser || l.Owner == user).Select(l => new LockInfo
                {
                    Id = l.Id, Owner = l.Owner, WorkspaceName = wkInfo.Name, Path = wk.ToFullPath(l.CmPath),
                    Branch = l.Branch, LocalTimeStamp = l.UtcTimeStamp.ToLocalTime(),
                }));
            }
            return result;
        }

        /// <summary>Releases the lock given by its id or by the path of the locked item.</summary>
        public LockInfo Unlock(string guidOrPath)
        {
            Guid id;
            bool bIsId = Guid.TryParse(guidOrPath, out id);
            string fullPath = bIsId ? null : Path.GetFullPath(guidOrPath);
            LockInfo result = ListLocks(null, false, null).FirstOrDefault(l => bIsId ? l.Id == id : l.Path == fullPath);
            if (result == null)
                throw new CmException("ITEM_NOT_LOCKED", guidOrPath);

            WorkspaceInfo wkInfo = WorkspaceStore.FindByName(result.WorkspaceName);
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            wk.State.Locks.RemoveAll(l => l.Id == result.Id);
            wk.Save();
            return result;
        }
    }
}
