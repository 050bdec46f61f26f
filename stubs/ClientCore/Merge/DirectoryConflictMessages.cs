// Stand-in for the vendor's client library: the texts that describe a directory conflict to the user.
namespace Codice.Client.BaseCommands.Merge
{
    public class DirectoryConflictUserInfo
    {
        public string ConflictTitle { get; set; }

        public string ConflictExplanation { get; set; }

        public string SourceOperation { get; set; }

        public string DestinationOperation { get; set; }
    }

    /// <summary>
    /// Builds the title, explanation and the two operations of each kind of directory
    /// conflict. Paths are shown from the workspace root (through the mount). A cherry pick
    /// calls its source "the cherry-picked changeset" instead of "the source".
    /// </summary>
    public static class DirectoryConflictMessages
    {
        public static DirectoryConflictUserInfo GetDirectoryConflictUserInfo(
            DirectoryConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            if (conflict == null)
                return null;

            EvilTwinConflict evilTwin = conflict as EvilTwinConflict;
            if (evilTwin != null)
                return evilTwin.IsMovedEvilTwin
                    ? GetMovedEvilTwinConflictUserInfo(evilTwin, mount, bIsCherrypickMerge)
                    : GetEvilTwinConflictUserInfo(evilTwin, mount, bIsCherrypickMerge);

            AddMoveConflict addMove = conflict as AddMoveConflict;
            if (addMove != null)
                return addMove.IsAddMove
                    ? GetAddMoveConflictUserInfo(addMove, mount, bIsCherrypickMerge)
                    : GetMoveAddConflictUserInfo(addMove, mount, bIsCherrypickMerge);

            ChangeDeleteConflict changeDelete = conflict as ChangeDeleteConflict;
            if (changeDelete != null)
                return changeDelete.IsChangeDelete
                    ? GetChangeDeleteConflictUserInfo(changeDelete, mount, bIsCherrypickMerge)
                    : GetDeleteChangeConflictUserInfo(changeDelete, mount, bIsCherrypickMerge);

            MoveDeleteConflict moveDelete = conflict as MoveDeleteConflict;
            if (moveDelete != null)
                return moveDelete.IsMoveDelete
                    ? GetMoveDeleteConflictUserInfo(moveDelete, mount, bIsCherrypickMerge)
                    : GetDeleteMoveConflictUserInfo(moveDelete, mount, bIsCherrypickMerge);

            CycleMoveConflict cycleMove = conflict as CycleMoveConflict;
            if (cycleMove != null)
                return GetCycleMoveConflictUserInfo(cycleMove, mount, bIsCherrypickMerge);

            DivergentMoveConflict divergentMove = conflict as DivergentMoveConflict;
            if (divergentMove != null)
                return GetDivergentMoveConflictUserInfo(divergentMove, mount, bIsCherrypickMerge);

            LoadedTwiceConflict loadedTwice = conflict as LoadedTwiceConflict;
            if (loadedTwice != null)
                return GetLoadedTwiceConflictUserInfo(loadedTwice, mount, bIsCherrypickMerge);

            ReadonlyXlinkConflict readonlyXlink = conflict as ReadonlyXlinkConflict;
            if (readonlyXlink != null)
                return GetReadonlyXlinkConflictUserInfo(readonlyXlink, bIsCherrypickMerge);

            return null;
        }

        public static DirectoryConflictUserInfo GetAddMoveConflictUserInfo(
            AddMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Add/Move conflict",
                "An item was added on {0} and another item was moved to the same location on the destination.",
                bIsCherrypickMerge,
                Added(Path(mount, conflict.Src)),
                Moved(mount, conflict.Dst));
        }

        public static DirectoryConflictUserInfo GetMoveAddConflictUserInfo(
            AddMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Move/Add conflict",
                "An item was moved on {0} to a location where another item was added on the destination.",
                bIsCherrypickMerge,
                Moved(mount, conflict.Src),
                Added(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetChangeDeleteConflictUserInfo(
            ChangeDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Change/Delete conflict",
                "An item was changed on {0} and deleted on the destination.",
                bIsCherrypickMerge,
                Changed(Path(mount, conflict.Src)),
                Deleted(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetDeleteChangeConflictUserInfo(
            ChangeDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Delete/Change conflict",
                "An item was deleted on {0} and changed on the destination.",
                bIsCherrypickMerge,
                Deleted(Path(mount, conflict.Src)),
                Changed(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetMoveDeleteConflictUserInfo(
            MoveDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Move/Delete conflict",
                "An item was moved on {0} and deleted on the destination.",
                bIsCherrypickMerge,
                Moved(mount, conflict.Src),
                Deleted(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetDeleteMoveConflictUserInfo(
            MoveDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Delete/Move conflict",
                "An item was deleted on {0} and moved on the destination.",
                bIsCherrypickMerge,
                Deleted(Path(mount, conflict.Src)),
                Moved(mount, conflict.Dst));
        }

        public static DirectoryConflictUserInfo GetCycleMoveConflictUserInfo(
            CycleMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Cycle move conflict",
                "The moves done on {0} and on the destination would put a directory inside itself.",
                bIsCherrypickMerge,
                Moved(mount, conflict.Src),
                Moved(mount, conflict.Dst));
        }

        public static DirectoryConflictUserInfo GetDivergentMoveConflictUserInfo(
            DivergentMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Divergent move conflict",
                "The same item was moved to different locations on {0} and on the destination.",
                bIsCherrypickMerge,
                Moved(mount, conflict.Src),
                Moved(mount, conflict.Dst));
        }

        public static DirectoryConflictUserInfo GetEvilTwinConflictUserInfo(
            EvilTwinConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Evil twin conflict",
                "Two different items with the same name were added on {0} and on the destination.",
                bIsCherrypickMerge,
                Added(Path(mount, conflict.Src)),
                Added(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetMovedEvilTwinConflictUserInfo(
            EvilTwinConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Moved evil twin conflict",
                "Two different items were moved to the same location on {0} and on the destination.",
                bIsCherrypickMerge,
                Moved(mount, conflict.Src),
                Moved(mount, conflict.Dst));
        }

        public static DirectoryConflictUserInfo GetLoadedTwiceConflictUserInfo(
            LoadedTwiceConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return Build(
                "Item loaded twice conflict",
                "The changes on {0} and on the destination would load the same item in two locations.",
                bIsCherrypickMerge,
                Added(Path(mount, conflict.Src)),
                Added(Path(mount, conflict.Dst)));
        }

        public static DirectoryConflictUserInfo GetReadonlyXlinkConflictUserInfo(
            ReadonlyXlinkConflict conflict, bool bIsCherrypickMerge)
        {
            return Build(
                "Xlink conflict",
                "A read-only xlink was changed on {0} and on the destination.",
                bIsCherrypickMerge,
                Changed(conflict.Src == null ? string.Empty : conflict.Src.Path),
                Changed(conflict.Dst == null ? string.Empty : conflict.Dst.Path));
        }

        static DirectoryConflictUserInfo Build(
            string title, string explanation, bool bIsCherrypickMerge,
            string sourceOperation, string destinationOperation)
        {
            return new DirectoryConflictUserInfo
            {
                ConflictTitle = title,
                ConflictExplanation = string.Format(explanation,
                    bIsCherrypickMerge ? "the cherry-picked changeset" : "the source"),
                SourceOperation = sourceOperation,
                DestinationOperation = destinationOperation
            };
        }

        static string Path(MountPointWithPath mount, Difference diff)
        {
            if (diff == null)
                return string.Empty;

            return mount == null ? diff.Path : mount.GetFullCmPath(diff.Path);
        }

        static string Added(string path)
        {
            return string.Format("Added {0}", path);
        }

        static string Changed(string path)
        {
            return string.Format("Changed {0}", path);
        }

        static string Deleted(string path)
        {
            return string.Format("Deleted {0}", path);
        }

        static string Moved(MountPointWithPath mount, Difference diff)
        {
            DiffMoved moved = diff as DiffMoved;
            if (moved == null)
                return string.Format("Moved {0}", Path(mount, diff));

            string srcPath = mount == null ? moved.SrcPath : mount.GetFullCmPath(moved.SrcPath);
            return string.Format("Moved from {0} to {1}", srcPath, Path(mount, moved));
        }
    }
}
