// Stand-in for the vendor's client library: code reviews of a repository, object guids, and finding reviews.

namespace Codice.Client.Common.Store
{
    public partial class RepositoryState
    {
        public List<ReviewInfo> Reviews = new List<ReviewInfo>();
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Code reviews: create, read, assign, delete.</summary>
    public class CodeReviewCmdImpl : NotifierCmdImpl
    {
        public CodeReviewCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public ReviewInfo CreateCodeReviewForChangeset(
            RepositoryInfo repInfo, ChangesetInfo csetInfo, string title, int status, SEID assignee)
        {
            return Create(repInfo, "changeset", "cs:" + csetInfo.ChangesetId, csetInfo.Id, title, status, assignee);
        }

        public ReviewInfo CreateCodeReviewForBranch(
            RepositoryInfo repInfo, BranchInfo brInfo, string title, int status, SEID assignee)
        {
            return Create(repInfo, "branch", "br:" + brInfo.Name, brInfo.Id, title, status, assignee);
        }

        /// <summary>Null when the review does not exist.</summary>
        public ReviewInfo GetCodeReviewInfo(IBaseCommands baseCommands, RepositoryInfo repInfo, long reviewId)
        {
            return ServerStore.For(repInfo.Server).LoadRepository(repInfo).Reviews.FirstOrDefault(r => r.Id == reviewId);
        }

        public void AddOrUpdateAssignee(RepositoryInfo repInfo, long reviewId, SEID assignee, CodeReviewStatus status)
        {
            Change(repInfo, reviewId, state =>
            {
                ReviewInfo review = state.Reviews.First(r => r.Id == reviewId);
                review.Assignee = assignee;
                review.Status = status;
            });
        }

        public void DeleteCodeReview(RepositoryInfo repInfo, long reviewId)
        {
            Change(repInfo, reviewId, state => state.Reviews.RemoveAll(r => r.Id == reviewId));
        }

        static ReviewInfo Create(RepositoryInfo repInfo, string targetType, string target, long targetId,
            string title, int status, SEID assignee)
        {
            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState state = store.LoadRepository(repInfo);
            ReviewInfo result = new ReviewInfo
            {
                Id = state.NewObjectId(),
                GUID = Guid.NewGuid(),
                RepId = repInfo.Id,
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
                Title = title,
                Status = (CodeReviewStatus)status,
                Assignee = assignee,
                TargetType = targetType,
                Target = target,
                TargetId = targetId,
            };
            state.Reviews.Add(result);
            store.SaveRepository(repInfo, state);
            return result;
        }

        static void Change(RepositoryInfo repInfo, long reviewId, Action<RepositoryState> change)
        {
            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState state = store.LoadRepository(repInfo);
            if (!state.Reviews.Any(r => r.Id == reviewId))
                throw new CmClientException("NO_SUCH_CODE_REVIEW", reviewId);
            change(state);
            store.SaveRepository(repInfo, state);
        }
    }
}

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        public IReplicationHandler GetReplicationHandler(string server)
        {
            return new ReplicationHandler(server);
        }
    }

    /// <summary>Ids and guids of the objects of a repository (branches, changesets, reviews).</summary>
    public class ReplicationHandler : IReplicationHandler
    {
        public ReplicationHandler(string server)
        {
            mStore = ServerStore.For(server);
        }

        public Guid GetObjectGuid(long repId, long objectId)
        {
            ObjectInfo found = GetObjects(repId).FirstOrDefault(o => o.Id == objectId);
            return found == null ? Guid.Empty : found.GUID;
        }

        public long GetObjectId(long repId, Guid objectGuid)
        {
            ObjectInfo found = GetObjects(repId).FirstOrDefault(o => o.GUID == objectGuid);
            return found == null ? -1 : found.Id;
        }

        IEnumerable<ObjectInfo> GetObjects(long repId)
        {
            RepositoryState state = mStore.LoadRepository(mStore.GetRepositories().First(r => r.Id.id == repId));
            return state.Branches.Cast<ObjectInfo>().Concat(state.Changesets).Concat(state.Reviews);
        }

        readonly ServerStore mStore;
    }
}
