// Stand-in for the vendor's client library: merge source, merge result, options and the merge calculation/apply entry points.
using System.IO;
using Newtonsoft.Json;
using Codice.Client.Commands.Tree;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// What to merge: the source changeset (negative for a shelve) into the destination
    /// changeset, in a repository, with the given options.
    /// </summary>
    public class MergeSource
    {
        public RepositoryInfo repInfo;
        public long srcCsetId;
        public long dstCsetId;
        public long ancestorCsetId = -1;

        public MergeOptions mergeOptions;

        /// <summary>Destination branch of a merge-to (null for a workspace merge).</summary>
        public BranchInfo dstBranch;

        public MergeStrategy strategy;

        public MergeConflictArray PreviousSolvedConflicts { get; set; }

        public bool IsShelve
        {
            get { return srcCsetId < 0; }
        }
    }
}

namespace Codice.CM.Common.Serialization
{
    /// <summary>File conflicts already solved (their merged contents), keyed by item id.</summary>
    public class MergeSolvedFileConflicts
    {
        readonly Dictionary<long, string> mSolvedContents = new Dictionary<long, string>();

        /// <summary>Records the file that holds the merged content of an item.</summary>
        public void Add(long itemId, string mergedFilePath)
        {
            mSolvedContents[itemId] = mergedFilePath;
        }

        public string GetMergedFilePath(long itemId)
        {
            string result;
            return mSolvedContents.TryGetValue(itemId, out result) ? result : null;
        }

        public IEnumerable<string> GetMergedFilePaths()
        {
            return mSolvedContents.Values.ToList();
        }

        public int Count
        {
            get { return mSolvedContents.Count; }
        }

        public void Clear()
        {
            mSolvedContents.Clear();
        }
    }
}

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>Conflicts solved so far in a merge, in the order they were solved.</summary>
    public class MergeConflictArray : List<MergeConflict>
    {
        public MergeConflictArray()
        {
        }

        public MergeConflictArray(IEnumerable<MergeConflict> conflicts) : base(conflicts)
        {
        }
    }

    public class MergeResult
    {
        public MergeResult()
        {
            ResultConflicts = new MergeTreeResult();
            AncestorCsetIds = new List<long>();
        }

        public MergeResultStatus ResultStatus { get; set; }

        public MergeTreeResult ResultConflicts { get; set; }

        public List<long> AncestorCsetIds { get; set; }
    }

    /// <summary>How file conflicts are resolved when the merge is applied.</summary>
    public class MergeResolutionOptions
    {
        public MergeResolutionOptions(
            string resolutionType,
            MergeContributorType contributor,
            bool bSkipPromotedCheck,
            bool bNonInteractive)
        {
            ResolutionType = resolutionType;
            Contributor = contributor;
            SkipPromotedCheck = bSkipPromotedCheck;
            NonInteractive = bNonInteractive;
        }

        /// <summary>e.g. "forced"; null means the default resolution.</summary>
        public string ResolutionType { get; set; }

        public MergeContributorType Contributor { get; set; }

        public bool SkipPromotedCheck { get; set; }

        public bool NonInteractive { get; set; }

        public string DefaultEncoding { get; set; }

        public string ResultEncoding { get; set; }

        public string ComparisonMethod { get; set; }
    }

    public class MergeParameters
    {
        public bool CherryPicking { get; set; }
        public bool Subtractive { get; set; }
        public bool Forced { get; set; }
        public MergeStrategy Strategy { get; set; }
        public bool Interval { get; set; }
        public bool CreateShelve { get; set; }
        public bool EnsureNoDstChanges { get; set; }

        /// <summary>The merge options these parameters stand for.</summary>
        public MergeOptions ToMergeOptions()
        {
            MergeOptions result = MergeOptions.Merge;

            if (CherryPicking) result |= MergeOptions.CherryPicking;
            if (Subtractive) result |= MergeOptions.Subtractive;
            if (Forced) result |= MergeOptions.Forced;
            if (Interval) result |= MergeOptions.Interval;
            if (CreateShelve) result |= MergeOptions.CreateShelve;
            if (EnsureNoDstChanges) result |= MergeOptions.EnsureNoDstChanges;

            return result;
        }
    }

    public enum MergeProgressKind
    {
        Merge,
        Shelve,
        IncomingChanges
    }

    /// <summary>Where the progress of an unfinished merge of a workspace is kept.</summary>
    public class StoreMergeProgress
    {
        public StoreMergeProgress(WorkspaceInfo wkInfo, MergeProgressKind kind)
        {
            WkInfo = wkInfo;
            Kind = kind;
        }

        public WorkspaceInfo WkInfo { get; private set; }

        public MergeProgressKind Kind { get; private set; }

        public static void SetMergeInProgressAsCompleted(
            WorkspaceInfo wkInfo, StoreMergeProgress storeMergeProgress)
        {
            // The stand-in applies a merge whole, so no unfinished progress is ever stored.
        }
    }

    /// <summary>Builds the progress stores and the appliers of each kind of merge.</summary>
    public static class BuildMerge
    {
        public static StoreMergeProgress ProgressForMerge(WorkspaceInfo wkInfo)
        {
            return new StoreMergeProgress(wkInfo, MergeProgressKind.Merge);
        }

        public static StoreMergeProgress ProgressForShelve(WorkspaceInfo wkInfo)
        {
            return new StoreMergeProgress(wkInfo, MergeProgressKind.Shelve);
        }

        public static StoreMergeProgress ProgressForIncomingChanges(WorkspaceInfo wkInfo)
        {
            return new StoreMergeProgress(wkInfo, MergeProgressKind.IncomingChanges);
        }

        public static ApplyMerge ApplyMergeForRegularMergeWithMergeProgress(
            WorkspaceInfo wkInfo, ICmdNotifier notifier, StoreMergeProgress storeMergeProgress)
        {
            return new ApplyMerge(wkInfo, notifier, storeMergeProgress, null, MergeProgressKind.Merge);
        }

        public static ApplyMerge ApplyMergeForShelveWithMergeProgress(
            WorkspaceInfo wkInfo, ICmdNotifier notifier, StoreMergeProgress storeMergeProgress)
        {
            return new ApplyMerge(wkInfo, notifier, storeMergeProgress, null, MergeProgressKind.Shelve);
        }

        public static ApplyMerge ApplyMergeImplForShelve(
            WorkspaceInfo wkInfo, ICmdNotifier notifier, StoreMergeProgress storeMergeProgress)
        {
            return new ApplyMerge(wkInfo, notifier, storeMergeProgress, null, MergeProgressKind.Shelve);
        }

        public static ApplyMerge ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
            WorkspaceInfo wkInfo, StoreMergeProgress storeMergeProgress, IProgressNotifier progressNotifier)
        {
            return new ApplyMerge(wkInfo, null, storeMergeProgress, progressNotifier,
                MergeProgressKind.IncomingChanges);
        }
    }

    /// <summary>Applies a calculated merge to a workspace (or, for merge-to, to a branch).</summary>
    public class ApplyMerge
    {
        public ApplyMerge(
            WorkspaceInfo wkInfo,
            ICmdNotifier notifier,
            StoreMergeProgress storeMergeProgress,
            IProgressNotifier progressNotifier,
            MergeProgressKind kind)
        {
            WkInfo = wkInfo;
            Notifier = notifier;
            MergeProgress = storeMergeProgress;
            ProgressNotifier = progressNotifier;
            Kind = kind;
        }

        public WorkspaceInfo WkInfo { get; private set; }
        public ICmdNotifier Notifier { get; private set; }
        public StoreMergeProgress MergeProgress { get; private set; }
        public IProgressNotifier ProgressNotifier { get; private set; }
        public MergeProgressKind Kind { get; private set; }

        /// <summary>
        /// Applies filteredResult (the part the caller chose) while fullResult keeps the whole
        /// merge, so links and progress are stored for all of it.
        /// </summary>
        public void ProcessMerges(
            MergeSource mergeSource,
            MergeResult filteredResult,
            MergeResult fullResult,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFileConflicts,
            object fileConflictsResolver,
            MergeConflictArray solvedConflicts,
            MergeResolutionOptions resolutionOptions)
        {
            // The workspace keeps no pending changes below an xlink.
            if (mount != null && mount.MountPath != MountPointWithPath.ROOT_PATH)
                throw new CmClientException("MERGE_XLINK_MOUNT_NOT_IN_WORKSPACE", mount.MountPath);
            StoreMerge.ApplyToWorkspace(WkInfo, mergeSource, filteredResult, resolutionOptions, Notifier);
        }

        public void ProcessIncomingChanges(
            MergeSource mergeSource,
            MergeResult filteredResult,
            MergeResult fullResult,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFileConflicts,
            object fileConflictsResolver,
            MergeConflictArray solvedConflicts,
            MergeResolutionOptions resolutionOptions)
        {
            // The update that runs this merge loads the other incoming changes itself.
            MergeResult conflicts = new MergeResult { ResultStatus = fullResult.ResultStatus };
            conflicts.ResultConflicts.FileConflicts.AddRange((filteredResult ?? fullResult).ResultConflicts.FileConflicts);
            StoreMerge.ApplyToWorkspace(WkInfo, mergeSource, conflicts, resolutionOptions, Notifier);
        }

        /// <summary>Merges straight into the destination branch and creates one changeset.</summary>
        public MergeToResult MergeTo(MergeSource mergeSource, string comment)
        {
            MergeResult result = StoreMerge.Calculate(null, mergeSource, null);
            if (!IsValidMergeResultStatus.Check(result) || MergeConflictsAre.Empty(result))
                throw new CmClientException("MERGE_TO_NOTHING_TO_MERGE", mergeSource.srcCsetId, mergeSource.dstBranch.Name);
            AssertNoPendingDirectoryConflicts.Check(result);
            if (result.ResultConflicts.FileConflicts.Count > 0)
                throw new CmClientException("MERGE_TO_PENDING_FILE_CONFLICTS");

            return new MergeToResult
            {
                MergeResult = result,
                CreatedChangesetId = StoreMerge.ApplyToBranch(mergeSource, result, null, comment, Notifier),
            };
        }
    }

    /// <summary>Calculates a merge.</summary>
    public static class FindMerge
    {
        public static MergeResult Find(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            bool bProcessXlinks,
            IOperationsHandler operationsHandler,
            IWorkspaceTreeHandler workspaceTreeHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            return StoreMerge.Calculate(wkInfo, mergeSource, mergeSource.PreviousSolvedConflicts);
        }

        public static MergeResult FindWithSolvedConflicts(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            MergeConflictArray solvedConflicts,
            bool bProcessXlinks,
            IOperationsHandler operationsHandler,
            IWorkspaceTreeHandler workspaceTreeHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            return StoreMerge.Calculate(wkInfo, mergeSource, solvedConflicts);
        }
    }

    public class MergeCmdImpl
    {
        public MergeCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>
        /// True when no earlier, unfinished run of this merge is stored; otherwise the conflicts
        /// it solved are added to solvedConflicts.
        /// </summary>
        public static bool IsStartingMerge(
            StoreMergeProgress storeMergeProgress,
            MountPoint mount,
            MergeSource mergeSource,
            MergeConflictArray solvedConflicts)
        {
            return storeMergeProgress.WkInfo == null ||
                !StoreMerge.HasPendingLink(storeMergeProgress.WkInfo, mergeSource.srcCsetId);
        }

        public MergeResult GetMergeResult(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray solvedConflicts,
            string mergeResultFile,
            string solvedConflictsFile)
        {
            return StoreMerge.Calculate(wkInfo, mergeSource, solvedConflicts);
        }

        public MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            return StoreMerge.Calculate(wkInfo, mergeSource, solvedConflicts);
        }

        public void ProcessMerges(
            ApplyMerge applyMerge,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount,
            MergeConflictArray solvedConflicts,
            MergeResolutionOptions resolutionOptions,
            List<string> pathsToApply)
        {
            MergeResult filtered = MergeResultFilter.FilterChangedOnSourceAndDestination(
                mergeResult, mount, pathsToApply, false);
            applyMerge.ProcessMerges(mergeSource, filtered, mergeResult, mount,
                new MergeSolvedFileConflicts(), null, solvedConflicts, resolutionOptions);
        }

        /// <summary>Asks the server to run the whole merge-to (xlinks included); returns the exit code.</summary>
        public int ExecuteInternalServerSideMergeTo(MergeSource mergeSource, string comment)
        {
            long created = new ApplyMerge(null, mNotifier, null, null, MergeProgressKind.Merge)
                .MergeTo(mergeSource, comment).CreatedChangesetId;
            RepositoryInfo rep = mergeSource.repInfo;
            mNotifier.NotifyMessage(created < 0
                ? string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SHELVE_CREATED),
                    string.Format("sh:{0}@{1}@{2}", -created, rep.Name, rep.Server))
                : string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CHANGESET_CREATED), created));
            return 0;
        }

        /// <summary>
        /// Saves the result and the solved conflicts so a later call can go on from them. Nothing
        /// is saved when no file is given.
        /// </summary>
        public static void SaveSolvedConflict(
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            string mergeResultFile,
            string solvedConflictsFile)
        {
            if (!string.IsNullOrEmpty(mergeResultFile))
                File.WriteAllText(mergeResultFile, JsonConvert.SerializeObject(mergeResult, SavedConflictsSettings));
            if (!string.IsNullOrEmpty(solvedConflictsFile))
                File.WriteAllText(solvedConflictsFile, JsonConvert.SerializeObject(solvedConflicts, SavedConflictsSettings));
        }

        /// <summary>Loads the conflicts solved in an earlier call; none when no file is given.</summary>
        public static MergeConflictArray GetSolvedConflicts(string solvedConflictsFile)
        {
            if (string.IsNullOrEmpty(solvedConflictsFile) || !File.Exists(solvedConflictsFile))
                return new MergeConflictArray();

            return JsonConvert.DeserializeObject<MergeConflictArray>(
                File.ReadAllText(solvedConflictsFile), SavedConflictsSettings);
        }

        static readonly JsonSerializerSettings SavedConflictsSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
        };

        readonly ICmdNotifier mNotifier;
    }

    public static class IsValidMergeResultStatus
    {
        /// <summary>Only a determined merge has something to show or apply.</summary>
        public static bool Check(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return false;

            return mergeResult.ResultStatus == MergeResultStatus.MERGE_DETERMINED;
        }
    }

    public static class AssertNoPendingDirectoryConflicts
    {
        /// <summary>Throws when a directory conflict of the merge, or of a merged writable xlink, is unsolved.</summary>
        public static void Check(MergeResult mergeResult)
        {
            int count = CountPending(mergeResult);
            if (count > 0)
                throw new CmClientException("MERGE_PENDING_DIRECTORY_CONFLICTS", count);
        }

        static int CountPending(MergeResult mergeResult)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return 0;

            int result = mergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts().Count;

            foreach (ClientWritableXlinkConflict xlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                if (xlinkConflict.IsResolved())
                    result += CountPending(xlinkConflict.XlinkMergeResult);
            }

            return result;
        }
    }

    /// <summary>Keeps only the parts of a merge under the paths the user chose.</summary>
    public static class FilterShelveToApply
    {
        /// <summary>An empty or null list of paths keeps everything.</summary>
        public static void Filter(
            MountPointWithPath mount, MergeTreeResult treeResult, List<string> paths)
        {
            if (treeResult == null || paths == null || paths.Count == 0)
                return;

            MergeTreeFilter.FilterInPlace(treeResult, mount, paths);
        }
    }

    public static class MergeResultFilter
    {
        /// <summary>
        /// Returns a result with only the parts under the given paths; with no paths the result
        /// itself is returned.
        /// </summary>
        public static MergeResult FilterChangedOnSourceAndDestination(
            MergeResult mergeResult,
            MountPointWithPath mount,
            List<string> paths,
            bool bKeepDirectoryConflicts)
        {
            if (mergeResult == null || paths == null || paths.Count == 0)
                return mergeResult;

            MergeResult result = new MergeResult();
            result.ResultStatus = mergeResult.ResultStatus;
            result.AncestorCsetIds = new List<long>(mergeResult.AncestorCsetIds);
            result.ResultConflicts = MergeTreeFilter.Copy(mergeResult.ResultConflicts);

            List<MergeConflict> dirConflicts = result.ResultConflicts.DirectoryConflicts;
            MergeTreeFilter.FilterInPlace(result.ResultConflicts, mount, paths);

            if (bKeepDirectoryConflicts)
                result.ResultConflicts.DirectoryConflicts = dirConflicts;

            return result;
        }
    }

    /// <summary>Path filtering of a merge tree result (paths are compared from the workspace root).</summary>
    public static class MergeTreeFilter
    {
        public static MergeTreeResult Copy(MergeTreeResult source)
        {
            MergeTreeResult result = new MergeTreeResult();
            if (source == null)
                return result;

            result.DirectoryConflicts = new List<MergeConflict>(source.DirectoryConflicts);
            result.FileConflicts = new List<FileConflict>(source.FileConflicts);
            result.FilesModifiedOnSource = new List<FileConflict>(source.FilesModifiedOnSource);
            result.AddsToApply = new List<DiffChanged>(source.AddsToApply);
            result.DeletesToApply = new List<DiffChanged>(source.DeletesToApply);
            result.MovesToApply = new List<DiffMoved>(source.MovesToApply);
            result.FSProtectionsToApply = new List<DiffChanged>(source.FSProtectionsToApply);
            result.DiscardedChangedsWarnings = new List<DiffChanged>(source.DiscardedChangedsWarnings);
            result.DiscardedDeletesWarnings = new List<DiffChanged>(source.DiscardedDeletesWarnings);
            result.DiscardedMovesWarnings = new List<DiffMoved>(source.DiscardedMovesWarnings);
            result.DiscardedFSProtectionsWarnings = new List<DiffChanged>(source.DiscardedFSProtectionsWarnings);
            result.DeleteDeleteWarnings = new List<DeleteDeleteWarning>(source.DeleteDeleteWarnings);
            result.PathInConflicWarnings = new List<PathInConflictWarning>(source.PathInConflicWarnings);
            result.WritableXlinkConflicts = new List<ClientWritableXlinkConflict>(source.WritableXlinkConflicts);
            result.ReadonlyXlinkConflicts = new List<ReadonlyXlinkConflict>(source.ReadonlyXlinkConflicts);
            return result;
        }

        public static void FilterInPlace(
            MergeTreeResult tree, MountPointWithPath mount, List<string> paths)
        {
            Func<Difference, bool> keep = d => IsUnder(d, mount, paths);

            tree.DirectoryConflicts = tree.DirectoryConflicts.Where(c =>
            {
                DirectoryConflict dc = c as DirectoryConflict;
                return dc == null || keep(dc.SrcDiff) || keep(dc.DstDiff);
            }).ToList();
            tree.FileConflicts = tree.FileConflicts.Where(c => keep(c.Src) || keep(c.Dst)).ToList();
            tree.FilesModifiedOnSource = tree.FilesModifiedOnSource.Where(c => keep(c.Src) || keep(c.Dst)).ToList();
            tree.AddsToApply = tree.AddsToApply.Where(d => keep(d)).ToList();
            tree.DeletesToApply = tree.DeletesToApply.Where(d => keep(d)).ToList();
            tree.MovesToApply = tree.MovesToApply.Where(m => keep(m) || IsPathUnder(m.SrcPath, mount, paths)).ToList();
            tree.FSProtectionsToApply = tree.FSProtectionsToApply.Where(d => keep(d)).ToList();
            tree.DiscardedChangedsWarnings = tree.DiscardedChangedsWarnings.Where(d => keep(d)).ToList();
            tree.DiscardedDeletesWarnings = tree.DiscardedDeletesWarnings.Where(d => keep(d)).ToList();
            tree.DiscardedMovesWarnings = tree.DiscardedMovesWarnings.Where(d => keep(d)).ToList();
            tree.DiscardedFSProtectionsWarnings = tree.DiscardedFSProtectionsWarnings.Where(d => keep(d)).ToList();
            tree.DeleteDeleteWarnings = tree.DeleteDeleteWarnings.Where(w => keep(w.SrcDelete) || keep(w.DstDelete)).ToList();
            tree.PathInConflicWarnings = tree.PathInConflicWarnings.Where(w => keep(w.Diff)).ToList();
            tree.ReadonlyXlinkConflicts = tree.ReadonlyXlinkConflicts.Where(c => keep(c.SrcDiff) || keep(c.DstDiff)).ToList();
            tree.WritableXlinkConflicts = tree.WritableXlinkConflicts.Where(c =>
                IsPathUnder(c.Path, mount, paths)).ToList();
        }

        static bool IsUnder(Difference diff, MountPointWithPath mount, List<string> paths)
        {
            if (diff == null)
                return false;

            return IsPathUnder(diff.Path, mount, paths);
        }

        static bool IsPathUnder(string path, MountPointWithPath mount, List<string> paths)
        {
            if (path == null)
                return false;

            string fullPath = mount == null ? path : mount.GetFullCmPath(path);

            foreach (string filterPath in paths)
            {
                if (string.IsNullOrEmpty(filterPath))
                    continue;

                string cmFilter = filterPath.Replace('\\', '/');
                if (!cmFilter.StartsWith("/"))
                    cmFilter = "/" + cmFilter;

                if (MergePathOperations.IsSameOrUnder(fullPath, cmFilter))
                    return true;
            }

            return false;
        }
    }

    /// <summary>Reads the specs given to merge (source, ancestor, destination).</summary>
    public static class MergeSpecResolver
    {
        public static RepObjectSpec ResolveMergeSourceSpec(
            string spec, RepositorySpec defaultRepSpec, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrEmpty(spec))
                return null;

            SpecGenerator generator = new SpecGenerator();
            return generator.GetRepObjectSpec(spec, unityOrgResolver)
                ?? generator.GenBranchSpec(false, spec, unityOrgResolver);
        }

        /// <summary>A null or empty ancestor gives null (the ancestor is calculated).</summary>
        public static ChangesetSpec GetAncestorSpec(
            string ancestor, RepositoryInfo repInfo, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrEmpty(ancestor))
                return null;

            ChangesetSpec result = new SpecGenerator().GenChangesetSpec(false, ancestor, unityOrgResolver);
            if (result == null)
                throw new CmClientException("INVALID_MERGESPEC", ancestor);
            return result;
        }

        /// <summary>A null or empty destination gives null (the workspace is the destination).</summary>
        public static RepObjectSpec GetDestinationSpec(
            string destination, RepositoryInfo repInfo, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrEmpty(destination))
                return null;

            BranchSpec result = ResolveMergeSourceSpec(destination, null, unityOrgResolver) as BranchSpec;
            if (result == null)
                throw new CmClientException("INVALID_MERGESPEC", destination);
            return result;
        }
    }

    public static class MergeSourceBuilder
    {
        public static MergeSource BuildMergeSource(
            RepositoryInfo repInfo,
            ChangesetSpec ancestorSpec,
            RepObjectSpec sourceSpec,
            RepObjectSpec destinationSpec,
            MergeParameters parameters)
        {
            RepositoryInfo rep = RepositoryState.Resolve(sourceSpec.repSpec, repInfo, sourceSpec.ToString());
            RepositoryState state = StoreMerge.Load(rep);
            MergeSource result = new MergeSource
            {
                repInfo = rep,
                srcCsetId = GetChangesetId(state, sourceSpec),
                mergeOptions = parameters.ToMergeOptions(),
                strategy = parameters.Strategy,
            };
            if (ancestorSpec != null)
                result.ancestorCsetId = state.GetChangeset(ancestorSpec.csNumber).ChangesetId;
            if (destinationSpec != null)
            {
                result.dstBranch = state.GetBranch(((BranchNameSpec)destinationSpec).brName);
                result.dstCsetId = result.dstBranch.Changeset;
            }
            return result;
        }

        static long GetChangesetId(RepositoryState state, RepObjectSpec spec)
        {
            if (spec is ChangesetSpec)
                return state.GetChangeset(((ChangesetSpec)spec).csNumber).ChangesetId;
            if (spec is ShelveSpec)
                return GetShelveInfoFromShelvesetId.Get(state, ((ShelveSpec)spec).shNumber).ChangesetId;
            if (spec is MarkerSpec)
            {
                MarkerInfo label = state.FindLabel(((MarkerSpec)spec).markerName);
                if (label == null)
                    throw new CmException("LABEL_DOESNTEXIST", ((MarkerSpec)spec).markerName);
                return label.Changeset;
            }
            return state.GetBranch(((BranchNameSpec)spec).brName).Changeset;
        }
    }

    public static class GetMergeSourceFromShelve
    {
        /// <summary>A shelve is merged as a cherry pick of its (negative) changeset.</summary>
        public static MergeSource Get(RepositoryInfo repInfo, ChangesetInfo shelveInfo)
        {
            return new MergeSource()
            {
                repInfo = repInfo,
                srcCsetId = shelveInfo.ChangesetId,
                mergeOptions = MergeOptions.Merge | MergeOptions.CherryPicking
            };
        }
    }

    public static class GetMountPointForRep
    {
        /// <summary>
        /// The mount of the repository in the workspace; a null, empty or "/" mount path means
        /// the root mount, another path the xlink there, which must link the repository.
        /// </summary>
        public static MountPointWithPath Get(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string mountPath,
            IWorkspaceTreeHandler workspaceTreeHandler)
        {
            if (string.IsNullOrEmpty(mountPath) || mountPath == MountPointWithPath.ROOT_PATH)
                return MountPointWithPath.BuildRootMountPoint(repInfo.GetRepSpec());

            ClientXlink xlink = GetXlink(wkInfo, mountPath);
            if (!xlink.RepSpec.EqualsToRepInfo(repInfo))
                throw new CmClientException("MUST_BE_ON_SAME_REP", repInfo.Name, xlink.RepSpec.ToDisplayString());
            return new MountPointWithPath(new MountPoint(xlink.RepSpec), mountPath);
        }

        /// <summary>The xlink at a workspace path (from the workspace root).</summary>
        public static ClientXlink GetXlink(WorkspaceInfo wkInfo, string mountPath)
        {
            return new XLinkCmdImpl(null).GetXlink(new PendingWorkspace(wkInfo).ToFullPath(mountPath));
        }
    }

    /// <summary>Writes revision specs for messages.</summary>
    public class RevisionSpecResolver
    {
        /// <summary>"cs:N" of the changeset (or "sh:N" of the shelve) that holds the revision; empty without a revision.</summary>
        public string GetRevisionSpec(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return string.Empty;

            return revInfo.Changeset < 0 ? "sh:" + -revInfo.Changeset : "cs:" + revInfo.Changeset;
        }
    }

    /// <summary>Applies part of a shelve (partial workspaces).</summary>
    public class PartialShelvesetApplyCmdImpl
    {
        public PartialShelvesetApplyCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public List<ErrorMessage> Apply(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            MergeResolutionOptions resolutionOptions,
            List<string> paths,
            UpdateProgress progress)
        {
            StoreMerge.ApplyShelve(wkInfo, shelveInfo.ChangesetId, mNotifier);
            return new List<ErrorMessage>();
        }

        readonly ICmdNotifier mNotifier;
    }
}
