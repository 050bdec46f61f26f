// Stand-in for the vendor's client library: merge information shown by status and partial update (merges of changed items, pending merge links, out-of-date items).
namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    using Codice.Client.BaseCommands;

    /// <summary>Finds the merges (pending merge links) that brought each changed item.</summary>
    public interface IChangedItemsMergesFinder
    {
        /// <summary>Merge descriptions of the item at the given workspace path; empty when none.</summary>
        IList<string> GetMergesForItem(string fullPath);
    }

    public static partial class MergeDataStoreFactory
    {
    }
}

namespace Codice.Client.BaseCommands
{
    using Codice.CM.WorkspaceServer.DataStore.Merge;

    /// <summary>Gives, for a pending change, the merges it takes part in.</summary>
    public class ChangesMergesSearcher
    {
        public ChangesMergesSearcher(IChangedItemsMergesFinder finder)
        {
            mFinder = finder;
        }

        public string[] GetChangeMergesInfo(ChangeInfo change)
        {
            if (mFinder == null || change == null)
                return new string[0];

            IList<string> merges = mFinder.GetMergesForItem(change.GetFullPath());
            return merges == null ? new string[0] : merges.ToArray();
        }

        readonly IChangedItemsMergesFinder mFinder;
    }
}

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    /// <summary>Writes a pending merge link, e.g. "Merge from cs:12@rep@server".</summary>
    public static class PendingMergeLinkPrinter
    {
        public static string GetText(RepositorySpec repSpec, PendingMergeLink mergeLink)
        {
            if (mergeLink == null)
                return string.Empty;

            string repText = repSpec == null ? string.Empty : "@" + repSpec.ToString();

            string source = mergeLink.BaseChangesetId >= 0
                ? string.Format("cs:{0} to cs:{1}{2}", mergeLink.BaseChangesetId, mergeLink.SourceChangesetId, repText)
                : string.Format("cs:{0}{1}", mergeLink.SourceChangesetId, repText);

            return string.Format("{0} from {1}", GetTypeText(mergeLink.MergeType), source);
        }

        static string GetTypeText(MergeChangeType type)
        {
            switch (type)
            {
                case MergeChangeType.Cherrypicking:
                    return "Cherrypick";
                case MergeChangeType.IntervalCherrypick:
                    return "Interval cherrypick";
                case MergeChangeType.SubtractiveMerge:
                    return "Subtractive merge";
                case MergeChangeType.IntervalSubtractive:
                    return "Subtractive interval merge";
                default:
                    return "Merge";
            }
        }
    }

    /// <summary>The group of moved pending changes (printed with similarity and origin).</summary>
    public class MovedGroup
    {
    }

    /// <summary>The group of removed pending changes (printed without date).</summary>
    public class RemovedGroup
    {
    }
}

namespace Codice.CM.Common.Update.Partial
{
    /// <summary>Items of one mount that the server has newer than the workspace.</summary>
    public class OutOfDateItemsByMount
    {
        public MountPointWithPath Mount { get; set; }

        public List<DiffChanged> Added { get; set; } = new List<DiffChanged>();

        public List<DiffChanged> Changed { get; set; } = new List<DiffChanged>();

        public List<DiffChanged> Deleted { get; set; } = new List<DiffChanged>();

        public List<DiffMoved> Moved { get; set; } = new List<DiffMoved>();
    }
}
