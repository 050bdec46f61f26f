/*
 * Runs a merge into a workspace and applies a shelve. Merge resolves the source spec and picks
 * shelve or regular merge machinery by the source changeset id. When a merge is starting, it
 * guards against pending changes. It then finds merges with conflicts already solved, filters
 * them, applies them and returns the result status. ApplyShelve computes a merge result for a
 * given MergeSource and applies it with the shelve applier.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Serialization;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Cm.Commands;
using Codice.Client.Cm.Commands.Merge;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;

namespace Codice.Client.Api.Operations
{
    public static class MergeImpl
    {
        public static MergeResultStatus Merge(
            string wkName,
            string source,
            ObjectInfoProvider objectInfoProvider,
            IUnityOrgResolver unityOrgResolver)
        {
            WorkspaceInfo wkInfo = objectInfoProvider.GetWorkspaceInfo(wkName);
            IWorkspaceTreeHandler workspaceTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();
            RepositoryInfo srcRepInfo = workspaceTreeHandler
                .GetRepositoryFromPath(wkInfo.ClientPath);
            // repSpec is null when the workspace path maps to no repository. The source spec must
            // then carry its own repository, or the merge spec is rejected below.
            RepositorySpec repSpec = srcRepInfo?.GetRepSpec();
            RepObjectSpec sourceObjSpec = MergeSpecResolver.ResolveMergeSourceSpec(
                source, repSpec, unityOrgResolver);
            if (sourceObjSpec == null)
                throw new CmClientException("INVALID_MERGESPEC", source);
            if(srcRepInfo == null && sourceObjSpec.repSpec == null)
                throw new CmClientException("INVALID_MERGESPEC", source);

            // The merge runs non-interactively: it is performed and its output is silenced.
            MergeUserOptions mergeOptions = new MergeUserOptions();
            mergeOptions.bDoMerge = true;
            mergeOptions.bSilent = true;
            // bInterval is set only for a branch source while cherry-picking is on.
            if (sourceObjSpec is BranchSpec && mergeOptions.bCherryPicking)
                mergeOptions.bInterval = true;

            List<string> luLocationsList = new List<string>();
            MergeSource mergeSource = MergeCmd.GetMergeSource(
                srcRepInfo,
                wkInfo,
                source,
                sourceObjSpec,
                mergeOptions,
                null,
                out MountPointWithPath source_mount);

            StoreMergeProgress storeMergeProgress;
            ApplyMerge applyMerge;
            // A negative source changeset id selects the shelve progress store and applier; any
            // other id selects the regular merge ones. In both cases the applier is wired to the
            // same progress store that is used for finding merges.
            if (mergeSource.srcCsetId < 0)
            {
                storeMergeProgress = BuildMerge.ProgressForShelve(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForShelveWithMergeProgress(
                    wkInfo, null, storeMergeProgress);
            }
            else
            {
                storeMergeProgress = BuildMerge.ProgressForMerge(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForRegularMergeWithMergeProgress(
                    wkInfo, null, storeMergeProgress);
            }

            // This conflict array is passed in turn to IsStartingMerge, FindWithSolvedConflicts
            // and ProcessMerges, so all three work on the same instance.
            MergeConflictArray prevMergeConflicterArray = new MergeConflictArray();
            bool isStartingMerge = MergeCmdImpl.IsStartingMerge(
                storeMergeProgress, 
                source_mount.Mount,
                mergeSource, prevMergeConflicterArray);
            // Pending changes block a merge only when it is starting, the client config disallows
            // merging with pending changes, and no destination is set. For example, a fresh merge
            // into a workspace with 3 pending changes throws the localized pending-changes error.
            if (isStartingMerge &&
                !ClientConfig.Get().MergeWithPendingChanges() &&
                string.IsNullOrEmpty(mergeOptions.destination))
            {
                WorkspaceStatusResult wkStatus = MergeCmd.GetWorkspaceStatus(wkInfo);
                if (wkStatus.Changes.Count > 0)
                {
                    throw new Exception(
                        BaseCommands.BaseCommandsLocalization.GetString(
                            BaseCommands.BaseCommandsLocalization.Name.MERGE_ERROR_PENDING));
                }
            }

            // A starting merge skips the already-merged check.
            if (isStartingMerge)
                mergeSource.mergeOptions |= MergeOptions.SkipMergedCheck;

            MergeResult result = FindMerge.FindWithSolvedConflicts(
                wkInfo,
                mergeSource,
                source_mount.Mount,
                workspaceTreeHandler.GetChangesTree(wkInfo),
                storeMergeProgress,
                prevMergeConflicterArray,
                false,
                CmConnection.Get().GetOperationsHandler(),
                workspaceTreeHandler,
                null);

            // An invalid result status returns before anything is applied to the workspace.
            if(!IsValidMergeResultStatus.Check(result))
                return result.ResultStatus;

            AssertNoPendingDirectoryConflicts.Check(result);

            MergeResolutionOptions mergeResolutionOptions = new MergeResolutionOptions(
                mergeOptions.mergeResolutionType,
                mergeOptions.contributor,
                mergeOptions.bSkipPromotedCheck,
                mergeOptions.bInteractiveFileConflictsResolutionDisabled);
            // The encodings and the comparison method are left as empty strings.
            mergeResolutionOptions.DefaultEncoding = string.Empty;
            mergeResolutionOptions.ResultEncoding = string.Empty;
            mergeResolutionOptions.ComparisonMethod = string.Empty;

            MergeResult filteredMergeResult =
                MergeResultFilter.FilterChangedOnSourceAndDestination(
                    result, source_mount, luLocationsList, true);

            // The filtered result is what gets applied, while the unfiltered result is passed
            // alongside it. The method returns the status of the unfiltered result.
            applyMerge.ProcessMerges(
                mergeSource,
                filteredMergeResult,
                result,
                source_mount,
                new MergeSolvedFileConflicts(),
                null,
                prevMergeConflicterArray,
                mergeResolutionOptions);

            return result.ResultStatus;
        }

        /// <summary>
        /// Fills mergeSource from the workspace before computing the result. The same conflict
        /// array goes to both GetMergeResult and ProcessMerges. Returns the unfiltered result after
        /// it has been applied.
        /// </summary>
        public static MergeResult ApplyShelve(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeResolutionOptions mergeResolutionOptions)
        {
            MergeCmdImpl mergeCmdImpl = new MergeCmdImpl(null);
            MergeConflictArray changesConflictsFinder = new MergeConflictArray();

            MergeCmd.FillMergeSourceWithWorkspaceInfo(wkInfo, mergeSource, mount);

            MergeResult result = mergeCmdImpl.GetMergeResult(
                wkInfo,
                mergeSource,
                mount.Mount,
                changedTree,
                storeMergeProgress,
                null,
                changesConflictsFinder,
                null,
                null);

            AssertNoPendingDirectoryConflicts.Check(result);

            ApplyMerge applyMerge = BuildMerge.ApplyMergeImplForShelve(
                wkInfo, null, null);

            mergeCmdImpl.ProcessMerges(
                applyMerge,
                mergeSource,
                result,
                mount,
                changesConflictsFinder,
                mergeResolutionOptions,
                new List<string>());

            return result;
        }
    }
}
