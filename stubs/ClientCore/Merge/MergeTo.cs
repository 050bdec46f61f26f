// Stand-in for the vendor's client library: merge-to (merging into a branch without a workspace).
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    /// <summary>Result of a merge-to done by the client with server-side merge disabled.</summary>
    public class MergeToResult
    {
        public MergeResult MergeResult { get; set; }

        public long CreatedChangesetId { get; set; } = -1;
    }

    /// <summary>Result of a merge-to: the changesets (or shelves) created and the merges still needed.</summary>
    public class ClientMergeToResult
    {
        public List<CreatedCsInfo> CreatedCsets { get; set; } = new List<CreatedCsInfo>();

        public List<MergeInfo> NeededMerges { get; set; } = new List<MergeInfo>();

        public class CreatedCsInfo
        {
            /// <summary>Negative for a shelve.</summary>
            public long ChangesetId { get; set; }

            public BranchInfo DestinationBranchInfo { get; set; }

            public MountPointWithPath Mount { get; set; }
        }

        /// <summary>A merge of an xlinked repository that the user still has to do.</summary>
        public class MergeInfo
        {
            public long SourceChangesetId { get; set; }

            public BranchInfo DestinationBranchInfo { get; set; }

            public MountPointWithPath Mount { get; set; }
        }
    }

    public static class MergeToApplier
    {
        public static ClientMergeToResult ApplyMergeTo(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            string comment,
            MergeSolvedFileConflicts solvedFileConflicts,
            IOperationsHandler operationsHandler)
        {
            MergeTreeResult r = mergeResult.ResultConflicts;
            ServerStore store = ServerStore.For(mergeSource.repInfo.Server);
            foreach (FileConflict file in r.FileConflicts)
            {
                bool bDst = System.IO.File.ReadAllBytes(solvedFileConflicts.GetMergedFilePath(file.Dst.ItemId))
                    .SequenceEqual(System.IO.File.ReadAllBytes(store.GetBlobPath(file.Dst.RevInfo.Hash)));
                r.FilesModifiedOnSource.Add(new FileConflict(bDst ? file.Dst : file.Src, file.Dst, file.Base));
            }
            r.FileConflicts.Clear();
            MergeToFileConflictCleaner.DeleteMergeToFileConflictsLocalData(solvedFileConflicts);

            ClientMergeToResult result = new ClientMergeToResult();
            result.CreatedCsets.Add(new ClientMergeToResult.CreatedCsInfo
            {
                ChangesetId = StoreMerge.ApplyToBranch(mergeSource, mergeResult, null, comment, null),
                DestinationBranchInfo = mergeSource.dstBranch,
                Mount = MountPointWithPath.BuildNotLoadedRootMountPoint(mergeSource.repInfo),
            });
            return result;
        }
    }

    /// <summary>Decides which files a merge-to can resolve as text.</summary>
    public class MergeToFileTypeChecker
    {
        public MergeToFileTypeChecker(WorkspaceInfo wkInfo, bool acceptAddedSymlink)
        {
            WkInfo = wkInfo;
            AcceptAddedSymlink = acceptAddedSymlink;
        }

        public WorkspaceInfo WkInfo { get; private set; }

        public bool AcceptAddedSymlink { get; private set; }
    }

    public static class MergeToFileConflictResolver
    {
        /// <summary>Resolves every file conflict of a merge-to; false when one is left unsolved.</summary>
        public static bool TrySolveMergeToFileConflicts(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeResolutionOptions resolutionOptions,
            MergeSolvedFileConflicts solvedFileConflicts,
            object mergeToolLauncher,
            MergeToFileTypeChecker fileTypeChecker,
            object progressNotifier)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null
                || mergeResult.ResultConflicts.FileConflicts.Count == 0)
                return true;

            foreach (FileConflict file in mergeResult.ResultConflicts.FileConflicts)
            {
                RevisionInfo chosen;
                try
                {
                    chosen = StoreMerge.ChooseContent(file, resolutionOptions, null);
                }
                catch (CmClientException)
                {
                    return false;
                }
                string merged = System.IO.Path.GetTempFileName();
                System.IO.File.Copy(ServerStore.For(mergeSource.repInfo.Server).GetBlobPath(chosen.Hash), merged, true);
                solvedFileConflicts.Add(file.Dst.ItemId, merged);
            }
            return true;
        }
    }

    public static class MergeToFileConflictCleaner
    {
        /// <summary>Deletes the temporary files that hold merged contents.</summary>
        public static void DeleteMergeToFileConflictsLocalData(
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            if (solvedFileConflicts == null)
                return;

            foreach (string path in solvedFileConflicts.GetMergedFilePaths())
            {
                if (string.IsNullOrEmpty(path))
                    continue;

                try
                {
                    if (System.IO.File.Exists(path))
                        System.IO.File.Delete(path);
                }
                catch (System.IO.IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            solvedFileConflicts.Clear();
        }
    }
}
