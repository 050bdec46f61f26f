/*
 * Turns a computed merge result into command output: plain notifier messages, each a readable text
 * plus a list of raw fields, or one XML report when an output config is given. PrintOperations
 * first flattens the result and the results of every resolved writable xlink into one list,
 * pairing each result with the mount its paths belong to. It then walks that list once per
 * category, so output is grouped by category rather than by xlink. Each Report method prints when
 * the report object is null and adds an entry to it otherwise. PrintStatus and PrintContributors
 * write status and contributor lines through the same notifier, and all text formatting shares the
 * constructor's revision spec resolver.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Merge.Xml;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.CM.Interfaces;

namespace Codice.Client.Cm.Commands.Merge
{
    using Merge = Codice.Client.BaseCommands.Merge.Xml.Merge;

    /// <summary>
    /// Holds no per-merge state: the XML report and the combined result list live only for one
    /// PrintOperations call, so one instance can print several merges in turn.
    /// </summary>
    internal class MergePrinter
    {
        /// <summary>
        /// The notifier receives every line this class prints; the resolver turns revision infos
        /// into the specs shown after "#" in the text messages.
        /// </summary>
        public MergePrinter(ICmdNotifier notifier)
        {
            mRevSpecResolver = new RevisionSpecResolver();
            mCmdNotifier = notifier;
        }

        /// <summary>
        /// Prints one status line for results that need no further output; a null result prints
        /// nothing. When a determined merge has conflicts it also prints nothing here, because
        /// PrintOperations lists those conflicts instead.
        /// </summary>
        internal void PrintStatus(MergeResult merges)
        {
            if (merges == null)
                return;

            switch (merges.ResultStatus)
            {
                // Already connected, connected but pending, and nothing-to-merge all share the
                // ALREADY_CONNECTED code and the same localized no-merge-needed text.
                case MergeResultStatus.ALREADY_CONNECTED:
                case MergeResultStatus.ALREADY_CONNECTED_BUT_IN_PENDING:
                case MergeResultStatus.NO_SOURCE_TO_MERGE:
                    PrintStatus(STATUS_ALREADY_CONNECTED,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NoMergeNeeded));
                    break;

                case MergeResultStatus.NOT_YET_CONNECTED:
                    PrintStatus(STATUS_NOT_CONNECTED,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MergeNotConnected));
                    break;

                case MergeResultStatus.INVALID_INTERVAL:
                    PrintStatus(STATUS_INVALID_INTERVAL,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.InvalidMergeInterval));
                    break;

                // A determined merge prints NO_MERGES_DETECTED only when MergeConflictsAre.Empty
                // reports no conflicts; otherwise the method returns without output.
                case MergeResultStatus.MERGE_DETERMINED:
                    if (!MergeConflictsAre.Empty(merges))
                        return;
                    PrintStatus(STATUS_NO_MERGES,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NoMergeNeeded));
                    break;

                // Any status not listed above is handled exactly like MERGE_DETERMINED: silent
                // when conflicts exist, NO_MERGES_DETECTED when none do.
                default:
                    if (!MergeConflictsAre.Empty(merges))
                        return;
                    PrintStatus(STATUS_NO_MERGES,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NoMergeNeeded));
                    break;
            }
        }

        /// <summary>
        /// Reports every pending operation, conflict and warning of the merge and of its resolved
        /// writable xlinks. With xmlConfig null each item is printed through the notifier as it is
        /// found; with a config every item is collected into one Merge report, serialized once at
        /// the end. The category order below sets the order of the printed lines.
        /// </summary>
        public void PrintOperations(
            MergeSource source,
            MergeResult merges,
            MountPointWithPath mount,
            XmlOutputConfig xmlConfig)
        {
            // A null report selects text mode. Every Report method tests this same reference, so
            // it must stay null exactly when no XML config was given.
            Merge xmlMergeReport = xmlConfig != null ? new Merge() : null;

            List<ExtendedMergeResult> allCombinedResults = new List<ExtendedMergeResult>();

            // Fills the list depth-first with the top-level result first; see CombineMergeResults.
            CombineMergeResults(merges, mount, allCombinedResults);

            // The list is empty only when merges or its ResultConflicts is null. Text mode then
            // prints nothing, while XML mode still serializes an empty report so the caller always
            // gets a document.
            if (allCombinedResults.Count == 0)
            {
                if (xmlConfig == null)
                    return;

                XmlOutputSerializer.Serialize(xmlConfig, xmlMergeReport);
                return;
            }

            // Discarded-change warnings come first, for every result in the list, before any
            // conflict is reported.
            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffChanged changed in result.Result.ResultConflicts.DiscardedChangedsWarnings)
                {
                    ReportDiscardedChangedWarning(changed, result.Mount, xmlMergeReport);
                }
            }

            // Only the directory conflict messages depend on this flag; it is passed through
            // ReportConflict to the DirectoryConflictMessages builders, which can word the
            // operations differently for a cherrypick.
            bool bIsCherrypickMerge =
                MergeOptionsChecker.IsCherrypick(source.mergeOptions);

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                // Only directory conflicts still unsolved are reported; conflict types that
                // ReportConflict does not recognise produce no output.
                foreach (MergeConflict conflict in result.Result.ResultConflicts.GetUnsolvedDirectoryConflicts())
                {
                    ReportConflict(conflict, result.Mount, xmlMergeReport, bIsCherrypickMerge);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DeleteDeleteWarning warning in result.Result.ResultConflicts.DeleteDeleteWarnings)
                {
                    ReportDeleteDeleteWarning(warning, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffChanged diff in result.Result.ResultConflicts.DiscardedDeletesWarnings)
                {
                    ReportDiscardedDeleteWarning(diff, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffMoved diffMoved in result.Result.ResultConflicts.DiscardedMovesWarnings)
                {
                    ReportDiscardedMoveWarning(diffMoved, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                // Files changed only on the source are listed before the operations to apply; they
                // go to the Changed list of the XML report.
                foreach (FileConflict fileModifiedOnSource in result.Result.ResultConflicts.FilesModifiedOnSource)
                {
                    ReportFileModifiedOnSource(fileModifiedOnSource, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                // Operations to apply follow in this order: permission changes, adds, deletes,
                // moves. File conflicts, discarded permission warnings and path-in-conflict
                // warnings come after them.
                foreach (DiffChanged changed in result.Result.ResultConflicts.FSProtectionsToApply)
                {
                    ReportFsOperationToApply(changed, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffChanged toApply in result.Result.ResultConflicts.AddsToApply)
                {
                    ReportAddOperation(toApply, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffChanged toApply in result.Result.ResultConflicts.DeletesToApply)
                {
                    ReportDeleteOperation(toApply, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffMoved diffMoved in result.Result.ResultConflicts.MovesToApply)
                {
                    ReportMoveOperation(diffMoved, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (FileConflict fileConflict in result.Result.ResultConflicts.FileConflicts)
                {
                    ReportFileConflict(fileConflict, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (DiffChanged changed in result.Result.ResultConflicts.DiscardedFSProtectionsWarnings)
                {
                    ReportDiscardedFSProtectionWarning(changed, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in allCombinedResults)
            {
                foreach (PathInConflictWarning warning in result.Result.ResultConflicts.PathInConflicWarnings)
                {
                    ReportPathInConflictWarning(warning, result.Mount, xmlMergeReport);
                }
            }

            // Serialization happens once, after every category has been collected.
            if (xmlConfig != null)
                XmlOutputSerializer.Serialize(xmlConfig, xmlMergeReport);
        }

        /// <summary>
        /// Builds the same two-line text that ReportConflict prints for a directory conflict, for
        /// callers outside this class. Returns an empty string when DirectoryConflictMessages has
        /// no user info for the conflict.
        /// </summary>
        internal static string GetConflictString(
            DirectoryConflict conflict,
            MountPointWithPath mount,
            bool bIsCherrypickMerge)
        {
            DirectoryConflictUserInfo userInfo =
                DirectoryConflictMessages.GetDirectoryConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

            if (userInfo == null)
                return string.Empty;

            return GetDirectoryConflictMessage(userInfo);
        }

        /// <summary>
        /// Prints one CONTRIBUTOR line for the source changeset, one for the destination and one
        /// per ancestor changeset in the result. Both handlers come from the server of the source
        /// repository, so every changeset is looked up there.
        /// </summary>
        internal void PrintContributors(MergeSource source, MergeResult result)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(source.repInfo.Server);
            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(source.repInfo.Server);

            PrintContributor(
                itemHandler, branchHandler, source.repInfo,
                BaseCommandsLocalization.Name.SourceContributor,
                CONTRIBUTORS_SOURCE, source.srcCsetId);

            PrintContributor(
                itemHandler, branchHandler, source.repInfo,
                BaseCommandsLocalization.Name.DestinationContributor,
                CONTRIBUTORS_DESTINATION, source.dstCsetId);

            // Source and destination are printed even without a result; ancestors need both the
            // result and its id list to be non-null.
            if (result == null || result.AncestorCsetIds == null)
                return;

            // A merge with several ancestors gets one BASE line for each id, in the list's order.
            foreach (long ancestorCsetId in result.AncestorCsetIds)
            {
                PrintContributor(
                    itemHandler, branchHandler, source.repInfo,
                    BaseCommandsLocalization.Name.AncestorContributor,
                    CONTRIBUTORS_ANCESTOR, ancestorCsetId);
            }
        }

        /// <summary>
        /// The raw fields are STATUS, the status code and the localized message again, so a parser
        /// can read the message without the text line.
        /// </summary>
        void PrintStatus(string status, string statusMsg)
        {
            mCmdNotifier.NotifyRawMessage(statusMsg, new object[]
            {
                STATUS_PREFIX,
                status,
                statusMsg
            });
        }

        /// <summary>
        /// Appends merges and then, recursively, the result of each resolved writable xlink, each
        /// paired with the mount its paths are relative to. The order is pre-order: a top-level
        /// result with resolved xlinks A and B, where A holds a resolved xlink C, yields top, A, C,
        /// B.
        /// </summary>
        static void CombineMergeResults(
            MergeResult merges,
            MountPointWithPath mount,
            List<ExtendedMergeResult> combinedResults)
        {
            // Stops at a null result or null conflicts, which also ends recursion for an xlink
            // whose merge result is missing.
            if (merges == null || merges.ResultConflicts == null)
                return;

            ExtendedMergeResult newResult = new ExtendedMergeResult();
            newResult.Result = merges;
            newResult.Mount = mount;
            combinedResults.Add(newResult);

            // Unresolved writable xlink conflicts are skipped, so their inner operations never
            // appear in the output.
            foreach (ClientWritableXlinkConflict wxlink in merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!wxlink.IsResolved())
                    continue;

                // The xlink's own mount is built from the xlink and its parent mount, so the
                // xlink's relative paths resolve to full paths under the parent.
                MountPointWithPath xlinkMount = XlinkMountPointBuilder.BuildXlinkMountPointWithServerPath(
                    wxlink, mount);

                CombineMergeResults(
                    wxlink.XlinkMergeResult, xlinkMount, combinedResults);
            }
        }

        /// <summary>
        /// Looks up the changeset, formats the localized line with its spec and branch name, and
        /// prints it with the fields CONTRIBUTOR, the role code, the changeset id, the spec and the
        /// branch. When the lookup yields null, spec and branch are empty strings but the id is
        /// still printed.
        /// </summary>
        void PrintContributor(
            IItemHandler itemHandler,
            IBranchHandler brHandler,
            RepositoryInfo repInfo,
            BaseCommandsLocalization.Name msgKey,
            string contributor,
            long csetId)
        {
            ChangesetInfo csInfo = itemHandler.GetChangesetInfo(repInfo.Id, csetId);

            string changeset = GetChangesetSpec(csInfo, repInfo);
            string branchName = GetChangesetBranch(brHandler, csInfo);

            string outputReport = string.Format(
                BaseCommandsLocalization.GetString(msgKey), changeset, branchName);

            Print(outputReport, new object[]
            {
                CONTRIBUTORS_PREFIX,
                contributor,
                csetId,
                changeset,
                branchName,
            });
        }

        /// <summary>
        /// For changeset 42 the spec is "cs:42@" followed by the display form of the repository
        /// spec; a missing changeset gives an empty string.
        /// </summary>
        string GetChangesetSpec(ChangesetInfo csInfo, RepositoryInfo repInfo)
        {
            if (csInfo == null)
                return string.Empty;

            return string.Format("cs:{0}@{1}", csInfo.ChangesetId.ToString(),
                repInfo.GetRepSpec().ToDisplayString());
        }

        /// <summary>
        /// Returns the branch name of the changeset, or an empty string when the changeset or its
        /// branch info is null.
        /// </summary>
        string GetChangesetBranch(IBranchHandler brHandler, ChangesetInfo csInfo)
        {
            if (csInfo == null)
                return string.Empty;

            BranchInfo branchInfo = brHandler.GetBranchInfo(csInfo.RepId, csInfo.BranchId);

            if (branchInfo == null)
                return string.Empty;

            return branchInfo.Name;
        }

        /// <summary>
        /// Dispatches a directory conflict to the Report method for its concrete type. Tests run in
        /// the order shown and the first match returns. Four types are further split by a flag into
        /// two kinds, such as add-move versus move-add; a conflict of any other type falls through
        /// and is not reported.
        /// </summary>
        void ReportConflict(
            MergeConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            CycleMoveConflict cycleConflict = conflict as CycleMoveConflict;
            if (cycleConflict != null)
            {
                ReportCycleMoveConflict(
                    cycleConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            DivergentMoveConflict divergentMoveConflict = conflict as DivergentMoveConflict;
            if (divergentMoveConflict != null)
            {
                ReportDivergentMoveConflict(
                    divergentMoveConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            EvilTwinConflict evilTwin = conflict as EvilTwinConflict;
            if (evilTwin != null)
            {
                // IsMovedEvilTwin selects the MV_EVIL layout, whose two sides are moves with from
                // and to paths, instead of the EVIL layout with two added paths.
                if (evilTwin.IsMovedEvilTwin)
                {
                    ReportMovedEvilTwinConflict(
                        evilTwin, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportEvilTwinConflict(evilTwin, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            AddMoveConflict addMoveConflict = conflict as AddMoveConflict;
            if (addMoveConflict != null)
            {
                // IsAddMove puts the add on the source side and the move on the destination;
                // otherwise the move is on the source and the add on the destination.
                if (addMoveConflict.IsAddMove)
                {
                    ReportAddMoveConflict(
                        addMoveConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportMoveAddConflict(
                    addMoveConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            ChangeDeleteConflict changeDeleteConflict = conflict as ChangeDeleteConflict;
            if (changeDeleteConflict != null)
            {
                // IsChangeDelete selects CHG_RM, a change on the source and a delete on the
                // destination; otherwise RM_CHG, the reverse.
                if (changeDeleteConflict.IsChangeDelete)
                {
                    ReportChangeDeleteConflict(
                        changeDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportDeleteChangeConflict(
                    changeDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            MoveDeleteConflict moveDeleteConflict = conflict as MoveDeleteConflict;
            if (moveDeleteConflict != null)
            {
                // IsMoveDelete selects MV_RM, a move on the source and a delete on the
                // destination; otherwise RM_MV, the reverse.
                if (moveDeleteConflict.IsMoveDelete)
                {
                    ReportMoveDeleteConflict(
                        moveDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportDeleteMoveConflict(
                    moveDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            LoadedTwiceConflict loadedTwiceConflict = conflict as LoadedTwiceConflict;
            if (loadedTwiceConflict != null)
            {
                ReportLoadedTwiceConflict(
                    loadedTwiceConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            ReadonlyXlinkConflict readonlyXlinkConflict = conflict as ReadonlyXlinkConflict;
            if (readonlyXlinkConflict != null)
            {
                ReportReadonlyXLinkConflict(
                    readonlyXlinkConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }
        }

        /// <summary>
        /// Reports an add on the source against a move on the destination. The printed fields
        /// follow the layout every directory conflict uses: DIR_CONFLICT, kind code, title,
        /// explanation, source and destination operations, item id, directory flag, then each
        /// side's diff code with one path, or two for a move.
        /// </summary>
        void ReportAddMoveConflict(
            AddMoveConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetAddMoveConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                // The destination side must be a DiffMoved here; the cast throws
                // InvalidCastException otherwise. Its from and to paths fill the two MV path
                // fields.
                DiffMoved dstMove = (DiffMoved)conflict.Dst;

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    ADD_MOVE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.Src.IsDirectory,
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_MOVED,
                    mount.GetFullCmPath(dstMove.SrcPath),
                    mount.GetFullCmPath(dstMove.DstPath),
                });

                return;
            }

            // In XML mode the entry records only the kind code, both diffs and the mount; titles
            // and explanations appear in text mode only.
            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    ADD_MOVE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports a change on the source against a delete on the destination: CHG with the source
        /// path, then RM with the destination path.
        /// </summary>
        void ReportChangeDeleteConflict(
            ChangeDeleteConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetChangeDeleteConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    CHANGE_DELETE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_CHANGED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_DELETED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    CHANGE_DELETE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports two moves that would form a cycle; each side is printed as MV with its from and
        /// to paths, source side first.
        /// </summary>
        void ReportCycleMoveConflict(
            CycleMoveConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetCycleMoveConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    CYCLE_MOVE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_MOVED,
                    mount.GetFullCmPath(conflict.Src.SrcPath),
                    mount.GetFullCmPath(conflict.Src.DstPath),
                    DIFF_MOVED,
                    mount.GetFullCmPath(conflict.Dst.SrcPath),
                    mount.GetFullCmPath(conflict.Dst.DstPath),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    CYCLE_MOVE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Mirror of the change-delete case: RM with the source path first, then CHG with the
        /// destination path.
        /// </summary>
        void ReportDeleteChangeConflict(
            ChangeDeleteConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetDeleteChangeConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    DELETE_CHANGE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_DELETED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_CHANGED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    DELETE_CHANGE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports a delete on the source against a move on the destination; the destination is
        /// cast to DiffMoved to get its from and to paths.
        /// </summary>
        void ReportDeleteMoveConflict(
            MoveDeleteConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetDeleteMoveConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                DiffMoved dstMove = (DiffMoved)conflict.Dst;

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    DELETE_MOVE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_DELETED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_MOVED,
                    mount.GetFullCmPath(dstMove.SrcPath),
                    mount.GetFullCmPath(dstMove.DstPath),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    DELETE_MOVE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports the same item moved to different places on each side; both sides print MV with
        /// from and to paths, as in the cycle case.
        /// </summary>
        void ReportDivergentMoveConflict(
            DivergentMoveConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetDivergentMoveConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    DIVERGENT_MOVE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_MOVED,
                    mount.GetFullCmPath(conflict.Src.SrcPath),
                    mount.GetFullCmPath(conflict.Src.DstPath),
                    DIFF_MOVED,
                    mount.GetFullCmPath(conflict.Dst.SrcPath),
                    mount.GetFullCmPath(conflict.Dst.DstPath),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    DIVERGENT_MOVE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports two distinct adds at the same path on each side; both sides print ADD with one
        /// path.
        /// </summary>
        void ReportEvilTwinConflict(
            EvilTwinConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetEvilTwinConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    EVIL_TWIN_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    EVIL_TWIN_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Uses the same two-ADD field layout as the evil twin case, under the TWICE code.
        /// </summary>
        void ReportLoadedTwiceConflict(
            LoadedTwiceConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetLoadedTwiceConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    LOADED_TWICE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    LOADED_TWICE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reverse of the add-move case: the source is cast to DiffMoved for its from and to paths,
        /// and the destination prints as ADD with one path.
        /// </summary>
        void ReportMoveAddConflict(
            AddMoveConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetMoveAddConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                DiffMoved srcMove = (DiffMoved)conflict.Src;

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    MOVE_ADD_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_MOVED,
                    mount.GetFullCmPath(srcMove.SrcPath),
                    mount.GetFullCmPath(srcMove.DstPath),
                    DIFF_ADDED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    MOVE_ADD_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// The source is cast to DiffMoved; its move prints first, followed by RM with the
        /// destination path.
        /// </summary>
        void ReportMoveDeleteConflict(
            MoveDeleteConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetMoveDeleteConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                DiffMoved srcMove = (DiffMoved)conflict.Src;

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    MOVE_DELETE_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_MOVED,
                    mount.GetFullCmPath(srcMove.SrcPath),
                    mount.GetFullCmPath(srcMove.DstPath),
                    DIFF_DELETED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    MOVE_DELETE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Both sides must be DiffMoved, and both casts throw InvalidCastException otherwise; each
        /// prints as MV with from and to paths.
        /// </summary>
        void ReportMovedEvilTwinConflict(
            EvilTwinConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetMovedEvilTwinConflictUserInfo(
                        conflict, mount, bIsCherrypickMerge);

                DiffMoved srcMove = (DiffMoved)conflict.Src;
                DiffMoved dstMove = (DiffMoved)conflict.Dst;

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    MOVE_EVIL_TWIN_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_MOVED,
                    mount.GetFullCmPath(srcMove.SrcPath),
                    mount.GetFullCmPath(srcMove.DstPath),
                    DIFF_MOVED,
                    mount.GetFullCmPath(dstMove.SrcPath),
                    mount.GetFullCmPath(dstMove.DstPath),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    MOVE_EVIL_TWIN_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// The user info builder here takes no mount, unlike every other conflict kind; the printed
        /// paths still go through the mount. Both sides print as CHG.
        /// </summary>
        void ReportReadonlyXLinkConflict(
            ReadonlyXlinkConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo info =
                    DirectoryConflictMessages.GetReadonlyXlinkConflictUserInfo(
                        conflict, bIsCherrypickMerge);

                Print(GetDirectoryConflictMessage(info), new object[]
                {
                    DIR_CONFLIT,
                    XLINK_CONFLICT,
                    info.ConflictTitle,
                    info.ConflictExplanation,
                    info.SourceOperation,
                    info.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    DIFF_CHANGED,
                    mount.GetFullCmPath(conflict.Src.Path),
                    DIFF_CHANGED,
                    mount.GetFullCmPath(conflict.Dst.Path),
                });

                return;
            }

            xmlMergeReport.DirConflicts.Add(
                ConflictedItem.Build(
                    XLINK_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports a file changed only on the source. Text fields are FILE_SRC, the full path, the
        /// base changeset or -1 without a base, the source changeset as text or an empty string
        /// without revision info, and an item id. In XML an xlink diff is stored with its resolved
        /// repository spec, any other diff with the server and revision info.
        /// </summary>
        void ReportFileModifiedOnSource(
            FileConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            RevisionInfo revInfo = conflict.Src.RevInfo;

            string currentPath = mount.GetFullCmPath(conflict.Src.Path);

            if (xmlMergeReport == null)
            {
                Print(FileModifiedOnSourceConflictToString(conflict, mount), new object[]
                {
                    FILE_MODIFIED_ON_SOURCE,
                    currentPath,
                    conflict.Base == null ? -1 : conflict.Base.Changeset,
                    revInfo != null ? revInfo.Changeset.ToString() : string.Empty,
                    GetItemIdFromConflict(conflict)
                });

                return;
            }

            DiffXlinkChanged xlinkChanged = conflict.Src as DiffXlinkChanged;

            if (xlinkChanged == null)
            {
                xmlMergeReport.Changed.Add(
                    MergeItem.BuildForFile(currentPath, mount.RepSpec.Server, revInfo));
                return;
            }

            // The xlink's target repository is resolved against the mount's repository spec, so a
            // relative xlink resolves within the current server.
            RepositorySpec xlinkSpec = XlinkResolver.Get().GetValidRepositorySpec(
                xlinkChanged.Xlink, mount.RepSpec);

            xmlMergeReport.Changed.Add(
                MergeItem.BuildForXlink(currentPath, xlinkSpec));
        }

        /// <summary>
        /// Reports a file changed on both sides. The printed path is the destination's; each
        /// missing side's changeset becomes -1 so the field count stays fixed at six.
        /// </summary>
        void ReportFileConflict(
            FileConflict conflict,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            if (xmlMergeReport == null)
            {
                Print(FileConflictToString(conflict, mount), new object[]
                {
                    FILE_CONFLICT,
                    mount.GetFullCmPath(conflict.Dst.Path),
                    conflict.Base == null ? -1 : conflict.Base.Changeset,
                    conflict.Src == null ? -1 : conflict.Src.RevInfo.Changeset,
                    conflict.Dst == null ? -1 : conflict.Dst.RevInfo.Changeset,
                    GetItemIdFromConflict(conflict)
                });

                return;
            }

            xmlMergeReport.FileConflicts.Add(
                ConflictedItem.Build(
                    FILE_CONFLICT, conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Picks an item id from the first present side: source, then destination, then base, or -1
        /// when all three are null. A conflict with only a destination and base yields the
        /// destination's id.
        /// </summary>
        object GetItemIdFromConflict(FileConflict conflict)
        {
            object itemId = -1;

            if (conflict.Src != null)
            {
                itemId = conflict.Src.ItemId;
                return itemId;
            }

            if (conflict.Dst != null)
            {
                itemId = conflict.Dst.ItemId;
                return itemId;
            }

            if (conflict.Base != null)
            {
                itemId = conflict.Base.ItemId;
                return itemId;
            }

            return itemId;
        }

        /// <summary>
        /// Reports the same item deleted on both sides. XML mode stores it with the two-path
        /// warning builder, source path first.
        /// </summary>
        void ReportDeleteDeleteWarning(
            DeleteDeleteWarning warning,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string srcPath = mount.GetFullCmPath(warning.SrcDelete.Path);
            string dstPath = mount.GetFullCmPath(warning.DstDelete.Path);

            if (xmlMergeReport == null)
            {
                Print(DeleteDeleteWarningToString(warning), new object[]
                {
                    DELETE_DELETE_WARNING,
                    srcPath,
                    dstPath
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.BuildForMoved(DELETE_DELETE_WARNING, srcPath, dstPath));
        }

        /// <summary>
        /// Reports a path that has to take a new name; the new name goes through GetFullCmPath just
        /// like the original path.
        /// </summary>
        void ReportPathInConflictWarning(
            PathInConflictWarning warning,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string srcPath = mount.GetFullCmPath(warning.Diff.Path);
            string dstPath = mount.GetFullCmPath(warning.NewName);

            if (xmlMergeReport == null)
            {
                Print(PathInConflictWarningToString(warning), new object[]
                {
                    PATH_IN_CONFLICT_WARNING,
                    srcPath,
                    dstPath
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.BuildForMoved(PATH_IN_CONFLICT_WARNING, srcPath, dstPath));
        }

        /// <summary>
        /// Reports a delete that the merge discards. The XML code equals the text-mode fields
        /// DIS_OP_WARN and RM joined by an underscore.
        /// </summary>
        void ReportDiscardedDeleteWarning(
            DiffChanged deleted,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(deleted.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedDeleteWarningToString(deleted), new object[]
                {
                    DISCARDED_OPERTAION_WARNING,
                    DIFF_DELETED,
                    currentPath,
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.Build("DIS_OP_WARN_RM", currentPath));
        }

        /// <summary>
        /// Same shape as the discarded delete, with CHG in text mode and DIS_OP_WARN_CHG in XML.
        /// </summary>
        void ReportDiscardedChangedWarning(
            DiffChanged changed,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(changed.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedChangedWarningToString(changed), new object[]
                {
                    DISCARDED_OPERTAION_WARNING,
                    DIFF_CHANGED,
                    currentPath,
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.Build("DIS_OP_WARN_CHG", currentPath));
        }

        /// <summary>
        /// Same shape again, for a discarded permission change: FSPROT in text mode,
        /// DIS_OP_WARN_FSPROT in XML.
        /// </summary>
        void ReportDiscardedFSProtectionWarning(
            DiffChanged changed,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(changed.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedFSProtectionWarningToString(changed), new object[]
                {
                    DISCARDED_OPERTAION_WARNING,
                    DIFF_FSPROT,
                    currentPath,
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.Build("DIS_OP_WARN_FSPROT", currentPath));
        }

        /// <summary>
        /// A discarded move carries both paths, so XML uses the two-path builder with
        /// DIS_OP_WARN_MV.
        /// </summary>
        void ReportDiscardedMoveWarning(
            DiffMoved moved,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string srcPath = mount.GetFullCmPath(moved.SrcPath);
            string dstPath = mount.GetFullCmPath(moved.DstPath);

            if (xmlMergeReport == null)
            {
                Print(DiscardedMoveWarningToString(moved), new object[]
                {
                    DISCARDED_OPERTAION_WARNING,
                    DIFF_MOVED,
                    srcPath,
                    dstPath
                });

                return;
            }

            xmlMergeReport.Warnings.Add(
                Warning.BuildForMoved(
                    "DIS_OP_WARN_MV", srcPath, dstPath));
        }

        /// <summary>
        /// A permission change to apply; in XML it goes to the PermissionsChanged list with the
        /// diff's revision info.
        /// </summary>
        void ReportFsOperationToApply(DiffChanged fsProtToApply,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(fsProtToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(FsOperationToString(fsProtToApply, mount), new object[]
                {
                    TO_APPLY,
                    DIFF_FSPROT,
                    currentPath,
                });

                return;
            }

            xmlMergeReport.PermissionsChanged.Add(
                MergeItem.BuildForFile(
                    currentPath,
                    mount.RepSpec.Server,
                    fsProtToApply.RevInfo));
        }

        /// <summary>
        /// An add to apply. XML stores an xlink add with its resolved repository spec and any other
        /// add with the server and revision info, both in the Added list.
        /// </summary>
        void ReportAddOperation(DiffChanged addToApply,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(addToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(AddOperationToString(addToApply, mount), new object[]
                {
                    TO_APPLY,
                    DIFF_ADDED,
                    currentPath,
                });

                return;
            }

            DiffXlinkChanged xlinkChanged = addToApply as DiffXlinkChanged;

            if (xlinkChanged == null)
            {
                xmlMergeReport.Added.Add(
                    MergeItem.BuildForFile(
                        currentPath, mount.RepSpec.Server, addToApply.RevInfo));
                return;
            }

            RepositorySpec xlinkSpec = XlinkResolver.Get().GetValidRepositorySpec(
                xlinkChanged.Xlink, mount.RepSpec);

            xmlMergeReport.Added.Add(
                MergeItem.BuildForXlink(currentPath, xlinkSpec));
        }

        /// <summary>
        /// Same xlink-or-file split as the add, into the Deleted list.
        /// </summary>
        void ReportDeleteOperation(DiffChanged delToApply,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string currentPath = mount.GetFullCmPath(delToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(DeleteOperationToString(delToApply, mount), new object[]
                {
                    TO_APPLY,
                    DIFF_DELETED,
                    currentPath,
                });

                return;
            }

            DiffXlinkChanged xlinkChanged = delToApply as DiffXlinkChanged;

            if (xlinkChanged == null)
            {
                xmlMergeReport.Deleted.Add(
                    MergeItem.BuildForFile(
                        currentPath, mount.RepSpec.Server, delToApply.RevInfo));
                return;
            }

            RepositorySpec xlinkSpec = XlinkResolver.Get().GetValidRepositorySpec(
                xlinkChanged.Xlink, mount.RepSpec);

            xmlMergeReport.Deleted.Add(
                MergeItem.BuildForXlink(currentPath, xlinkSpec));
        }

        /// <summary>
        /// A move to apply; XML records both full paths and the destination revision info in a
        /// MovedMergeItem.
        /// </summary>
        void ReportMoveOperation(DiffMoved moveToApply,
            MountPointWithPath mount,
            Merge xmlMergeReport)
        {
            string srcPath = mount.GetFullCmPath(moveToApply.SrcPath);
            string dstPath = mount.GetFullCmPath(moveToApply.DstPath);

            if (xmlMergeReport == null)
            {
                Print(MoveOperationToString(moveToApply, mount), new object[]
                {
                    TO_APPLY,
                    DIFF_MOVED,
                    srcPath,
                    dstPath
                });

                return;
            }

            xmlMergeReport.Moved.Add(
                new MovedMergeItem(
                    srcPath, dstPath, mount.RepSpec.Server, moveToApply.DstRevInfo));
        }

        /// <summary>
        /// Every line goes out as a readable message plus positional raw fields. The field order
        /// set by each caller is what keeps each line's layout fixed.
        /// </summary>
        void Print(string message, params object[] rawFields)
        {
            mCmdNotifier.NotifyRawMessage(message, rawFields);
        }

        /// <summary>
        /// The single argument is "fullpath#revspec" from GetRevInfoString.
        /// </summary>
        string FileModifiedOnSourceConflictToString(
            FileConflict conflict,
            MountPointWithPath mount)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FileModifiedOnSource),
                GetRevInfoString(conflict.Src.RevInfo,
                    mount.GetFullCmPath(conflict.Src.Path)));
        }

        /// <summary>
        /// Formats the localized description with the destination's full path, the source,
        /// destination and base revision specs, and the localized automatic-rename text. A missing
        /// destination or base gives an empty spec for that side.
        /// </summary>
        string FileConflictToString(
            FileConflict conflict,
            MountPointWithPath mount)
        {
            string srcSpec = mRevSpecResolver.GetRevisionSpec(conflict.Src.RevInfo);
            string dstSpec = conflict.Dst == null ?
                string.Empty : mRevSpecResolver.GetRevisionSpec(conflict.Dst.RevInfo);
            string baseSpec = conflict.Base == null ?
                string.Empty : mRevSpecResolver.GetRevisionSpec(conflict.Base);

            return string.Format(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.FileConflictDescrEnhanced),
                mount.GetFullCmPath(conflict.Dst.Path),
                srcSpec,
                dstSpec,
                baseSpec,
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AutomaticRename));
        }

        /// <summary>
        /// Lays out a title line, then an indented source line and an indented destination line,
        /// the same shape as GetDirectoryConflictMessage. The paths here are the diffs' own,
        /// without the mount prefix that the raw fields use.
        /// </summary>
        string DeleteDeleteWarningToString(DeleteDeleteWarning warning)
        {
            DiffChanged srcDiff = warning.SrcDelete as DiffChanged;
            DiffChanged dstDiff = warning.DstDelete as DiffChanged;

            return string.Format(
                "{0}: \n\t{1}: {2}\n\t{3}: {4}",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteDeleteWarning),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Source),
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletedPath),srcDiff.Path),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Destination),
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletedAndLocallyDeletedPath),
                        dstDiff.Path));
        }

        /// <summary>
        /// The text uses the raw paths, while the raw fields and XML use the full paths.
        /// </summary>
        string PathInConflictWarningToString(PathInConflictWarning warning)
        {
            string currentPath = warning.Diff.Path;
            string newPath = warning.NewName;

            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PathInConflictWarning),
                currentPath, newPath);
        }

        /// <summary>
        /// Builds "path#revspec" from the diff's own path without the mount, unlike the operation
        /// texts further down.
        /// </summary>
        string DiscardedDeleteWarningToString(DiffChanged deleted)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedDeleteWiningMessageEnhanced),
                GetRevInfoString(deleted.RevInfo, deleted.Path));
        }

        string DiscardedChangedWarningToString(DiffChanged changed)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedChangedWiningMessageEnhanced),
                GetRevInfoString(changed.RevInfo, changed.Path));
        }

        string DiscardedFSProtectionWarningToString(DiffChanged changed)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedFSProtectionWiningMessageEnhanced),
                GetRevInfoString(changed.RevInfo, changed.Path));
        }

        /// <summary>
        /// Passes three arguments: "path#revspec" for the moved path, then the source path, then
        /// the moved path again.
        /// </summary>
        string DiscardedMoveWarningToString(DiffMoved moved)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedMoveWarningMessageEnhanced),
                GetRevInfoString(moved.RevInfo, moved.Path), moved.SrcPath, moved.Path);
        }

        /// <summary>
        /// The first format argument is "fullpath#revspec", so the message names both the item and
        /// its revision.
        /// </summary>
        string FsOperationToString(DiffChanged fsProtToApply,
            MountPointWithPath mount)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FirstPermissionsMergeReported),
                GetRevInfoString(fsProtToApply.RevInfo,
                    mount.GetFullCmPath(fsProtToApply.Path)));
        }

        string AddOperationToString(DiffChanged addToApply,
            MountPointWithPath mount)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FirstAddMergeReported),
                GetRevInfoString(addToApply.RevInfo,
                    mount.GetFullCmPath(addToApply.Path)));
        }

        string DeleteOperationToString(DiffChanged delToApply,
            MountPointWithPath mount)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FirstDeleteMergeReported),
                GetRevInfoString(delToApply.RevInfo,
                    mount.GetFullCmPath(delToApply.Path)));
        }

        /// <summary>
        /// Only the two full paths are passed; no revision spec appears in the move text.
        /// </summary>
        string MoveOperationToString(DiffMoved moveToApply,
            MountPointWithPath mount)
        {
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FirstMoveMergeReported),
                mount.GetFullCmPath(moveToApply.SrcPath),
                mount.GetFullCmPath(moveToApply.Path));
        }

        /// <summary>
        /// For path /src/a.txt this gives "/src/a.txt#" followed by the resolver's spec for
        /// revInfo.
        /// </summary>
        string GetRevInfoString(
            RevisionInfo revInfo, string path)
        {
            return path + "#" + mRevSpecResolver.GetRevisionSpec(revInfo);
        }

        /// <summary>
        /// Produces "title: ", then a tabbed localized Source label with the source operation and a
        /// tabbed Destination label with the destination operation, on separate lines. The
        /// explanation is not part of this text; it appears only in the raw fields.
        /// </summary>
        static string GetDirectoryConflictMessage(DirectoryConflictUserInfo conflictUserInfo)
        {
            return string.Format(
                "{0}: \n\t{1}: {2}\n\t{3}: {4}",
                conflictUserInfo.ConflictTitle,
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.Source),
                conflictUserInfo.SourceOperation,
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Destination),
                conflictUserInfo.DestinationOperation);
        }

        /// <summary>
        /// Pairs a merge result with the mount its relative paths must be resolved against, as
        /// built by CombineMergeResults.
        /// </summary>
        class ExtendedMergeResult
        {
            internal MergeResult Result;
            internal MountPointWithPath Mount;
        }

        /// <summary>
        /// First raw field of every status line.
        /// </summary>
        const string STATUS_PREFIX = "STATUS";

        /// <summary>
        /// Status codes, the second raw field of status lines, chosen in PrintStatus.
        /// </summary>
        const string STATUS_NO_MERGES = "NO_MERGES_DETECTED";
        const string STATUS_ALREADY_CONNECTED = "ALREADY_CONNECTED";
        const string STATUS_NOT_CONNECTED = "NOT_CONNECTED";
        const string STATUS_INVALID_INTERVAL = "INVALID_INTERVAL";

        /// <summary>
        /// First raw field of contributor lines; the role codes below are the second.
        /// </summary>
        const string CONTRIBUTORS_PREFIX = "CONTRIBUTOR";

        const string CONTRIBUTORS_SOURCE = "SRC";
        const string CONTRIBUTORS_DESTINATION = "DST";
        const string CONTRIBUTORS_ANCESTOR = "BASE";

        /// <summary>
        /// First raw field of every directory conflict line; its value is DIR_CONFLICT in spite of
        /// the constant's name.
        /// </summary>
        const string DIR_CONFLIT = "DIR_CONFLICT";

        /// <summary>
        /// Conflict kind codes, the second raw field of directory conflict lines and the kind
        /// stored in XML entries.
        /// </summary>
        const string ADD_MOVE_CONFLICT = "ADD_MV";
        const string CHANGE_DELETE_CONFLICT = "CHG_RM";
        const string CYCLE_MOVE_CONFLICT = "CYCLE";
        const string DELETE_CHANGE_CONFLICT = "RM_CHG";
        const string DELETE_MOVE_CONFLICT = "RM_MV";
        const string DIVERGENT_MOVE_CONFLICT = "DIV_MV";
        const string EVIL_TWIN_CONFLICT = "EVIL";
        const string LOADED_TWICE_CONFLICT = "TWICE";
        const string MOVE_ADD_CONFLICT = "MV_ADD";
        const string MOVE_DELETE_CONFLICT = "MV_RM";
        const string MOVE_EVIL_TWIN_CONFLICT = "MV_EVIL";
        const string XLINK_CONFLICT = "XLINK";

        /// <summary>
        /// Operation codes that precede each side's paths in directory conflict lines and name the
        /// operation in APPLY and discarded warning lines.
        /// </summary>
        const string DIFF_FSPROT = "FSPROT";
        const string DIFF_ADDED = "ADD";
        const string DIFF_DELETED = "RM";
        const string DIFF_MOVED = "MV";
        const string DIFF_CHANGED = "CHG";

        /// <summary>
        /// First raw field of file conflict lines and the kind of XML file conflict entries.
        /// </summary>
        const string FILE_CONFLICT = "FILE_CONFLICT";
        const string FILE_MODIFIED_ON_SOURCE = "FILE_SRC";

        /// <summary>
        /// First raw field of every operation-to-apply line; the operation code follows it.
        /// </summary>
        const string TO_APPLY = "APPLY";

        /// <summary>
        /// Warning codes; the discarded warning lines add an operation code as their second field.
        /// </summary>
        const string DELETE_DELETE_WARNING = "RM_RM_WARN";
        const string PATH_IN_CONFLICT_WARNING = "PATH_CONFLICT_WARN";
        const string DISCARDED_OPERTAION_WARNING = "DIS_OP_WARN";

        /// <summary>
        /// Both set once in the constructor and shared by every call on this instance.
        /// </summary>
        RevisionSpecResolver mRevSpecResolver;
        ICmdNotifier mCmdNotifier;
    }
}
