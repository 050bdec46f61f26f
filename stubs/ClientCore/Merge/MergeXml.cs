// Stand-in for the vendor's client library: the XML report of a merge (--xml output of merge).
using System.Xml.Serialization;

namespace Codice.Client.BaseCommands.Merge.Xml
{
    [XmlRoot("Merge")]
    public class Merge
    {
        [XmlArray("Added"), XmlArrayItem("Item")]
        public List<MergeItem> Added { get; set; } = new List<MergeItem>();

        [XmlArray("Deleted"), XmlArrayItem("Item")]
        public List<MergeItem> Deleted { get; set; } = new List<MergeItem>();

        [XmlArray("Changed"), XmlArrayItem("Item")]
        public List<MergeItem> Changed { get; set; } = new List<MergeItem>();

        [XmlArray("Moved"), XmlArrayItem("Item")]
        public List<MovedMergeItem> Moved { get; set; } = new List<MovedMergeItem>();

        [XmlArray("PermissionsChanged"), XmlArrayItem("Item")]
        public List<MergeItem> PermissionsChanged { get; set; } = new List<MergeItem>();

        [XmlArray("DirConflicts"), XmlArrayItem("Conflict")]
        public List<ConflictedItem> DirConflicts { get; set; } = new List<ConflictedItem>();

        [XmlArray("FileConflicts"), XmlArrayItem("Conflict")]
        public List<ConflictedItem> FileConflicts { get; set; } = new List<ConflictedItem>();

        [XmlArray("Warnings"), XmlArrayItem("Warning")]
        public List<Warning> Warnings { get; set; } = new List<Warning>();
    }

    /// <summary>One item of the report: a file revision, or an xlink with its target repository.</summary>
    public class MergeItem
    {
        public string Path { get; set; }

        public string Server { get; set; }

        public long RevisionId { get; set; } = -1;

        public long ItemId { get; set; } = -1;

        public long Changeset { get; set; } = -1;

        public bool IsXlink { get; set; }

        /// <summary>Repository an xlink points to ("rep@server"); empty for files.</summary>
        public string XlinkRepository { get; set; }

        public static MergeItem BuildForFile(string path, string server, RevisionInfo revInfo)
        {
            MergeItem result = new MergeItem();
            result.Path = path;
            result.Server = server;
            result.Fill(revInfo);
            return result;
        }

        public static MergeItem BuildForXlink(string path, RepositorySpec xlinkRepSpec)
        {
            MergeItem result = new MergeItem();
            result.Path = path;
            result.IsXlink = true;

            if (xlinkRepSpec != null)
            {
                result.Server = xlinkRepSpec.Server;
                result.XlinkRepository = xlinkRepSpec.ToString();
            }

            return result;
        }

        protected void Fill(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return;

            RevisionId = revInfo.Id;
            ItemId = revInfo.ItemId;
            Changeset = revInfo.Changeset;
        }
    }

    public class MovedMergeItem : MergeItem
    {
        public MovedMergeItem()
        {
        }

        public MovedMergeItem(string srcPath, string dstPath, string server, RevisionInfo revInfo)
        {
            SrcPath = srcPath;
            Path = dstPath;
            Server = server;
            Fill(revInfo);
        }

        public string SrcPath { get; set; }

        public string DstPath
        {
            get { return Path; }
            set { Path = value; }
        }
    }

    /// <summary>One side of a conflict in the report.</summary>
    public class ConflictSide
    {
        public string Status { get; set; }

        public string Path { get; set; }

        /// <summary>Origin of a move; empty for other operations.</summary>
        public string SrcPath { get; set; }

        public long RevisionId { get; set; } = -1;

        public long Changeset { get; set; } = -1;

        internal static ConflictSide Build(Difference diff, MountPointWithPath mount)
        {
            if (diff == null)
                return null;

            ConflictSide result = new ConflictSide();
            result.Status = diff.Status.ToString();
            result.Path = GetPath(diff.Path, mount);

            DiffMoved moved = diff as DiffMoved;
            if (moved != null)
                result.SrcPath = GetPath(moved.SrcPath, mount);

            if (diff.RevInfo != null)
            {
                result.RevisionId = diff.RevInfo.Id;
                result.Changeset = diff.RevInfo.Changeset;
            }

            return result;
        }

        static string GetPath(string path, MountPointWithPath mount)
        {
            return mount == null ? path : mount.GetFullCmPath(path);
        }
    }

    public class ConflictedItem
    {
        public string Type { get; set; }

        public ConflictSide Src { get; set; }

        public ConflictSide Dst { get; set; }

        public static ConflictedItem Build(
            string type, Difference src, Difference dst, MountPointWithPath mount)
        {
            ConflictedItem result = new ConflictedItem();
            result.Type = type;
            result.Src = ConflictSide.Build(src, mount);
            result.Dst = ConflictSide.Build(dst, mount);
            return result;
        }
    }

    public class Warning
    {
        public string Type { get; set; }

        public string Path { get; set; }

        /// <summary>Second path of warnings that involve two (moves, delete-delete, renames).</summary>
        public string DstPath { get; set; }

        public static Warning Build(string type, string path)
        {
            return new Warning { Type = type, Path = path };
        }

        public static Warning BuildForMoved(string type, string srcPath, string dstPath)
        {
            return new Warning { Type = type, Path = srcPath, DstPath = dstPath };
        }
    }
}
