// Stand-in for the vendor's client library: the history of a branch (creation point and merges) and the branch resolver.
namespace Codice.Client.BaseCommands
{
    public enum BranchHistoryEntryType
    {
        CreationPoint,
        MergeFrom,
        MergeTo,
        RebaseFrom
    }

    /// <summary>One entry of a branch history: its kind and the changeset it comes from.</summary>
    public class BranchHistoryEntry
    {
        public BranchHistoryEntryType OperationType { get; set; }

        /// <summary>For the creation point, the changeset the branch starts from.</summary>
        public ChangesetInfo Source { get; set; }
    }

    /// <summary>How a branch was created and which merges went into it or out of it.</summary>
    public class BranchHistory
    {
        public BranchInfo Branch { get; set; }

        public BranchHistoryEntry CreationPoint { get; set; }

        /// <summary>The merge entries in history order.</summary>
        public List<MergeHistoryEntry> Entries { get; set; } = new List<MergeHistoryEntry>();

        /// <summary>The labels of the changesets of the history, by changeset GUID.</summary>
        public Dictionary<Guid, IList<MarkerInfo>> ChangesetLabels { get; set; } =
            new Dictionary<Guid, IList<MarkerInfo>>();
    }

    /// <summary>Names the changesets of a branch history, with their labels.</summary>
    public class BranchHistoryNameProvider
    {
        public BranchHistoryNameProvider(RepositorySpec repSpec)
            : this(repSpec, new BranchResolver())
        {
        }

        public BranchHistoryNameProvider(RepositorySpec repSpec, IBranchResolver branchResolver)
        {
            mRepSpec = repSpec;
            mBranchResolver = branchResolver;
        }

        /// <summary>"cs:12 lb:BL1 lb:BL2" (just "cs:12 " when there are no labels).</summary>
        public string GetLabeledChangesetName(ChangesetInfo changesetInfo, IList<MarkerInfo> labels)
        {
            return string.Format("cs:{0} {1}",
                changesetInfo.ChangesetId, GetLabelsText(labels));
        }

        /// <summary>"cs:12@br:/main/task lb:BL1" (the branch of the changeset is looked up).</summary>
        public string GetLabeledChangesetNameWithBranch(ChangesetInfo changesetInfo, IList<MarkerInfo> labels)
        {
            return string.Format("cs:{0}@br:{1} {2}",
                changesetInfo.ChangesetId, GetBranchName(changesetInfo.BranchId), GetLabelsText(labels));
        }

        string GetBranchName(long branchId)
        {
            string result;
            if (mBranchNames.TryGetValue(branchId, out result))
                return result;

            BranchInfo brInfo = mBranchResolver.GetBranchInfo(mRepSpec, branchId);
            result = brInfo == null ? branchId.ToString() : brInfo.Name;
            mBranchNames[branchId] = result;
            return result;
        }

        static string GetLabelsText(IList<MarkerInfo> labels)
        {
            if (labels == null || labels.Count == 0)
                return string.Empty;

            return string.Join(" ", labels.Select(label => "lb:" + label.Name));
        }

        readonly RepositorySpec mRepSpec;
        readonly IBranchResolver mBranchResolver;
        readonly Dictionary<long, string> mBranchNames = new Dictionary<long, string>();
    }
}

namespace Codice.Client.Common
{
    /// <summary>Finds a branch of a repository by its id.</summary>
    public interface IBranchResolver
    {
        BranchInfo GetBranchInfo(RepositorySpec repSpec, long branchId);
    }

    /// <summary>Finds branches on the server of the repository spec.</summary>
    public class BranchResolver : IBranchResolver
    {
        public BranchResolver() { }

        public BranchInfo GetBranchInfo(RepositorySpec repSpec, long branchId)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", repSpec.ToString());

            return Store.RepositoryState.Of(repInfo).Branches.FirstOrDefault(b => b.Id == branchId);
        }
    }
}
