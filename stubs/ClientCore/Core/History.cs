// Stand-in for the vendor's client library: item history, move/removal realizations, log and annotate rows.
using Newtonsoft.Json;

namespace Codice.CM.Common
{
    /// <summary>One revision in an item's history.</summary>
    public class HistoryRevision : RepObjectInfo
    {
        public enum DataAvailability
        {
            AVAILABLE,
            ARCHIVED,
            PURGED,
            UNKNOWN,
        }

        public long ItemId { get; set; } = -1;
        /// <summary>Changeset number of the revision.</summary>
        public long ChangeSet { get; set; } = -1;
        public long BranchId { get; set; } = -1;
        public EnumRevisionType Type { get; set; }
        public bool InCheckOut { get; set; }
        public DataAvailability DataStatus { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>A branch that appears in an item's history.</summary>
    public class HistoryBranch
    {
        public long Id { get; set; }
        /// <summary>Full branch name, e.g. "/main/task".</summary>
        public string Name { get; set; }

        public HistoryBranch() { }
        public HistoryBranch(long id, string name) { Id = id; Name = name; }
    }

    /// <summary>The revisions of an item and the branches they were made on (by branch id).</summary>
    public class ItemHistory
    {
        public RepositorySpec RepSpec { get; set; }
        public long ItemId { get; set; } = -1;
        public List<HistoryRevision> Revisions { get; set; } = new List<HistoryRevision>();
        public Dictionary<long, HistoryBranch> Branches { get; set; } = new Dictionary<long, HistoryBranch>();
    }

    /// <summary>A move of an item, as found by "find moved".</summary>
    public class MoveRealizationInfo : RepObjectInfo
    {
        public long ItemId { get; set; } = -1;
        public string SrcCmPath { get; set; }
        public string DstCmPath { get; set; }
        /// <summary>Revision of the source parent directory.</summary>
        public RevisionInfo SrcDirRev { get; set; }
        /// <summary>Revision of the destination parent directory (its Changeset is where the move happened).</summary>
        public RevisionInfo DstDirRev { get; set; }
        public string SrcBranch { get; set; }
        public string DstBranch { get; set; }
    }

    /// <summary>A removal of an item, as found by "find removed".</summary>
    public class RemovedRealizationInfo : RepObjectInfo
    {
        public long ItemId { get; set; } = -1;
        public string CmPath { get; set; }
        /// <summary>Revision of the parent directory the item was removed from.</summary>
        public RevisionInfo DirRev { get; set; }
        public string Branch { get; set; }
    }

    /// <summary>Printable item type of a revision type.</summary>
    public static class StringItemType
    {
        public static string GetItemType(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.Directory: return "dir";
                case EnumRevisionType.Text: return "txt";
                case EnumRevisionType.Binary: return "bin";
                case EnumRevisionType.Symlink: return "sym";
                default: return type.ToString().ToLowerInvariant();
            }
        }
    }
}

namespace Codice.CM.Common.Info
{
    /// <summary>One line of an annotated file and the revision that last changed it.</summary>
    public class AnnotateInfo
    {
        public RevisionInfo Rev { get; set; }
        public string Content { get; set; }
        public bool IsMergeDstRev { get; set; }

        public AnnotateInfo() { }

        public AnnotateInfo(RevisionInfo rev, string content, bool isMergeDstRev)
        {
            Rev = rev;
            Content = content;
            IsMergeDstRev = isMergeDstRev;
        }
    }

    /// <summary>Branch names by id for one repository, cached.</summary>
    public class BranchNameResolver
    {
        readonly RepositoryInfo mRepInfo;
        readonly Dictionary<long, string> mCache = new Dictionary<long, string>();

        public BranchNameResolver(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
        }

        public string GetBranchName(long branchId)
        {
            string name;
            if (mCache.TryGetValue(branchId, out name))
                return name;
            name = LookupBranchName(branchId);
            mCache[branchId] = name;
            return name;
        }

        string LookupBranchName(long branchId)
        {
            BranchInfo branch = Codice.Client.Common.Store.RepositoryState.Of(mRepInfo).Branches.FirstOrDefault(b => b.Id == branchId);
            return branch == null ? string.Empty : branch.Name;
        }
    }
}

namespace Codice.Client.BaseCommands.Log
{
    using DiffNodeStatus = Codice.CM.Common.Merge.Difference.DiffNodeStatus;

    /// <summary>A changeset as listed by "log".</summary>
    public class LogChangesetInfo
    {
        public long ChangesetId { get; set; }
        public long ObjId { get; set; }
        public Guid GUID { get; set; }
        /// <summary>Full branch name.</summary>
        public string Branch { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Owner name.</summary>
        public string Owner { get; set; }
        public string Comment { get; set; }
        public List<LogChangeInfo> Changes { get; set; } = new List<LogChangeInfo>();
    }

    /// <summary>One changed item of a changeset as listed by "log".</summary>
    public class LogChangeInfo
    {
        public DiffNodeStatus Type { get; set; }
        public string Branch { get; set; }
        public long RevNo { get; set; }
        public string Owner { get; set; }
        public DateTime Date { get; set; }
        public long RevId { get; set; }
        public long ParentRevId { get; set; }
        public long SrcParentItemId { get; set; }
        public string SrcCmPath { get; set; }
        public long DstParentItemId { get; set; }
        public string DstCmPath { get; set; }
    }
}
