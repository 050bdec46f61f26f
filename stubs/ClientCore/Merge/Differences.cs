// Stand-in for the vendor's client library: differences between two trees (changed, moved, xlink changed).
using Codice.Client.Commands.Xlinks;

namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// One item that differs between two trees. Paths are repository paths relative to the
    /// mount the difference belongs to ("/dir/file.txt").
    /// </summary>
    public class Difference
    {
        public enum DiffNodeStatus
        {
            Unknown = 0,
            Added = 1,
            Changed = 2,
            Deleted = 3,
            Moved = 4,
            Modified = 5,
            FSProtectionChanged = 6
        }

        public DiffNodeStatus Status { get; set; }

        public string Path { get; set; }

        public bool IsDirectory { get; set; }

        public long ItemId { get; set; }

        /// <summary>Revision on the side the difference describes (may be null for a delete).</summary>
        public RevisionInfo RevInfo { get; set; }

        /// <summary>Revision the difference is computed against (null when there is none).</summary>
        public RevisionInfo Base { get; set; }

        /// <summary>Unix-style permission bits; -1 or -2 mean there is no value.</summary>
        public int ItemFSProtection { get; set; } = -1;

        public int BaseItemFSProtection { get; set; } = -1;

        public bool IsItemFSProtectionChanged
        {
            get
            {
                return ItemFSProtection != BaseItemFSProtection
                    && ItemFSProtection >= 0
                    && BaseItemFSProtection >= 0;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Status, Path);
        }
    }

    /// <summary>An added, changed or deleted item (also used for permission changes).</summary>
    public class DiffChanged : Difference
    {
        public DiffChanged()
        {
        }

        public DiffChanged(DiffNodeStatus status, string path, RevisionInfo revInfo)
        {
            Status = status;
            Path = path;
            RevInfo = revInfo;
            if (revInfo != null)
                ItemId = revInfo.ItemId;
        }
    }

    /// <summary>
    /// A moved item: Path equals DstPath (the current location); SrcPath is where it came from.
    /// </summary>
    public class DiffMoved : Difference
    {
        public DiffMoved()
        {
            Status = DiffNodeStatus.Moved;
        }

        public DiffMoved(string srcPath, string dstPath,
            RevisionInfo srcRevInfo, RevisionInfo dstRevInfo) : this()
        {
            SrcPath = srcPath;
            DstPath = dstPath;
            SrcRevInfo = srcRevInfo;
            DstRevInfo = dstRevInfo;
            if (dstRevInfo != null)
                ItemId = dstRevInfo.ItemId;
            else if (srcRevInfo != null)
                ItemId = srcRevInfo.ItemId;
        }

        public string SrcPath { get; set; }

        public string DstPath
        {
            get { return Path; }
            set { Path = value; }
        }

        public RevisionInfo SrcRevInfo { get; set; }

        public RevisionInfo DstRevInfo
        {
            get { return RevInfo; }
            set { RevInfo = value; }
        }
    }

    /// <summary>An xlink whose target changed (or was added / deleted).</summary>
    public class DiffXlinkChanged : DiffChanged
    {
        public ClientXlink Xlink { get; set; }

        /// <summary>The xlink on the other side; null when the xlink was added.</summary>
        public ClientXlink BaseXlink { get; set; }
    }
}
