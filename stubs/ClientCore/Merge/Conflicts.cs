// Stand-in for the vendor's client library: merge conflicts (directory and file), warnings and the merge tree result.
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Newtonsoft.Json;

namespace Codice.CM.Common.Merge
{
    /// <summary>Base of every conflict a merge can report.</summary>
    public abstract class MergeConflict
    {
    }

    /// <summary>A conflict the user solves by keeping the source or the destination side.</summary>
    public interface IKeepSrcDstResolution
    {
        void KeepSource();
        void KeepDestination();
    }

    /// <summary>A conflict the user may also solve by giving the destination item a new name.</summary>
    public interface IRenameResolution
    {
        void RenameDestination(string newName);
    }

    public enum DirectoryConflictResolution
    {
        NotSolved = 0,
        KeepSource = 1,
        KeepDestination = 2,
        RenameDestination = 3
    }

    /// <summary>
    /// A conflict between a change to the directory structure on the source and another on the
    /// destination. SrcDiff/DstDiff are the two differences involved.
    /// </summary>
    public abstract class DirectoryConflict : MergeConflict
    {
        protected DirectoryConflict()
        {
        }

        protected DirectoryConflict(Difference src, Difference dst)
        {
            SrcDiff = src;
            DstDiff = dst;
        }

        public Difference SrcDiff { get; set; }

        public Difference DstDiff { get; set; }

        public Difference Src
        {
            get { return SrcDiff; }
        }

        public Difference Dst
        {
            get { return DstDiff; }
        }

        [JsonProperty]
        public DirectoryConflictResolution Resolution { get; protected set; }

        /// <summary>New name of the destination item when the conflict was solved by renaming.</summary>
        [JsonProperty]
        public string NewName { get; protected set; }

        public long GetSrcItemId()
        {
            if (SrcDiff != null)
                return SrcDiff.ItemId;

            return DstDiff == null ? -1 : DstDiff.ItemId;
        }

        public bool IsResolved()
        {
            return Resolution != DirectoryConflictResolution.NotSolved;
        }

        /// <summary>
        /// Every resolution removes or changes one of the two operations, so the merge must be
        /// calculated again once the conflict is solved.
        /// </summary>
        public virtual bool ResolutionChangesMergeResult()
        {
            return IsResolved();
        }
    }

    public abstract class KeepSrcDstResolutionConflict : DirectoryConflict, IKeepSrcDstResolution
    {
        protected KeepSrcDstResolutionConflict()
        {
        }

        protected KeepSrcDstResolutionConflict(Difference src, Difference dst) : base(src, dst)
        {
        }

        public void KeepSource()
        {
            Resolution = DirectoryConflictResolution.KeepSource;
            NewName = null;
        }

        public void KeepDestination()
        {
            Resolution = DirectoryConflictResolution.KeepDestination;
            NewName = null;
        }

        /// <summary>
        /// Shared by the conflicts that accept a rename: an empty name or one with a path
        /// separator leaves the conflict unsolved.
        /// </summary>
        protected void DoRenameDestination(string newName)
        {
            if (string.IsNullOrEmpty(newName))
                return;

            if (newName.IndexOf('/') >= 0 || newName.IndexOf('\\') >= 0)
                return;

            Resolution = DirectoryConflictResolution.RenameDestination;
            NewName = newName;
        }
    }

    /// <summary>An item added on one side collides with an item moved to the same path on the other.</summary>
    public class AddMoveConflict : KeepSrcDstResolutionConflict, IRenameResolution
    {
        public AddMoveConflict()
        {
        }

        public AddMoveConflict(Difference src, Difference dst, bool bIsAddMove) : base(src, dst)
        {
            IsAddMove = bIsAddMove;
        }

        /// <summary>True: added on the source, moved on the destination; false: the other way round.</summary>
        public bool IsAddMove { get; set; }

        public void RenameDestination(string newName)
        {
            DoRenameDestination(newName);
        }
    }

    /// <summary>An item changed on one side and deleted (or its parent deleted) on the other.</summary>
    public class ChangeDeleteConflict : KeepSrcDstResolutionConflict
    {
        public ChangeDeleteConflict()
        {
        }

        public ChangeDeleteConflict(Difference src, Difference dst, bool bIsChangeDelete) : base(src, dst)
        {
            IsChangeDelete = bIsChangeDelete;
        }

        /// <summary>True: changed on the source, deleted on the destination.</summary>
        public bool IsChangeDelete { get; set; }
    }

    /// <summary>Two moves that would put a directory inside itself.</summary>
    public class CycleMoveConflict : KeepSrcDstResolutionConflict
    {
        public CycleMoveConflict()
        {
        }

        public CycleMoveConflict(DiffMoved src, DiffMoved dst) : base(src, dst)
        {
        }

        public new DiffMoved Src
        {
            get { return SrcDiff as DiffMoved; }
        }

        public new DiffMoved Dst
        {
            get { return DstDiff as DiffMoved; }
        }
    }

    /// <summary>The same item moved to two different places.</summary>
    public class DivergentMoveConflict : KeepSrcDstResolutionConflict
    {
        public DivergentMoveConflict()
        {
        }

        public DivergentMoveConflict(DiffMoved src, DiffMoved dst) : base(src, dst)
        {
        }

        public new DiffMoved Src
        {
            get { return SrcDiff as DiffMoved; }
        }

        public new DiffMoved Dst
        {
            get { return DstDiff as DiffMoved; }
        }
    }

    /// <summary>Two different items added (or moved, when IsMovedEvilTwin) to the same path.</summary>
    public class EvilTwinConflict : KeepSrcDstResolutionConflict, IRenameResolution
    {
        public EvilTwinConflict()
        {
        }

        public EvilTwinConflict(Difference src, Difference dst, bool bIsMovedEvilTwin) : base(src, dst)
        {
            IsMovedEvilTwin = bIsMovedEvilTwin;
        }

        public bool IsMovedEvilTwin { get; set; }

        public void RenameDestination(string newName)
        {
            DoRenameDestination(newName);
        }
    }

    /// <summary>The same item would be loaded twice in the tree.</summary>
    public class LoadedTwiceConflict : KeepSrcDstResolutionConflict, IRenameResolution
    {
        public LoadedTwiceConflict()
        {
        }

        public LoadedTwiceConflict(Difference src, Difference dst) : base(src, dst)
        {
        }

        public void RenameDestination(string newName)
        {
            DoRenameDestination(newName);
        }
    }

    /// <summary>An item moved on one side and deleted on the other.</summary>
    public class MoveDeleteConflict : KeepSrcDstResolutionConflict
    {
        public MoveDeleteConflict()
        {
        }

        public MoveDeleteConflict(Difference src, Difference dst, bool bIsMoveDelete) : base(src, dst)
        {
            IsMoveDelete = bIsMoveDelete;
        }

        /// <summary>True: moved on the source, deleted on the destination.</summary>
        public bool IsMoveDelete { get; set; }
    }

    /// <summary>A read-only xlink whose target changed on both sides.</summary>
    public class ReadonlyXlinkConflict : KeepSrcDstResolutionConflict
    {
        public ReadonlyXlinkConflict()
        {
        }

        public ReadonlyXlinkConflict(Difference src, Difference dst) : base(src, dst)
        {
        }
    }

    /// <summary>A file changed on both sides (or changed on the source only, for FilesModifiedOnSource).</summary>
    public class FileConflict : MergeConflict
    {
        public FileConflict()
        {
        }

        public FileConflict(Difference src, Difference dst, RevisionInfo baseRevInfo)
        {
            Src = src;
            Dst = dst;
            Base = baseRevInfo;
        }

        public Difference Src { get; set; }

        public Difference Dst { get; set; }

        public RevisionInfo Base { get; set; }
    }

    /// <summary>The same item deleted on both sides.</summary>
    public class DeleteDeleteWarning
    {
        public DeleteDeleteWarning()
        {
        }

        public DeleteDeleteWarning(Difference srcDelete, Difference dstDelete)
        {
            SrcDelete = srcDelete;
            DstDelete = dstDelete;
        }

        public Difference SrcDelete { get; set; }

        public Difference DstDelete { get; set; }
    }

    /// <summary>An item that is put under a new name because its path is taken.</summary>
    public class PathInConflictWarning
    {
        public PathInConflictWarning()
        {
        }

        public PathInConflictWarning(Difference diff, string newName)
        {
            Diff = diff;
            NewName = newName;
        }

        public Difference Diff { get; set; }

        public string NewName { get; set; }
    }

    /// <summary>
    /// A writable xlink whose target changed on both sides: it is merged on its own, with its
    /// own source, result and solved conflicts.
    /// </summary>
    public class ClientWritableXlinkConflict : MergeConflict
    {
        public ClientWritableXlinkConflict()
        {
            ResolvedConflicts = new MergeConflictArray();
        }

        /// <summary>Path of the xlink, relative to the mount that holds it.</summary>
        public string Path { get; set; }

        public DiffXlinkChanged SrcDiff { get; set; }

        public DiffXlinkChanged DstDiff { get; set; }

        public MergeSource XlinkMergeSource { get; set; }

        public MergeResult XlinkMergeResult { get; set; }

        public MergeConflictArray ResolvedConflicts { get; set; }

        /// <summary>Resolved when the merge of the xlinked repository could be calculated.</summary>
        public bool IsResolved()
        {
            return XlinkMergeSource != null && XlinkMergeResult != null;
        }
    }

    /// <summary>Everything a merge calculation found: operations to apply, conflicts and warnings.</summary>
    public class MergeTreeResult
    {
        public List<MergeConflict> DirectoryConflicts { get; set; } = new List<MergeConflict>();
        public List<FileConflict> FileConflicts { get; set; } = new List<FileConflict>();
        public List<FileConflict> FilesModifiedOnSource { get; set; } = new List<FileConflict>();
        public List<DiffChanged> AddsToApply { get; set; } = new List<DiffChanged>();
        public List<DiffChanged> DeletesToApply { get; set; } = new List<DiffChanged>();
        public List<DiffMoved> MovesToApply { get; set; } = new List<DiffMoved>();
        public List<DiffChanged> FSProtectionsToApply { get; set; } = new List<DiffChanged>();
        public List<DiffChanged> DiscardedChangedsWarnings { get; set; } = new List<DiffChanged>();
        public List<DiffChanged> DiscardedDeletesWarnings { get; set; } = new List<DiffChanged>();
        public List<DiffMoved> DiscardedMovesWarnings { get; set; } = new List<DiffMoved>();
        public List<DiffChanged> DiscardedFSProtectionsWarnings { get; set; } = new List<DiffChanged>();
        public List<DeleteDeleteWarning> DeleteDeleteWarnings { get; set; } = new List<DeleteDeleteWarning>();

        /// <summary>Spelled as the callers spell it.</summary>
        public List<PathInConflictWarning> PathInConflicWarnings { get; set; } = new List<PathInConflictWarning>();

        public List<ClientWritableXlinkConflict> WritableXlinkConflicts { get; set; } = new List<ClientWritableXlinkConflict>();
        public List<ReadonlyXlinkConflict> ReadonlyXlinkConflicts { get; set; } = new List<ReadonlyXlinkConflict>();

        /// <summary>Directory conflicts (read-only xlink ones included) not solved yet, in order.</summary>
        public List<MergeConflict> GetUnsolvedDirectoryConflicts()
        {
            List<MergeConflict> result = new List<MergeConflict>();

            foreach (MergeConflict conflict in DirectoryConflicts)
            {
                DirectoryConflict dirConflict = conflict as DirectoryConflict;
                if (dirConflict != null && dirConflict.IsResolved())
                    continue;

                result.Add(conflict);
            }

            foreach (ReadonlyXlinkConflict conflict in ReadonlyXlinkConflicts)
            {
                if (conflict.IsResolved() || result.Contains(conflict))
                    continue;

                result.Add(conflict);
            }

            return result;
        }

        /// <summary>Unsolved directory conflicts, leaving out the xlink ones.</summary>
        public List<MergeConflict> GetAllDirectoryConflictsWithoutXlinkConflicts()
        {
            return GetUnsolvedDirectoryConflicts()
                .Where(c => !(c is ReadonlyXlinkConflict))
                .ToList();
        }

        /// <summary>True when there is nothing to apply, nothing in conflict and nothing to warn about.</summary>
        public bool IsEmpty()
        {
            return GetUnsolvedDirectoryConflicts().Count == 0
                && FileConflicts.Count == 0
                && FilesModifiedOnSource.Count == 0
                && AddsToApply.Count == 0
                && DeletesToApply.Count == 0
                && MovesToApply.Count == 0
                && FSProtectionsToApply.Count == 0
                && DiscardedChangedsWarnings.Count == 0
                && DiscardedDeletesWarnings.Count == 0
                && DiscardedMovesWarnings.Count == 0
                && DiscardedFSProtectionsWarnings.Count == 0
                && DeleteDeleteWarnings.Count == 0
                && PathInConflicWarnings.Count == 0
                && WritableXlinkConflicts.Count == 0
                && ReadonlyXlinkConflicts.Count == 0;
        }
    }

    /// <summary>Thrown when a directory conflict resolution cannot be applied to the merge.</summary>
    public class CmConflictCannotBeResolvedException : Exception
    {
        public CmConflictCannotBeResolvedException(string message) : base(message)
        {
        }

        public CmConflictCannotBeResolvedException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>A merge link: which object (a changeset) an item revision was merged from.</summary>
    public class MergeLink
    {
        public ObjectInfo SourceObject { get; set; }

        public ObjectInfo DestinationObject { get; set; }

        public MergeChangeType Type { get; set; }
    }

    /// <summary>A merge that brought a revision of an item.</summary>
    public class RevisionMerge
    {
        public MergeLink Link { get; set; }

        public MergeChangeType Type { get; set; }
    }

    /// <summary>A merge link recorded in the workspace that the next checkin will create.</summary>
    public class PendingMergeLink
    {
        public MergeChangeType MergeType { get; set; }

        public long SourceChangesetId { get; set; }

        public Guid SourceChangesetGuid { get; set; }

        /// <summary>Changeset that ends an interval merge; -1 when it is not an interval.</summary>
        public long BaseChangesetId { get; set; } = -1;
    }

    /// <summary>Helpers on repository paths ("/dir/file").</summary>
    public static class MergePathOperations
    {
        /// <summary>Last segment of a repository path: "/a/b.txt" gives "b.txt", "/" gives "/".</summary>
        public static string GetName(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            string path = cmPath.Replace('\\', '/');
            if (path == "/")
                return path;

            path = path.TrimEnd('/');
            int index = path.LastIndexOf('/');
            return index < 0 ? path : path.Substring(index + 1);
        }

        /// <summary>Parent of a repository path: "/a/b.txt" gives "/a", "/a" gives "/".</summary>
        public static string GetParent(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            string path = cmPath.Replace('\\', '/').TrimEnd('/');
            int index = path.LastIndexOf('/');
            if (index <= 0)
                return "/";

            return path.Substring(0, index);
        }

        /// <summary>True when path is parent or the same as, or lies under parent.</summary>
        public static bool IsSameOrUnder(string path, string parent)
        {
            if (path == null || parent == null)
                return false;

            string p = path.Replace('\\', '/').TrimEnd('/');
            string root = parent.Replace('\\', '/').TrimEnd('/');

            if (root.Length == 0)
                return true;

            if (string.Equals(p, root, StringComparison.Ordinal))
                return true;

            return p.StartsWith(root + "/", StringComparison.Ordinal);
        }
    }
}
