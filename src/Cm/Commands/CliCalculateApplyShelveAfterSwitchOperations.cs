/*
 * Works out, and later performs, the merge that brings a shelve's changes into a workspace after a
 * switch. CalculateApplyShelve turns the shelve into a merge source and finds the repository's
 * mount point in the workspace. It then computes a merge result against the workspace changes tree
 * without touching any file. The returned ApplyShelveAfterSwitchOperations keeps these pieces, so
 * HasConflicts, ApplyShelve and PrintConflicts all work from that one computed result.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Cm.Commands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Works out, after a switch, how the shelve that carries the pending changes applies to the
    /// new workspace contents.
    /// </summary>
    internal sealed class CliCalculateApplyShelveAfterSwitchOperations :
        ICalculateApplyShelveAfterSwitchOperations
    {
        internal CliCalculateApplyShelveAfterSwitchOperations(
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier,
            IConsoleReader reader)
        {
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
            mReader = reader;
        }

        IApplyShelveAfterSwitchOperations ICalculateApplyShelveAfterSwitchOperations.CalculateApplyShelve(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, long shelvesetId)
        {
            MergeSource mergeSource = GetMergeSourceFromShelve.Get(
                repInfo, GetShelveInfoFromShelvesetId.Get(repInfo, shelvesetId));

            MountPointWithPath mount = GetMountPointForRep.Get(
                wkInfo, repInfo, null, CmConnection.Get().GetWorkspaceTreeHandler());

            // The merge source is filled with the workspace and mount data before GetMergeResult
            // uses it.
            MergeCmd.FillMergeSourceWithWorkspaceInfo(wkInfo, mergeSource, mount);

            MergeCmdImpl mergeCmdImpl = new MergeCmdImpl(mNotifier);

            // Only the result is computed here, with a new empty conflict array. Nothing is
            // applied until ApplyShelve is called.
            MergeResult mergeResult = mergeCmdImpl.GetMergeResult(
                wkInfo, mergeSource, mount.Mount,
                CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo),
                BuildMerge.ProgressForShelve(wkInfo),
                null, new MergeConflictArray(), null, null);

            return new ApplyShelveAfterSwitchOperations(
                wkInfo, mergeCmdImpl, mergeSource, mergeResult, mount, mNotifier);
        }

        sealed class ApplyShelveAfterSwitchOperations : IApplyShelveAfterSwitchOperations
        {
            internal ApplyShelveAfterSwitchOperations(
                WorkspaceInfo wkInfo,
                MergeCmdImpl mergeCmdImpl,
                MergeSource mergeSource,
                MergeResult mergeResult,
                MountPointWithPath mount,
                ICmdNotifier notifier)
            {
                mWkInfo = wkInfo;
                mMergeCmdImpl = mergeCmdImpl;
                mMergeSource = mergeSource;
                mMergeResult = mergeResult;
                mMount = mount;
                mNotifier = notifier;
            }

            bool IApplyShelveAfterSwitchOperations.HasConflicts
            {
                get
                {
                    // Either file conflicts or unsolved directory conflicts are enough; only a
                    // result with neither reports false.
                    return mMergeResult.ResultConflicts.FileConflicts.Count > 0 ||
                        mMergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts().Count > 0;
                }
            }

            // Conflicts take the shelve's side, as a shelve apply does.
            void IApplyShelveAfterSwitchOperations.ApplyShelve()
            {
                // This check runs before ProcessMerges, so the merge starts only after it passes.
                AssertNoPendingDirectoryConflicts.Check(mMergeResult);

                // The stored merge source, result and mount are reused, so what is applied matches
                // what HasConflicts and PrintConflicts reported. The resolution passed is "forced"
                // with OnlyFromSource.
                mMergeCmdImpl.ProcessMerges(
                    BuildMerge.ApplyMergeImplForShelve(mWkInfo, mNotifier, null),
                    mMergeSource, mMergeResult, mMount, new MergeConflictArray(),
                    new MergeResolutionOptions("forced", MergeContributorType.OnlyFromSource, false, false),
                    new List<string>());
            }

            void IApplyShelveAfterSwitchOperations.PrintConflicts()
            {
                // Prints the operations of the computed merge without applying any of them.
                new MergePrinter(mNotifier).PrintOperations(mMergeSource, mMergeResult, mMount, null);
            }

            readonly WorkspaceInfo mWkInfo;
            readonly MergeCmdImpl mMergeCmdImpl;
            readonly MergeSource mMergeSource;
            readonly MergeResult mMergeResult;
            readonly MountPointWithPath mMount;
            readonly ICmdNotifier mNotifier;
        }

        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mNotifier;
        readonly IConsoleReader mReader;
    }
}
