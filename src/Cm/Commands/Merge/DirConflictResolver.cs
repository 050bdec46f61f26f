/*
 * Applies a user's chosen resolution to one directory conflict of a merge, picked by its 1-based
 * position among unsolved directory conflicts. Positions count through the top merge first and
 * then, depth first, through the merges of resolved writable xlinks. ResolveConflict turns the
 * position into a zero-based index, and DoResolveConflict walks the nested results with a running
 * offset. The conflict found is resolved in place and recorded in the solved list. The merge is
 * recalculated when the resolution alters it, and a changed xlink merge result is stored back on
 * its parent conflict.
 */
using System;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Serialization;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Merge
{
    internal static class DirConflictResolver
    {
        internal static MergeResult ResolveConflict(
            WorkspaceInfo wkInfo,
            MergeCmdImpl mergeCmdImpl,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray solvedConflicts,
            string conflictToResolve,
            string resolutionOption,
            string resolutionInfo)
        {
            // Example: "3" becomes index 2.
            int conflictIndex = GetConflictToResolveIndex(conflictToResolve);
            int baseIndex = 0;

            MergeResult result = DoResolveConflict(wkInfo, mergeCmdImpl, mergeSource, mergeResult, mount,
                changedTree, storeMergeProgress, cloakedRulesLoader, solvedConflicts, conflictIndex,
                resolutionOption, resolutionInfo, ref baseIndex);

            // A null result while conflicts exist means the index ran past every level. A null
            // mergeResult or a null conflict set just returns null.
            if (result == null && mergeResult != null && mergeResult.ResultConflicts != null)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictIndex);

            return result;
        }

        static MergeResult DoResolveConflict(
            WorkspaceInfo wkInfo,
            MergeCmdImpl mergeCmdImpl,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray solvedConflicts,
            int conflictIndex,
            string resolutionOption,
            string resolutionInfo,
            ref int baseIndex)
        {
            // This is to find it recursively if we have writable xlinks with xlink writable xlinks and so on.
            // We basically need to keep track of conflictIndex being exhausted at some point with different
            // mergesources.

            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return null;

            IList dirConfictList = mergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts();

            // The index is relative to this level, because baseIndex holds how many unsolved
            // conflicts earlier levels have already counted. Example: the top level has 2 and the
            // user asks for 4 (index 3); 3 - 0 is not below 2, so baseIndex becomes 2, and a first
            // resolved xlink with 3 conflicts gets position 3 - 2 = 1.
            if (conflictIndex - baseIndex < dirConfictList.Count)
            {
                DirectoryConflict conflict = dirConfictList[conflictIndex - baseIndex] as DirectoryConflict;
                DoResolveConflict(mergeSource, mergeResult, solvedConflicts, conflict, resolutionOption, resolutionInfo);
                return UpdateMergeResultIfNeeded(wkInfo, mergeCmdImpl, mergeSource, mergeResult, mount, changedTree,
                    storeMergeProgress, solvedConflicts, conflict, cloakedRulesLoader);
            }

            // baseIndex is passed by ref, so each later sibling xlink keeps counting after the
            // conflicts seen here and in nested levels.
            baseIndex += dirConfictList.Count;

            // Not found here: null lets the caller go on to the next sibling xlink.
            if (mergeResult.ResultConflicts.WritableXlinkConflicts.Count == 0)
                return null;

            foreach (ClientWritableXlinkConflict writableXlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                // Only xlink conflicts that are already resolved have their merge result searched.
                if (writableXlinkConflict.IsResolved())
                {
                    MergeResult mResult = DoResolveConflict(wkInfo, mergeCmdImpl, writableXlinkConflict.XlinkMergeSource,
                        writableXlinkConflict.XlinkMergeResult,
                        XlinkMountPointBuilder.BuildXlinkMountPoint(writableXlinkConflict, mount),
                        changedTree, storeMergeProgress, cloakedRulesLoader, writableXlinkConflict.ResolvedConflicts, conflictIndex,
                        resolutionOption, resolutionInfo, ref baseIndex);

                    if (mResult != null)
                    {
                        // The xlink's result may have been recalculated, so it replaces the old
                        // one. The parent result is returned unchanged so that callers see a
                        // non-null success.
                        writableXlinkConflict.XlinkMergeResult = mResult;
                        return mergeResult;
                    }
                }
            }

            return null;
        }

        static MergeResult UpdateMergeResultIfNeeded(
            WorkspaceInfo wkInfo,
            MergeCmdImpl mergeCmdImpl,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            DirectoryConflict conflict,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // When we find a merge derived from another merge (xlink)
            // it means that the conflicts are solved because of the dirconflict resolution,
            // but we need to recalculate the merge, as it has been severed because
            // it was incomplete.
            if (!conflict.IsResolved() || !conflict.ResolutionChangesMergeResult())
                return mergeResult;

            // The solved list, which now holds this conflict, is passed in so the recalculated
            // merge keeps the resolutions made so far.
            return mergeCmdImpl.FindMerge(wkInfo, mergeSource, mount, changedTree,
                storeMergeProgress, solvedConflicts, cloakedRulesLoader);
        }

        static void DoResolveConflict(
            MergeSource mergeSource,
            MergeResult mergeResult,
            IList solvedConflicts,
            DirectoryConflict conflict,
            string resolutionOption,
            string resolutionInfo)
        {
            // The event is recorded before the resolution is applied, even when applying it then
            // throws.
            TrackMergeEvent.DirectoryConflict(mergeSource.repInfo.GetRepSpec(), conflict);

            DoResolveConflict(conflict, resolutionOption, resolutionInfo);

            // A conflict resolved again is not added to the list a second time.
            if (solvedConflicts.Contains(conflict))
                return;

            solvedConflicts.Add(conflict);
        }

        static void DoResolveConflict(
            DirectoryConflict conflict,
            string resolutionOption,
            string resolutionInfo)
        {
            // Checked first because ToLower would throw on null.
            if (resolutionOption == null)
                throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

            // Each option needs a conflict that supports it: src and dst need
            // KeepSrcDstResolutionConflict, and rename needs IRenameResolution plus a non-empty
            // new name. A mismatch or an unknown option throws WRONG_RESOLUTION_OPTION.
            switch (resolutionOption.ToLower())
            {
                case SRC_RESOLUTION:
                    KeepSrcDstResolutionConflict srcResolutionConflict = conflict as KeepSrcDstResolutionConflict;
                    if (srcResolutionConflict == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

                    srcResolutionConflict.KeepSource();
                    break;
                case DST_RESOLUTION:
                    KeepSrcDstResolutionConflict dstResolutionConflict = conflict as KeepSrcDstResolutionConflict;
                    if (dstResolutionConflict == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

                    dstResolutionConflict.KeepDestination();
                    break;
                case RENAME_RESOLUTION:
                    IRenameResolution renameConflict = conflict as IRenameResolution;
                    if (renameConflict == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

                    if (resolutionInfo == null || resolutionInfo == string.Empty)
                        throw new CmClientException("WRONG_RESOLUTION_INFO", resolutionInfo, resolutionOption);

                    renameConflict.RenameDestination(resolutionInfo);
                    break;
                default:
                    throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);
            }
        }

        static int GetConflictToResolveIndex(string conflictToResolve)
        {
            if (conflictToResolve == null || conflictToResolve == string.Empty)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve);

            int index = -1;
            try
            {
                // Parse failures, including overflow, become WRONG_CONFLICT_TO_RESOLVE. Example:
                // "0" gives -1, which is rejected below, as is any negative number.
                index = int.Parse(conflictToResolve) - UI_COUNTER_OFFSET;
            }
            catch (Exception)
            {
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve);
            }

            if (index < 0)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve);

            return index;
        }

        const string SRC_RESOLUTION = "src";
        const string DST_RESOLUTION = "dst";
        const string RENAME_RESOLUTION = "rename";

        const int UI_COUNTER_OFFSET = 1;
    }
}
