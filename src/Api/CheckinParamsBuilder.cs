/*
 * Builds CheckinParams for check-ins and shelves of the workspace rooted at the constructor's
 * path. Both builders resolve paths through InputPathsNormalizer, so missing paths fall back to
 * the workspace root, and both stamp the local current time. A plain check-in recurses when no
 * paths are given or Recurse is true, while a shelve always carries KeepItems and Checkin.
 */
using System;

using Codice.Client.Api.Model;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.Api
{
    internal class CheckinParamsBuilder
    {
        internal CheckinParamsBuilder(string wkPath)
        {
            mWkPath = wkPath;
        }

        /// <summary>
        /// A null shelveData is tolerated: paths become the workspace root and the comment empty.
        /// </summary>
        internal CheckinParams BuildForShelve(ShelveCreateData shelveData)
        {
            return new CheckinParams
            {
                paths = InputPathsNormalizer.BuildSelectedPathsList(
                    mWkPath, shelveData?.Paths).ToArray(),
                flags = GetShelveFlags(shelveData),
                comment = shelveData?.Comment ?? string.Empty,
                time = DateTime.Now
            };
        }

        internal CheckinParams Build(CheckinData checkinData)
        {
            return new CheckinParams
            {
                paths = InputPathsNormalizer.BuildSelectedPathsList(
                    mWkPath, checkinData?.Paths).ToArray(),
                flags = GetFlags(checkinData),
                comment = GetComment(checkinData),
                time = DateTime.Now
            };
        }

        bool IsDefaultPath(CheckinData checkinData)
        {
            return checkinData == null ||
                 checkinData.Paths == null ||
                 checkinData.Paths.Length == 0;
        }

        CheckinFlags GetFlags(CheckinData checkinData)
        {
            if (HasRecurseFlag(checkinData))
                return CheckinFlags.Recursive;

            return CheckinFlags.None;
        }

        CheckinFlags GetShelveFlags(ShelveCreateData shelveCreateData)
        {
            CheckinFlags checkinFlags =
                CheckinFlags.KeepItems | CheckinFlags.Checkin;

            // Only an explicitly empty Paths array adds HandlePcFileConflicts. With a null
            // shelveData or null Paths the lifted comparison is false, so those cases omit the
            // flag even though they also target the workspace root.
            if (shelveCreateData?.Paths?.Length == 0)
                checkinFlags |= CheckinFlags.HandlePcFileConflicts;

            return checkinFlags;
        }

        bool HasRecurseFlag(CheckinData checkinData)
        {
            // Checking in the whole workspace always recurses, whatever Recurse says.
            if (IsDefaultPath(checkinData))
                return true;

            return checkinData.Recurse.HasValue && checkinData.Recurse.Value;
        }

        string GetComment(CheckinData checkinData)
        {
            if (checkinData == null || checkinData.Comment == null)
                return string.Empty;

            return checkinData.Comment;
        }

        string mWkPath;
    }
}
