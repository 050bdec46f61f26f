/*
 * Runs an incoming-changes merge into a workspace from the console. It first applies the
 * workspace's local changes in memory and calculates the merge against that tree. It then asks the
 * user, one by one, about unsolved directory conflicts, recalculating the merge whenever a
 * resolution changes it. Finally it applies, for real, only the local changes that the final
 * result touches, then processes the merge. IncomingChangesCmd drives this sequence, and
 * InteractiveDirConflictsResolver owns the question loop. One StoreMergeProgress, the in-memory
 * changed tree and the solvedConflicts array are shared by every step, from the first calculation
 * to the final processing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Merge;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Merge.IncomingChanges;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.Cm.Commands.Merge
{
    /// <summary>
    /// Entry points for the incoming-changes command. They can start from two changeset ids or from
    /// a ready-made merge source.
    /// </summary>
    internal static class IncomingChangesCmd
    {
        //Needs to be public as its referenced by systemactions
        public static void RunFromCsets(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            long srcCset,
            long dstCset,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            MergeResolutionOptions mergeOptions)
        {
            // The merge source carries both changeset ids plus the repository info resolved from
            // the mount.
            MergeSource mergeSource = BuildMergeSourceFromCsets(
                mount.Mount, srcCset, dstCset);

            // Passes true, so FindMerge never rejects a result for having conflicts that need the
            // user.
            RunFromMergeSource(wkInfo, mount, mergeSource,
                cmdNotifier, cmdReader, mergeOptions, true);
        }

        /// <summary>
        /// Calculates, resolves and applies an incoming merge in a fixed order. The in-memory local
        /// changes must exist before FindMerge, and directory conflicts must be settled before the
        /// involved local changes are worked out, because that calculation reads the final merge
        /// result.
        /// </summary>
        internal static void RunFromMergeSource(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            MergeResolutionOptions mergeOptions,
            bool bAllowInteractiveConflicts)
        {
            // This single progress store is handed to FindMerge, the conflict resolver and the
            // final apply step, so all three report into the same place.
            StoreMergeProgress mergeProgress = BuildMerge.
                ProgressForIncomingChanges(wkInfo);

            ICloakedRulesLoader cloakedRulesLoader = new CloakedRulesLoader(
                GlobalConfig.Instance,
                wkInfo.ClientPath,
                true);

            // Runs before any merge calculation; if it throws, nothing below is calculated or
            // applied.
            CheckCloakedChanges.Check(wkInfo);

            MovedMatchingOptions movedMatchingOptions =
                DefaultMovedMatchingOptions.Build();

            // The local changes are applied only in memory here. ChangedTree is the workspace tree
            // as the merge sees it, and the same tree is reused for every later recalculation.
            ApplyWorkspaceLocalChanges.ResultForFindMerge applyLocalChanges =
                ApplyWorkspaceLocalChanges.ApplyInMemoryForFindMerge(
                    wkInfo, movedMatchingOptions);

            MergeResult mergeResult = FindMerge(
                wkInfo,
                mount,
                mergeSource,
                applyLocalChanges.ChangedTree,
                mergeProgress,
                cloakedRulesLoader,
                bAllowInteractiveConflicts);

            // A null result means the status check in FindMerge failed, so the command ends
            // without applying anything and without an error.
            if (mergeResult == null)
                return;

            // Starts empty. The resolver appends each conflict it resolves, and the array then
            // goes to ProcessIncomingChanges.
            MergeConflictArray solvedConflicts = new MergeConflictArray();

            // The returned result can differ from the one passed in, because each resolution that
            // changes the merge triggers a full recalculation.
            mergeResult = SolvedDirectoryConflicts(
                wkInfo,
                mount,
                mergeSource,
                mergeResult,
                solvedConflicts,
                applyLocalChanges.ChangedTree,
                mergeProgress,
                cloakedRulesLoader,
                cmdNotifier,
                cmdReader);

            // Only the local changes that overlap the final merge result are applied to the
            // workspace for real.
            List<ChangeInfo> workspaceChangesInvolvedInMerge =
                CalculateLocalChangesInvolvedInMerge.Calculate(
                    applyLocalChanges.AppliedChanges, mergeResult);

            ApplyWorkspaceLocalChanges.ApplyForProcessMerge(
                wkInfo, workspaceChangesInvolvedInMerge, movedMatchingOptions);

            // Progress goes through the nested ProgressNotifier, so only progress texts reach the
            // command notifier.
            BuildMerge
                .ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
                    wkInfo,
                    mergeProgress,
                    new ProgressNotifier(cmdNotifier))
                .ProcessIncomingChanges(
                    mergeSource,
                    null,
                    mergeResult,
                    mount,
                    new MergeSolvedFileConflicts(),
                    null,
                    solvedConflicts,
                    mergeOptions
                );
        }

        /// <summary>
        /// Checks run in this order: interactive conflicts first, then null, then status.
        /// HasInteractiveConflicts returns false for null, so a null result reaches the second
        /// check and throws INCOMING_CHANGES_CANNOT_CALCULATE_MERGE. An invalid status returns null
        /// rather than throwing.
        /// </summary>
        public static MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            bool bAllowInteractiveConflicts)
        {
            MergeResult mergeResult = Codice.Client.BaseCommands.Merge.FindMerge.Find(
                wkInfo,
                mergeSource,
                mount.Mount,
                changedTree,
                mergeProgress,
                true,
                CmConnection.Get().GetOperationsHandler(),
                CmConnection.Get().GetWorkspaceTreeHandler(),
                cloakedRulesLoader);

            // When interactive conflicts are not allowed, any directory, read-only xlink or file
            // conflict aborts the command. This includes conflicts nested inside writable xlinks.
            if (!bAllowInteractiveConflicts &&
                HasInteractiveConflicts(mergeResult))
                throw new CmClientException("INCOMING_CHANGES_DONT_MERGE");

            if (mergeResult == null)
                throw new CmClientException("INCOMING_CHANGES_CANNOT_CALCULATE_MERGE");

            if (!IsValidMergeResultStatus.Check(mergeResult))
            {
                return null;
            }

            return mergeResult;
        }

        /// <summary>
        /// Resolution options with no contributor type, a null first argument and both flags false.
        /// </summary>
        internal static MergeResolutionOptions BuildDefaultResolutionOptions()
        {
            return new MergeResolutionOptions(
                null,
                MergeContributorType.None,
                false,
                false);
        }

        /// <summary>
        /// The flags combine Merge, ProcessAllMerges and IncomingChanges. The repository info is
        /// resolved from the mount's own RepositorySpec.
        /// </summary>
        public static MergeSource BuildMergeSourceFromCsets(
            MountPoint mount,
            long srcCset,
            long dstCset)
        {
            RepositorySpec repSpec = mount.RepSpec;

            return new MergeSource()
            {
                mergeOptions = MergeOptions.Merge |
                    MergeOptions.ProcessAllMerges |
                    MergeOptions.IncomingChanges,
                repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec),
                srcCsetId = srcCset,
                dstCsetId = dstCset
            };
        }

        /// <summary>
        /// Builds a resolver with an empty-string conflict configurator and no result filter, so
        /// recalculated results are never filtered on this path.
        /// </summary>
        public static MergeResult SolvedDirectoryConflicts(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            TreeChangedNode changedTree,
            StoreMergeProgress mergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader)
        {
            InteractiveDirConflictsResolver resolver =
                new InteractiveDirConflictsResolver(
                    wkInfo,
                    cmdNotifier,
                    cmdReader,
                    mergeProgress,
                    new AutomaticConflictConfigurator(""),
                    null);

            return resolver.ResolveConflicts(
                mergeSource,
                mergeResult,
                mount,
                solvedConflicts,
                changedTree,
                cloakedRulesLoader);
        }

        /// <summary>
        /// Recursive: true as soon as any level of the tree of merge results has a directory
        /// (non-xlink), read-only xlink or file conflict.
        /// </summary>
        static bool HasInteractiveConflicts(MergeResult result)
        {
            if (result == null)
                return false;
            if (result.ResultConflicts == null)
                return false;

            MergeTreeResult treeResult = result.ResultConflicts;

            if (treeResult.GetAllDirectoryConflictsWithoutXlinkConflicts().Count > 0)
                return true;

            if (treeResult.ReadonlyXlinkConflicts.Count > 0)
                return true;

            if (treeResult.FileConflicts.Count > 0)
                return true;

            // Each writable xlink carries its own merge result, which is checked the same way. A
            // null nested result counts as having no conflicts.
            foreach (ClientWritableXlinkConflict conflict in treeResult.WritableXlinkConflicts)
            {
                if (HasInteractiveConflicts(conflict.XlinkMergeResult))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adapts the console notifier to IProgressNotifier. Only element updates are forwarded, as
        /// raw text; progress ticks and totals are ignored.
        /// </summary>
        class ProgressNotifier : IProgressNotifier
        {
            internal ProgressNotifier(ICmdNotifier notifier)
            {
                mCmdNotifier = notifier;
            }

            void IProgressNotifier.NotifyProgress()
            {
            }

            void IProgressNotifier.SetProgressElement(ProgressEventArgs e)
            {
                // Without a notifier or event the update is dropped silently.
                if (mCmdNotifier == null)
                    return;

                if (e == null)
                    return;

                mCmdNotifier.NotifyRawMessage(e.ProgressText);
            }

            void IProgressNotifier.SetProgressTotalWork(int totalElements)
            {
            }

            readonly ICmdNotifier mCmdNotifier;
        }
    }

    /// <summary>
    /// Resolves directory conflicts on the console. Each conflict is first given to the
    /// configurator; if that gives no answer, the user is prompted. Whenever an answer changes the
    /// merge, the merge is recalculated and the queue of pending conflicts is rebuilt from the new
    /// result.
    /// </summary>
    class InteractiveDirConflictsResolver
    {
        readonly WorkspaceInfo mWkInfo;
        readonly StoreMergeProgress mMergeProgress;
        readonly ICmdNotifier mCmdNotifier;
        readonly AutomaticConflictConfigurator mConfigurator;
        readonly IConsoleReader mCmdReader;
        readonly IFilterMergeResult mFilter;
        /// <summary>
        /// Set once the reader returns null and never reset. From then on, the first conflict left
        /// unresolved ends the loop in ResolveConflicts, including in the recursive calls for
        /// xlinks.
        /// </summary>
        bool mbInputEnded;

        public InteractiveDirConflictsResolver(WorkspaceInfo wkInfo,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            StoreMergeProgress storeMergeProgress,
            AutomaticConflictConfigurator configurator,
            IFilterMergeResult filter)
        {
            mConfigurator = configurator;
            mCmdNotifier = cmdNotifier;
            mCmdReader = cmdReader;
            mWkInfo = wkInfo;
            mMergeProgress = storeMergeProgress;
            mFilter = filter;
        }

        /// <summary>
        /// Returns the input unchanged when there is no merge source or no conflicts. Otherwise it
        /// returns the last recalculated result, with resolved writable xlinks updated in place.
        /// </summary>
        public MergeResult ResolveConflicts(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount,
            MergeConflictArray solvedConflicts,
            TreeChangedNode changedTree,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            MergeResult result = mergeResult;

            if (mergeSource == null)
                return result;

            if (MergeConflictsAre.Empty(mergeResult))
            {
                return result;
            }

            List<MergeConflict> directoryConflicts =
                result.ResultConflicts.GetUnsolvedDirectoryConflicts();

            IOperationsHandler operationsHandler = CmConnection.Get().GetOperationsHandler();
            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            // The cherry-pick flag only changes how each conflict is printed to the user.
            bool bIsCherrypickMerge = MergeOptionsChecker.IsCherrypick(mergeSource.mergeOptions);

            // The queue holds only unsolved directory conflicts, taken in the order the result
            // reports them.
            Queue conflictsQueue=GenerateConflictsQueue(result);

            // Loops until the queue is empty. A conflict the user skips is put back at the tail,
            // so it comes up again after the others. The loop only ends once every unsolved
            // directory conflict has been resolved, or the recalculation stops reporting it, or
            // the input has ended (nobody is left to answer).
            while (conflictsQueue.Count>0)
            {
                DirectoryConflict conflict = conflictsQueue.Dequeue() as DirectoryConflict;

                if (!ResolveConflict(conflict, mount, bIsCherrypickMerge))
                {
                    // With no input left, the loop stops and the remaining conflicts stay unsolved
                    // in the returned result.
                    if (mbInputEnded)
                        break;

                    conflictsQueue.Enqueue(conflict);
                    continue;
                }

                TrackMergeEvent.DirectoryConflict(mount.RepSpec, conflict);

                // The Contains check keeps a conflict that is answered twice from being listed
                // twice.
                if (!solvedConflicts.Contains(conflict))
                    solvedConflicts.Add(conflict);

                // A resolution that leaves the merge unchanged needs no recalculation, so the
                // current queue just carries on.
                if (!conflict.IsResolved() || !conflict.ResolutionChangesMergeResult())
                    continue;

                // The merge source carries the solved list so the recalculation starts from these
                // answers.
                mergeSource.PreviousSolvedConflicts = solvedConflicts;
                try
                {
                    result = FindMerge.FindWithSolvedConflicts(
                        mWkInfo,
                        mergeSource,
                        mount.Mount,
                        changedTree,
                        mMergeProgress,
                        solvedConflicts,
                        false,
                        operationsHandler,
                        workspaceTreeHandler,
                        cloakedRulesLoader);
                }
                catch (CmConflictCannotBeResolvedException e)
                {
                    // The error is shown, the conflict goes back to the tail of the queue, and the
                    // last entry of solvedConflicts is dropped before the next attempt.
                    mCmdNotifier.NotifyError(e.Message);
                    conflictsQueue.Enqueue(conflict);
                    solvedConflicts.RemoveAt(solvedConflicts.Count - 1);
                    continue;
                }

                // The filter, when given, may adjust each recalculated result before its conflicts
                // are queued.
                if (mFilter != null)
                    mFilter.Filter(mount, result);

                directoryConflicts.Remove(conflict);

                // The old queue is replaced, so any skipped conflict that is still unsolved
                // returns from the new result instead of from the old queue.
                conflictsQueue=GenerateConflictsQueue(result);
            }

            // Writable xlink conflicts are handled only after the directory loop, and only when
            // there are any.
            if (result.ResultConflicts.WritableXlinkConflicts.Count == 0)
                return result;

            // Each resolved writable xlink gets its own recursive pass, using a mount built for
            // that xlink, its own merge source and its own ResolvedConflicts list. The returned
            // result replaces the xlink's merge result, while unresolved xlinks are left alone.
            foreach (ClientWritableXlinkConflict wXlinkConflict in result.ResultConflicts.WritableXlinkConflicts)
            {
                if (!wXlinkConflict.IsResolved())
                    continue;

                MountPointWithPath xlinkMount = XlinkMountPointBuilder.
                    BuildXlinkMountPointWithServerPath(wXlinkConflict, mount);

                wXlinkConflict.XlinkMergeResult = ResolveConflicts(
                    wXlinkConflict.XlinkMergeSource,
                    wXlinkConflict.XlinkMergeResult,
                    xlinkMount,
                    wXlinkConflict.ResolvedConflicts,
                    changedTree,
                    cloakedRulesLoader);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty queue when the result, its conflicts or the unsolved list is null. An
        /// empty queue ends the loop in ResolveConflicts.
        /// </summary>
        Queue GenerateConflictsQueue(MergeResult mergeResult)
        {
            Queue result = new Queue();

            if (mergeResult == null)
                return result;

            if (mergeResult.ResultConflicts == null)
                return result;

            IList directoryConflicts = mergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts();

            if (directoryConflicts == null)
                return result;

            foreach (DirectoryConflict directoryConflict in directoryConflicts)
            {
                result.Enqueue(directoryConflict);
            }

            return result;
        }


        /// <summary>
        /// Prints a blank line, the conflict header and the conflict description before asking for
        /// an answer.
        /// </summary>
        bool ResolveConflict(DirectoryConflict conflict,
            MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            mCmdNotifier.NotifyMessage("\n" + BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LABEL_CONFLICT_MSG));

            mCmdNotifier.NotifyMessage(MergePrinter.GetConflictString(
                conflict, mount, bIsCherrypickMerge));

            return ResolveConflict(conflict);
        }

        /// <summary>
        /// Returns true once the conflict is resolved, by configuration or by the user. It returns
        /// false on a skip or at the end of input. Otherwise it keeps asking until IsResolved
        /// holds.
        /// </summary>
        bool ResolveConflict(DirectoryConflict conflict)
        {
            // A configured answer settles the conflict with no prompt at all.
            if (TryConfiguredResolution(conflict))
            {
                mCmdNotifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MSG_CONFLICT_SOLVED));

                return true;
            }

            do
            {
                mCmdNotifier.NotifyMessage(String.Format("{0} \n\t" +
                    "0. {1}  1. {2}  2. {3}",
                    String.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LABEL_SOLVE_CONFLICT_MSG), conflict.SrcDiff.Path),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.KEYWORD_SKIP),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.KEYWORD_KEEP_DESTINATION),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.KEYWORD_KEEP_SOURCE)));

                // Rename conflicts get a fourth choice, 3, for renaming the destination.
                bool bIsRenameConflict = conflict is IRenameResolution;
                if (bIsRenameConflict)
                {
                    mCmdNotifier.NotifyMessage(String.Format("\t{0}",
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.KEYWORD_RENAME_TO)));
                }

                string reply = mCmdReader.ReadLine();
                // Replies are compared in lowercase after trimming, so "SRC", " src " and "src"
                // all match. The end of input skips the conflict and ends the questions.
                if (reply == null)
                {
                    mbInputEnded = true;
                    return false;
                }

                reply = reply.Trim().ToLower();

                if (reply == "skip" || reply == "0")
                {
                    return false;
                }

                // A reply of "1", the localized keep-destination keyword, or "dst" keeps the
                // destination. A reply matching none of the choices, such as "x", changes nothing,
                // so the loop asks again.
                if (reply == "1" || reply == BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.KEYWORD_KEEP_DESTINATION) ||
                    reply == "dst")
                {
                    ((IKeepSrcDstResolution)conflict).KeepDestination();
                }

                if (reply == "2" || reply == BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.KEYWORD_KEEP_SOURCE) ||
                    reply == "src")
                {
                    ((IKeepSrcDstResolution)conflict).KeepSource();
                }

                // "3" only counts for rename conflicts. For any other conflict it is an unmatched
                // reply and the question repeats.
                if (bIsRenameConflict && reply == "3")
                {
                    mCmdNotifier.NotifyMessage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LABEL_SOLVE_CONFLICT_RENAME_MSG));

                    // The new name is trimmed but its case is kept. A null read becomes an empty
                    // name, and the loop still repeats until the conflict reports itself resolved.
                    reply = (mCmdReader.ReadLine() ?? string.Empty).Trim();

                    ((IRenameResolution)conflict).RenameDestination(reply);
                }
            } while (!conflict.IsResolved());

            return true;
        }

        /// <summary>
        /// Maps the configurator's answer to a resolution: Source keeps the source, Destination
        /// keeps the destination, and any other value returns false so the user is asked.
        /// </summary>
        bool TryConfiguredResolution(DirectoryConflict conflict)
        {
            MergeContributorType resolutionType = mConfigurator.GetResolutionType(conflict);

            if (resolutionType == MergeContributorType.Source)
            {
                ((IKeepSrcDstResolution)conflict).KeepSource();
                return true;
            }

            if (resolutionType == MergeContributorType.Destination)
            {
                ((IKeepSrcDstResolution)conflict).KeepDestination();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hook called with the mount and each recalculated merge result inside ResolveConflicts.
        /// </summary>
        public interface IFilterMergeResult
        {
            void Filter(MountPointWithPath mount, MergeResult mergeResult);
        }
    }
}
