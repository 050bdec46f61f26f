/*
 * Runs the console merge command: it checks options, turns the source, ancestor and destination
 * specs into a MergeSource, computes a MergeResult, and then previews it, applies it into the
 * workspace, or merges it straight into a repository branch or shelve. Execute is the main path,
 * and several early exits come first: marking a merge as completed, a server-side xlink merge-to,
 * and a direct merge-to when server-side merge is off. After those it checks pending changes,
 * computes the result, optionally resolves one conflict for a plugin, prints, resolves directory
 * conflicts interactively, and then calls either ProcessMerges or the merge-to file conflict
 * solver and ApplyMergeTo. All these steps share the mUserOptions field, which Execute reads from
 * the command line and ApplyShelve and ResolveConflictsAndProcessMerges reset to defaults.
 * NotifyMessage and NotifyRawMessage read its silent flag, but NotifyError does not, so errors can
 * be reported before the options are read.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Merge.MergeTo;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Serialization;

using Codice.Client.Cm.Commands.Merge;

using CmCommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Console command that keeps the parsed options in mUserOptions between steps. It also exposes
    /// ApplyShelve and ResolveConflictsAndProcessMerges so other callers can reuse the conflict
    /// resolution and apply steps with default options.
    /// </summary>
    internal class MergeCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Description, usage and help text are each looked up by key in the help localization
        /// resources.
        /// </summary>
        protected override string DoGetDescription()
        {
            return CmCommonCmHelpLocalization.GetString("CMD_DESCRIPTION_MERGE");
        }

        protected override string DoGetUsage()
        {
            return CmCommonCmHelpLocalization.GetString("CMD_USAGE_MERGE");
        }

        protected override string DoGetHelp()
        {
            return CmCommonCmHelpLocalization.GetString("CMD_HELP_MERGE");
        }

        /// <summary>
        /// Returns 1 for bad options, a missing or rejected source spec, an invalid shelve setup,
        /// or pending workspace changes when a merge is starting. Every path that completes returns
        /// 0, previews included. Failures further down are raised as CmClientException from the
        /// helpers.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            string errorMessage;

            // The accepted options are the merge options plus encoding, comparison and
            // machine-readable (see GetMergeOptions). On failure both the reason and the usage are
            // printed.
            if (!CheckCommandOptions.Check(cla, GetMergeOptions(), out errorMessage))
            {
                NotifyError(errorMessage);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // A null result from the option reader is treated as invalid usage.
            mUserOptions = MergeUserOptionsCla.Read(cla, GetXmlOutputConfig(cla));

            if (mUserOptions == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Plugin conflict resolution cannot be combined with an XML output configuration, so
            // that combination is rejected as bad usage.
            if (mUserOptions.bResolveConflictForPlugin &&
                mUserOptions.xmlConfig != null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            ReadMachineReadableOptions(cla);

            // The workspace path is resolved only when no destination is given, that is for a
            // workspace merge. A merge-to can run without a workspace, which is why wkInfo is
            // null-checked further down.
            bool bHasToResolveWkPath =
                string.IsNullOrEmpty(mUserOptions.destination);

            WorkspaceInfo wkInfo = GetCurrentWorkspace(bHasToResolveWkPath);

            // Only marks the workspace's stored merge progress as completed and exits, without
            // reading any source spec.
            if (mUserOptions.bSetCurrentMergeAsCompleted)
            {
                StoreMergeProgress.SetMergeInProgressAsCompleted(wkInfo, BuildMerge.ProgressForMerge(wkInfo));
                return 0;
            }

            RepositoryInfo repInfo = GetCurrentRepository();

            // The first positional argument is the source spec; the read count below detects
            // whether it was present.
            string userSourceSpec = cla.ReadArgument();

            if (cla.ArgumentReadCount() < 1)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // GetMergeSpec throws INVALID_MERGESPEC instead of returning null when the spec cannot
            // be resolved.
            RepObjectSpec sourceSpec = GetMergeSpec(userSourceSpec, repInfo, UnityOrgResolver);

            if (sourceSpec == null)
                return 1;

            // A MarkerSpec source always clears cherry-picking, whatever the user asked for.
            if (sourceSpec is MarkerSpec)
                mUserOptions.bCherryPicking = false;

            // Cherry-picking from a branch spec is turned into an interval cherry-pick.
            if (sourceSpec is Common.BranchSpec && mUserOptions.bCherryPicking)
                mUserOptions.bInterval = true;

            // A shelve source must pass IsValidShelveSpec, and it is then always merged as a
            // forced cherry-pick.
            if (sourceSpec is ShelveSpec)
            {
                if (!IsValidShelveSpec(mUserOptions))
                {
                    NotifyError(GetUsage(cla));
                    return 1;
                }

                // Shelves/ movedmatchings metadata will only be available in the server.
                mUserOptions.bCherryPicking = true;
                mUserOptions.bForced = true;
            }

            string argument;
            List<string> pathsToApply = new List<string>();

            // Every remaining positional argument is a path to restrict the apply step. The list
            // is only passed to ProcessMerges on the workspace merge path; merge-to ignores it.
            while ((argument = cla.ReadArgument()) != null)
            {
                pathsToApply.Add(argument);
            }

            // The workspace changes tree is computed only when a workspace is available; otherwise
            // null is passed on.
            TreeChangedNode changedTree = wkInfo == null ?
                null : CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo);

            MountPointWithPath mount;

            // Besides the MergeSource, this yields the mount. With a destination, that mount is a
            // root mount not loaded in any workspace; without one, it is the workspace mount for
            // the repository.
            MergeSource mergeSource = GetMergeSource(
                repInfo,
                wkInfo,
                userSourceSpec,
                sourceSpec,
                mUserOptions,
                UnityOrgResolver,
                out mount);

            MergeCmdImpl mergeCmdImpl = new MergeCmdImpl(this);

            // A server-side xlink resolution hands the whole merge-to to the server and skips every
            // local step below; a preview or a workspace merge goes on below.
            if (mUserOptions.bServerXlinkResolution && mUserOptions.bDoMerge &&
                !string.IsNullOrEmpty(mUserOptions.destination))
            {
                return mergeCmdImpl.ExecuteInternalServerSideMergeTo(
                    mergeSource, GetComment(cla));
            }

            StoreMergeProgress storeMergeProgress;
            ApplyMerge applyMerge;

            // A negative source changeset id selects the shelve-specific progress store and apply
            // object. For example, srcCsetId -12 takes the shelve branch, while 0 or any positive
            // id takes the regular merge one.
            if (mergeSource.srcCsetId < 0)
            {
                storeMergeProgress = BuildMerge.ProgressForShelve(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForShelveWithMergeProgress(wkInfo,
                    this, storeMergeProgress);
            }
            else
            {
                storeMergeProgress = BuildMerge.ProgressForMerge(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForRegularMergeWithMergeProgress(wkInfo,
                    this, storeMergeProgress);
            }

            // A merge-to with server-side merge disabled is applied directly and reports the one
            // created changeset; no conflict resolution or contributor printing runs on this path.
            // A merge-to into a shelve goes on below, where the created shelve is reported.
            if (!ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled() &&
                !string.IsNullOrEmpty(mUserOptions.destination) &&
                mUserOptions.bDoMerge && !mUserOptions.bCreateShelve)
            {
                // With server-side merge disabled and no shelve requested, the merge-to is applied
                // directly and exactly one created changeset id is reported.
                MergeToResult mergeToResult = applyMerge.MergeTo(
                    mergeSource, GetComment(cla));

                PrintOperations(mergeSource, mergeToResult.MergeResult, mount);

                NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CHANGESET_CREATED),
                        mergeToResult.CreatedChangesetId),
                    "CHANGESET",
                    mergeToResult.CreatedChangesetId);

                return 0;
            }

            // Loads conflicts solved in earlier runs from the solved-conflicts file named in the
            // options.
            MergeConflictArray mergeSolvedConflicts = GetSolvedConflicts();

            // Decides from the stored progress, the mount, the source and the already solved
            // conflicts whether this run begins a new merge.
            bool bIsStartingMerge = MergeCmdImpl.IsStartingMerge(
                storeMergeProgress, mount.Mount, mergeSource, mergeSolvedConflicts);

            // When the client config forbids merging with pending changes, a workspace merge that
            // is starting (no destination) refuses to run if the workspace has any local changes.
            // The status listing is shown unless silent mode is on.
            if (bIsStartingMerge &&
                !ClientConfig.Get().MergeWithPendingChanges() &&
                (string.IsNullOrEmpty(mUserOptions.destination)))
            {
                WorkspaceStatusResult wkStatus = GetWorkspaceStatus(wkInfo);

                if (wkStatus.Changes.Count > 0)
                {
                    NotifyError(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ERROR_WORKSPACE_CHANGES_MERGE));

                    if (!mUserOptions.bSilent)
                        PrintWorkspaceStatus(wkInfo, wkStatus, this);

                    return 1;
                }
            }

            // Marks the source so the merge is treated as the start of a new operation.
            if (bIsStartingMerge)
                mergeSource.mergeOptions |= MergeOptions.StartingMergeOperation;

            MergeResult mergeResult = mergeCmdImpl.GetMergeResult(
                wkInfo, mergeSource, mount.Mount,
                changedTree, storeMergeProgress,
                null, mergeSolvedConflicts,
                mUserOptions.mergeResultFile,
                mUserOptions.solvedConflictsFile);

            // The totals are skipped in no-total mode and, inside PrintMergeStatus, in silent
            // mode.
            if (!mUserOptions.bNoTotalMode)
                PrintMergeStatus(mergeResult);

            // If the result status is not valid for going on, nothing is applied and the command
            // still returns 0, after printing contributors if they were requested.
            if (!IsValidMergeResultStatus.Check(mergeResult))
            {
                if (mUserOptions.bPrintContributors)
                    PrintContributors(mergeSource, mergeResult);

                return 0;
            }

            // Plugin mode resolves only the conflict named in the options and saves it; the check
            // below then exits before anything is applied.
            if (mUserOptions.bResolveConflictForPlugin)
            {
                mergeResult = ResolveConflictForPlugin(
                    wkInfo,
                    mergeCmdImpl,
                    mergeSource,
                    mergeResult,
                    mount.Mount,
                    changedTree,
                    storeMergeProgress,
                    mergeSolvedConflicts,
                    mUserOptions.mergeResultFile,
                    mUserOptions.solvedConflictsFile);
            }

            if (mUserOptions.bPrintContributors)
                PrintContributors(mergeSource, mergeResult);

            if (mUserOptions.bPrintOps)
                PrintOperations(mergeSource, mergeResult, mount);

            // A preview (bDoMerge false) or a plugin resolution stops here after printing, with
            // the workspace untouched.
            if (!mUserOptions.bDoMerge ||
                mUserOptions.bResolveConflictForPlugin)
            {
                return 0;
            }

            // Unless disabled, directory conflicts are solved here, automatically or with the
            // console, and the solved set is saved to the option files.
            if (!mUserOptions.bIsInteractiveDirectoryConflictsResolutionDisabled)
            {
                mergeResult = InteractiveDirectoryConflictResolution(
                    wkInfo,
                    mergeSource,
                    mergeResult,
                    mount,
                    changedTree,
                    storeMergeProgress,
                    mergeSolvedConflicts,
                    null,
                    mUserOptions.mergeResultFile,
                    mUserOptions.solvedConflictsFile);
            }

            // Both apply paths below run only after this check that no directory conflict is still
            // pending.
            AssertNoPendingDirectoryConflicts.Check(mergeResult);

            MergeResolutionOptions resolutionOptions = GetMergeResolutionOptions(cla);

            if (string.IsNullOrEmpty(mUserOptions.destination))
            {
                // This case takes a wksp merge.
                mergeCmdImpl.ProcessMerges(
                    applyMerge, mergeSource, mergeResult, mount, mergeSolvedConflicts, resolutionOptions, pathsToApply);

                return 0;
            }

            // For a merge-to, all file conflicts must be solved without a workspace, and the
            // solved contents are collected in solvedFileConflicts. The type checker accepts added
            // symlinks.
            MergeSolvedFileConflicts solvedFileConflicts = new MergeSolvedFileConflicts();

            if (!MergeToFileConflictResolver.TrySolveMergeToFileConflicts(
                    mergeSource, mergeResult,
                    resolutionOptions,
                    solvedFileConflicts,
                    null,
                    new MergeToFileTypeChecker(wkInfo, acceptAddedSymlink: true),
                    null))
            {
                // If not every conflict could be solved, the local data kept for the partly solved
                // conflicts is deleted before the error is thrown.
                MergeToFileConflictCleaner.DeleteMergeToFileConflictsLocalData(
                    solvedFileConflicts);

                throw new CmClientException("MERGE_TO_PENDING_FILE_CONFLICTS");
            }

            // Creates the resulting changesets, or a shelve when one was requested. It returns
            // them along with the merges still needed in other mounts, which are only reported,
            // not run.
            ClientMergeToResult result = MergeToApplier.ApplyMergeTo(
                mergeSource,
                mergeResult,
                mergeSolvedConflicts,
                GetComment(cla),
                solvedFileConflicts,
                CmConnection.Get().GetOperationsHandler());

            PrintCreatedChangesets(result.CreatedCsets, mUserOptions.bCreateShelve);
            PrintNeededMerges(result.NeededMerges);
            return 0;
        }

        /// <summary>
        /// A shelve source accepts no ancestor and cannot itself produce a shelve. Beyond that, it
        /// is valid only with server-side xlink resolution or with server-side merge enabled in the
        /// client config.
        /// </summary>
        static bool IsValidShelveSpec(MergeUserOptions userOptions)
        {
            if (!string.IsNullOrEmpty(userOptions.ancestor))
                return false;

            if (userOptions.bCreateShelve)
                return false;

            if (userOptions.bServerXlinkResolution)
                return true;

            return ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled();
        }

        /// <summary>
        /// For each needed merge, prints one localized line and raw fields in this order: source
        /// changeset, destination branch, repository and display server.
        /// </summary>
        void PrintNeededMerges(List<ClientMergeToResult.MergeInfo> neededMerges)
        {
            foreach (ClientMergeToResult.MergeInfo neededMerge in neededMerges)
            {
                NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MERGE_NEEDED),
                        neededMerge.DestinationBranchInfo.Name,
                        neededMerge.Mount.RepSpec.Name,
                        ResolveServer.ToDisplayString(neededMerge.Mount.RepSpec.Server),
                        neededMerge.Mount.MountPath,
                        neededMerge.SourceChangesetId),
                    "MERGE_NEEDED",
                    neededMerge.SourceChangesetId,
                    neededMerge.DestinationBranchInfo.Name,
                    neededMerge.Mount.RepSpec.Name,
                    ResolveServer.ToDisplayString(neededMerge.Mount.RepSpec.Server));
            }
        }

        /// <summary>
        /// Prints nothing for an empty list. Specs are joined with commas in machine-readable mode
        /// and with new lines otherwise; for example, two changesets give "cs:…,cs:…" as one line.
        /// </summary>
        void PrintCreatedChangesets(
            List<ClientMergeToResult.CreatedCsInfo> createdCsets,
            bool bIsShelveResult)
        {
            if (createdCsets.Count == 0)
                return;

            string[] createdCsetSpecs = GetCreatedCsetSpecs(
                createdCsets, bIsShelveResult);

            string createdCsSpecString = string.Join(
                mbMachineReadable ?
                    "," :
                    System.Environment.NewLine,
                createdCsetSpecs);

            if (bIsShelveResult)
            {
                NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SHELVE_CREATED),
                        createdCsSpecString),
                    "SHELVE",
                    createdCsSpecString);

                return;
            }

            NotifyRawMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CHANGESET_CREATED),
                    createdCsSpecString),
                "CHANGESET",
                createdCsSpecString);
        }

        /// <summary>
        /// Builds one spec string per created item, in the same order as the list. A shelve id is
        /// printed through Math.Abs, so ChangesetId -7 becomes "sh:7@repo@server (mount:'/')". A
        /// changeset also includes its destination branch, as in "cs:15@main@repo@server
        /// (mount:'/')".
        /// </summary>
        static string[] GetCreatedCsetSpecs(
            List<ClientMergeToResult.CreatedCsInfo> createdCsets,
            bool bIsShelveResult)
        {
            string[] result = new string[createdCsets.Count];

            for (int i = 0; i < createdCsets.Count; i++)
            {
                ClientMergeToResult.CreatedCsInfo createdCsInfo = createdCsets[i];

                if (bIsShelveResult)
                {
                    result[i] = string.Format(
                        "sh:{0}@{1}@{2} (mount:'{3}')",
                        System.Math.Abs(createdCsInfo.ChangesetId),
                        createdCsInfo.Mount.RepSpec.Name,
                        ResolveServer.ToDisplayString(createdCsInfo.Mount.RepSpec.Server),
                        createdCsInfo.Mount.MountPath);

                    continue;
                }

                result[i] = string.Format(
                    "cs:{0}@{1}@{2}@{3} (mount:'{4}')",
                    createdCsInfo.ChangesetId,
                    createdCsInfo.DestinationBranchInfo.Name,
                    createdCsInfo.Mount.RepSpec.Name,
                    ResolveServer.ToDisplayString(createdCsInfo.Mount.RepSpec.Server),
                    createdCsInfo.Mount.MountPath);
            }

            return result;
        }

        /// <summary>
        /// Built from the resolution type, contributor, promoted-check and
        /// interactive-file-resolution options; encoding and comparison method are then read from
        /// the command line.
        /// </summary>
        MergeResolutionOptions GetMergeResolutionOptions(
            CommandLineArguments cla)
        {
            MergeResolutionOptions result = new MergeResolutionOptions(
                mUserOptions.mergeResolutionType,
                mUserOptions.contributor,
                mUserOptions.bSkipPromotedCheck,
                mUserOptions.bInteractiveFileConflictsResolutionDisabled);

            KnownCommandOptions.MergeEncoding.Read(result, cla);
            result.ComparisonMethod = KnownCommandOptions.MergeComparison.Read(cla);

            return result;
        }

        /// <summary>
        /// Applies a shelve to a workspace using the same steps as Execute, but with default
        /// options. mUserOptions is reset first because GetSolvedConflicts, the printers and the
        /// notify overrides all read it. The paths filter the conflicts both before printing and
        /// during interactive resolution, and bPreviewOnly returns before anything is applied.
        /// </summary>
        internal void ApplyShelve(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeResolutionOptions resolutionOptions,
            bool bPreviewOnly,
            List<string> pathsToApply)
        {
            mUserOptions = new MergeUserOptions();

            MergeConflictArray mergeSolvedConflicts = GetSolvedConflicts();
            FillMergeSourceWithWorkspaceInfo(wkInfo, mergeSource, mount);

            ApplyMerge applyMerge = BuildMerge.ApplyMergeImplForShelve(
                wkInfo, this, null);

            MergeCmdImpl mergeCmdImpl = new MergeCmdImpl(this);

            MergeResult mergeResult = mergeCmdImpl.GetMergeResult(
              wkInfo, mergeSource, mount.Mount,
              changedTree, storeMergeProgress,
              null, mergeSolvedConflicts, null, null);

            // Restricts the computed conflicts to the requested paths before anything is printed.
            FilterShelveToApply.Filter(
                mount, mergeResult.ResultConflicts, pathsToApply);

            PrintOperations(mergeSource, mergeResult, mount);

            // Kept so that operations are printed again only if the interactive step solved
            // something. For example, a count of 2 that becomes 3 triggers a reprint.
            int solvedConflictsCount = mergeSolvedConflicts.Count;

            InteractiveDirConflictsResolver.IFilterMergeResult filter =
                new FilterShelveToApplyByPath(pathsToApply);

            mergeResult = InteractiveDirectoryConflictResolution(
              wkInfo,
              mergeSource,
              mergeResult,
              mount,
              changedTree,
              storeMergeProgress,
              mergeSolvedConflicts,
              filter,
              null,
              null);

            if (solvedConflictsCount != mergeSolvedConflicts.Count)
                PrintOperations(mergeSource, mergeResult, mount);

            if (bPreviewOnly)
                return;

            AssertNoPendingDirectoryConflicts.Check(mergeResult);

            // Paths were already filtered above, so an empty path list goes to ProcessMerges.
            mergeCmdImpl.ProcessMerges(
              applyMerge, mergeSource, mergeResult, mount, mergeSolvedConflicts, resolutionOptions, new List<string>());
        }

        /// <summary>
        /// Resets the options to defaults, resolves directory conflicts starting from an empty
        /// solved set, and applies the result with ProcessMerges, passing a null path list. The
        /// given result and solved set are saved to the two file names supplied by the caller.
        /// </summary>
        internal void ResolveConflictsAndProcessMerges(
            WorkspaceInfo wkInfo,
            MergeCmdImpl mergeCmdImpl,
            ApplyMerge applyMerge,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeResolutionOptions resolutionOptions,
            string mergeResultFile,
            string solvedConflictsFile)
        {
            mUserOptions = new MergeUserOptions();

            MergeConflictArray mergeSolvedConflicts = new MergeConflictArray();

            mergeResult = InteractiveDirectoryConflictResolution(
              wkInfo,
              mergeSource,
              mergeResult,
              mount,
              changedTree,
              storeMergeProgress,
              mergeSolvedConflicts,
              null,
              mergeResultFile,
              solvedConflictsFile);

            mergeCmdImpl.ProcessMerges(
              applyMerge, mergeSource, mergeResult, mount, mergeSolvedConflicts, resolutionOptions, null);
        }

        /// <summary>
        /// Resolves only the conflict selected in the options, using the chosen resolution option
        /// and info. It then saves the new result and the solved set to the given files so a later
        /// run can continue from them.
        /// </summary>
        MergeResult ResolveConflictForPlugin(
            WorkspaceInfo wkInfo,
            MergeCmdImpl mergeCmdImpl,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            string mergeResultFile,
            string solvedConflictsFile)
        {
            MergeResult result = DirConflictResolver.ResolveConflict(
                wkInfo,
                mergeCmdImpl,
                mergeSource,
                mergeResult,
                mount,
                changedTree,
                storeMergeProgress,
                null,
                solvedConflicts,
                mUserOptions.ConflictToResolve,
                mUserOptions.ResolutionOption,
                mUserOptions.ResolutionInfo);

            MergeCmdImpl.SaveSolvedConflict(
                result,
                solvedConflicts,
                mergeResultFile, solvedConflictsFile);

            return result;
        }

        /// <summary>
        /// Passes the solved-conflicts file from the options, or null when no options have been
        /// read yet.
        /// </summary>
        public MergeConflictArray GetSolvedConflicts()
        {
            return MergeCmdImpl.GetSolvedConflicts(
                mUserOptions == null ? null : mUserOptions.solvedConflictsFile);
        }

        /// <summary>
        /// Builds a resolver from the options' automatic-resolution settings, the console reader
        /// and an optional filter (null means no filtering). It then saves the resolved result and
        /// solved set to the given files, either of which may be null, as from ApplyShelve.
        /// </summary>
        MergeResult InteractiveDirectoryConflictResolution(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            InteractiveDirConflictsResolver.IFilterMergeResult filter,
            string mergeResultFile,
            string solvedConflictsFile)
        {
            AutomaticConflictConfigurator autConfigurator =
                new AutomaticConflictConfigurator(
                    mUserOptions.AutomaticConflictResolution);

            InteractiveDirConflictsResolver resolver = new InteractiveDirConflictsResolver(
                wkInfo,
                this,
                GetConsoleReader(),
                storeMergeProgress,
                autConfigurator,
                filter);

            MergeResult result = resolver.ResolveConflicts(
                mergeSource, mergeResult, mount, solvedConflicts, changedTree, null);

            MergeCmdImpl.SaveSolvedConflict(
                result,
                solvedConflicts,
                mergeResultFile,
                solvedConflictsFile);

            return result;
        }

        /// <summary>
        /// The ancestor and destination, when they name a repository, must name the source's
        /// repository; otherwise MUST_BE_ON_SAME_REP is thrown with the two specs involved. The out
        /// mount depends on whether a destination was resolved.
        /// </summary>
        public static MergeSource GetMergeSource(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string userSourceSpec,
            RepObjectSpec sourceSpec,
            MergeUserOptions userOptions,
            IUnityOrgResolver unityOrgResolver,
            out MountPointWithPath mount)
        {
            ChangesetSpec ancestorSpec = MergeSpecResolver.GetAncestorSpec(
                userOptions.ancestor,
                repInfo,
                unityOrgResolver);

            if (ancestorSpec != null &&
                ancestorSpec.repSpec != null &&
                !ancestorSpec.repSpec.Equals(sourceSpec.repSpec))
            {
                throw new CmClientException("MUST_BE_ON_SAME_REP", userSourceSpec, userOptions.ancestor);
            }

            // When merging, the destination is resolved as a merge-to target; for a preview it is
            // resolved like a source spec against the current repository.
            RepObjectSpec destSpec = userOptions.bDoMerge
                ? MergeSpecResolver.GetDestinationSpec(userOptions.destination, repInfo, unityOrgResolver)
                : MergeSpecResolver.ResolveMergeSourceSpec(userOptions.destination, repInfo.GetRepSpec(), unityOrgResolver);

            if (destSpec != null &&
                destSpec.repSpec != null &&
                !destSpec.repSpec.Equals(sourceSpec.repSpec))
            {
                throw new CmClientException("MUST_BE_ON_SAME_REP", userSourceSpec, userOptions.destination);
            }

            MergeSource result = MergeSourceBuilder.BuildMergeSource(
                repInfo,
                ancestorSpec,
                sourceSpec,
                destSpec,
                BuildMergeParameters(userOptions));

            // Server-side xlink resolution is carried to the server as a merge option flag.
            if (userOptions.bServerXlinkResolution)
                result.mergeOptions |= MergeOptions.ResolveXlinks;

            // A merge-to target needs no workspace, so a root mount that is not loaded anywhere is
            // used and dstCsetId is not filled from the workspace.
            if (destSpec != null)
            {
                mount = MountPointWithPath.BuildNotLoadedRootMountPoint(
                    result.repInfo);

                return result;
            }

            // Without a destination, the mount comes from the workspace (optionally at the given
            // mount path), and the destination becomes the changeset loaded there.
            mount = GetMountPointForRep.Get(
                wkInfo,
                result.repInfo,
                userOptions.MountCmPath,
                CmConnection.Get().GetWorkspaceTreeHandler());

            FillMergeSourceWithWorkspaceInfo(wkInfo, result, mount);

            return result;
        }

        /// <summary>
        /// Sets the merge destination to the changeset loaded at the mount in the workspace. Used
        /// both for workspace merges and for applying shelves.
        /// </summary>
        public static void FillMergeSourceWithWorkspaceInfo(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount)
        {
            IWorkspaceTreeHandler workspaceTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            mergeSource.dstCsetId = workspaceTreeHandler.GetLoadedChangeset(wkInfo, mount);
        }

        /// <summary>
        /// Copies the user's merge flags and strategy one-to-one into the parameters the
        /// MergeSource is built from.
        /// </summary>
        static MergeParameters BuildMergeParameters(MergeUserOptions userOptions)
        {
            return new MergeParameters()
            {
                CherryPicking = userOptions.bCherryPicking,
                Subtractive = userOptions.bSubtractive,
                Forced = userOptions.bForced,
                Strategy = userOptions.strategy,
                Interval = userOptions.bInterval,
                CreateShelve = userOptions.bCreateShelve,
                EnsureNoDstChanges = userOptions.bEnsureNoDstChanges
            };
        }

        /// <summary>
        /// Contributors and the status totals are suppressed in silent mode; operations are printed
        /// through the XML config whether or not silent mode is on.
        /// </summary>
        void PrintContributors(
            MergeSource source,
            MergeResult merges)
        {
            if (mUserOptions.bSilent)
                return;

            MergePrinter printer = new MergePrinter(this);

            printer.PrintContributors(source, merges);
        }

        internal void PrintOperations(
            MergeSource source,
            MergeResult merges,
            MountPointWithPath mount)
        {
            MergePrinter printer = new MergePrinter(this);

            printer.PrintOperations(source, merges, mount, mUserOptions.xmlConfig);
        }

        void PrintMergeStatus(MergeResult merges)
        {
            if (mUserOptions.bSilent)
                return;

            MergePrinter printer = new MergePrinter(this);

            printer.PrintStatus(merges);
        }

        /// <summary>
        /// Silent mode drops all messages, and machine-readable mode drops any message not flagged
        /// as machine-readable.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            if (mUserOptions.bSilent)
                return;

            if (mbMachineReadable && !isMachineReadable)
                return;

            base.NotifyMessage(msg, isMachineReadable);
        }

        /// <summary>
        /// Raw messages, which carry the created changeset and shelve output, are dropped only in
        /// silent mode.
        /// </summary>
        public override void NotifyRawMessage(string msg,
            params object[] rawFields)
        {
            if (mUserOptions.bSilent)
                return;

            base.NotifyRawMessage(msg, rawFields);
        }

        /// <summary>
        /// Errors ignore silent mode and are filtered only by the machine-readable flag.
        /// </summary>
        public override void NotifyError(string msg, bool isMachineReadable)
        {
            if (mbMachineReadable && !isMachineReadable)
                return;

            base.NotifyError(msg, isMachineReadable);
        }

        /// <summary>
        /// Starts from the merge option list and adds the encoding, comparison and machine-readable
        /// options that this command also reads.
        /// </summary>
        static IList<string> GetMergeOptions()
        {
            List<string> result = MergeUserOptionsCla.GetOptions();
            KnownCommandOptions.MergeEncoding.Add(result);
            KnownCommandOptions.MergeComparison.Add(result);
            KnownCommandOptions.MachineReadable.Add(result);
            return result;
        }

        /// <summary>
        /// Resolves the spec against the current repository when there is one. Without a current
        /// repository, the spec must name its own repository, or INVALID_MERGESPEC is thrown.
        /// </summary>
        RepObjectSpec GetMergeSpec(
            string userSourceSpec,
            RepositoryInfo repInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            RepObjectSpec result = MergeSpecResolver.ResolveMergeSourceSpec(
                userSourceSpec,
                repInfo == null ? null : repInfo.GetRepSpec(),
                unityOrgResolver);

            if (result == null)
                throw new CmClientException("INVALID_MERGESPEC", userSourceSpec);

            if (repInfo == null && result.repSpec == null)
                throw new CmClientException("INVALID_MERGESPEC", userSourceSpec);

            return result;
        }

        /// <summary>
        /// Used by the pending-changes check before starting a merge; it looks for local changes,
        /// local moves and changes inside subtrees.
        /// </summary>
        public static WorkspaceStatusResult GetWorkspaceStatus(WorkspaceInfo wkInfo)
        {
            WorkspaceStatusOptions options =
                WorkspaceStatusOptions.HasToCheckLocalChanges |
                WorkspaceStatusOptions.HasToCheckLocalMoved |
                WorkspaceStatusOptions.HasToCheckLocalChangesInSubtree;

            WorkspaceStatusCmdImpl basecmd = new WorkspaceStatusCmdImpl(null);

            return basecmd.GetChanges(
                wkInfo, options, GetDefaultMovedMatchingOptions());
        }

        /// <summary>
        /// Allows up to 0.2 changes per unit when matching moves, that is 20%. Binary files match
        /// only with the same extension, while text files may match across extensions.
        /// </summary>
        static MovedMatchingOptions GetDefaultMovedMatchingOptions()
        {
            return new MovedMatchingOptions
            {
                AllowedChangesPerUnit = 0.2,

                bBinMatchingOnlySameExtension = true,
                bTxtMatchingOnlySameExtension = false,
            };
        }

        /// <summary>
        /// Prints the status with legacy headers and workspace-root-relative paths, in the long
        /// format and never as machine-readable output.
        /// </summary>
        static void PrintWorkspaceStatus(
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            ICmdNotifier cmdNotifier)
        {
            WorkspaceStatusOutput output = new WorkspaceStatusOutput();

            output.SetStatusResult(status);

            IWorkspaceStatusPrinter printer = GetDefaultStatusPrinter(
                wkInfo.ClientPath, cmdNotifier);

            printer.PrintOutput(output);
        }

        static IWorkspaceStatusPrinter GetDefaultStatusPrinter(
            string wkPathToResolve,
            ICmdNotifier cmdNotifier)
        {
            WorkspaceStatusPrinterParams printParam = new WorkspaceStatusPrinterParams();
            printParam.IsMachineReadable = false;
            printParam.HasToPrintHeadersInLegacyFormat = true;
            printParam.IsShortOutputFormat = false;
            printParam.HasToForcePrintWkRootRelativePaths = true;
            printParam.CheckedForChanged = true;

            return new WorkspaceStatusPrinter(
                wkPathToResolve,
                printParam,
                cmdNotifier);
        }

        /// <summary>
        /// Adapts FilterShelveToApply to the interactive resolver so its results are filtered by
        /// the same path list.
        /// </summary>
        class FilterShelveToApplyByPath : InteractiveDirConflictsResolver.IFilterMergeResult
        {
            readonly List<string> mPaths;

            internal FilterShelveToApplyByPath(List<string> paths)
            {
                mPaths = paths;
            }

            void InteractiveDirConflictsResolver.IFilterMergeResult.Filter
                (MountPointWithPath mount, MergeResult mergeResult)
            {
                FilterShelveToApply.Filter(mount, mergeResult.ResultConflicts, mPaths);
            }
        }

        /// <summary>
        /// Options for the current run, assigned by Execute or reset to defaults by ApplyShelve and
        /// ResolveConflictsAndProcessMerges.
        /// </summary>
        MergeUserOptions mUserOptions;
    }
}
