// Stand-in for the vendor's client library: purge requests, reports and history.
namespace Codice.CM.Common.Purge
{
    /// <summary>State of a purge request; the order matters ("&gt;= Running" means it has started).</summary>
    public enum PurgeStatus
    {
        None = 0,
        NotRegistered,
        Ready,
        UnExecutable,
        UnRegistering,
        Unregistered,
        Running,
        InProgress = Running,
        AbortInProgress,
        Completed,
    }

    [Flags]
    public enum PurgeReportOptions
    {
        None = 0,
        IncludeFileDetails = 1,
        IncludeRevisionDetails = 2,
    }

    [Flags]
    public enum PurgeHistoryOptions
    {
        None = 0,
        OnlySummary = 1,
    }

    /// <summary>Order of the purge history entries.</summary>
    public enum OrderType
    {
        NoOrderOrTop,
        Asc,
        Desc,
    }

    /// <summary>Purge the revisions of files with this extension older than BeforeDateUtc.</summary>
    public class PurgeFileTypeRequest
    {
        public string Extension { get; set; }
        public DateTime BeforeDateUtc { get; set; }

        public PurgeFileTypeRequest() { }

        public PurgeFileTypeRequest(string extension, DateTime beforeDateUtc)
        {
            Extension = extension;
            BeforeDateUtc = beforeDateUtc;
        }
    }

    /// <summary>What a registered purge request would remove (or removed).</summary>
    public class PurgeReport
    {
        public class Revision
        {
            public long ChangesetId { get; set; }
            public long StorageSizeInBytes { get; set; }
            public string BranchName { get; set; }
            public SEID Owner { get; set; }
            public DateTime CreationUtcTimeStamp { get; set; }
        }

        public class Item
        {
            public string Path { get; set; }
            public long NumRevisions { get; set; }
            public long StorageSizeInBytes { get; set; }
            public List<Revision> Revisions { get; set; }
        }

        public class FileType
        {
            public string Extension { get; set; }
            public DateTime BeforeDateUtc { get; set; }
            public long NumRevisions { get; set; }
            public long StorageSizeInBytes { get; set; }
            public List<Item> Items { get; set; }
        }

        public Guid Id { get; set; }
        public string RepositoryName { get; set; }
        public SEID Owner { get; set; }
        public PurgeStatus Status { get; set; }
        public DateTime RegisteredUtcTimeStamp { get; set; }
        public DateTime FinishedUtcTimeStamp { get; set; }
        public List<FileType> FileTypes { get; set; }
    }

    /// <summary>One executed (or running) purge.</summary>
    public class PurgeHistoryEntry
    {
        public class FileType
        {
            public string Extension { get; set; }
            public long NumRevisions { get; set; }
            public long StorageSizeInBytes { get; set; }
        }

        public Guid Id { get; set; }
        public PurgeStatus Status { get; set; }
        public string RepositoryName { get; set; }
        public SEID Owner { get; set; }
        public DateTime StartUtcTimeStamp { get; set; }
        public DateTime EndUtcTimeStamp { get; set; }
        public List<FileType> FileTypes { get; set; }
    }

    public class PurgeHistoryResult
    {
        public List<PurgeHistoryEntry> History { get; set; } = new List<PurgeHistoryEntry>();
    }
}
