// Stand-in for the vendor's client library: the per-command implementations (add, annotate, branch, code review, patch, query, repository, revert, undelete, xlink...).
namespace Codice.Client.BaseCommands
{
    /// <summary>Base of the command implementations: keeps the notifier they report to.</summary>
    public abstract class NotifierCmdImpl
    {
        protected NotifierCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>The notifier given to the constructor; may be null.</summary>
        public ICmdNotifier Notifier
        {
            get { return mNotifier; }
        }

        protected readonly ICmdNotifier mNotifier;
    }

    /// <summary>Adds private items to version control.</summary>
    public partial class AddCmdImpl : NotifierCmdImpl
    {
        public AddCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Per-item output format ({0} = path) and error format; null prints nothing.</summary>
        public void SetFormatStrings(string infoFormat, string errorFormat)
        {
            InfoFormat = infoFormat;
            ErrorFormat = errorFormat;
        }

        public string InfoFormat { get; private set; }
        public string ErrorFormat { get; private set; }

    }

    /// <summary>Code reviews: create, read, assign, delete.</summary>
    public class CodeReviewCmdImpl : NotifierCmdImpl
    {
        public CodeReviewCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public ReviewInfo CreateCodeReviewForChangeset(
            RepositoryInfo repInfo,
            ChangesetInfo csetInfo,
            string title,
            int status,
            SEID assignee)
        {
            throw new NotImplementedException();
        }

        public ReviewInfo CreateCodeReviewForBranch(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            string title,
            int status,
            SEID assignee)
        {
            throw new NotImplementedException();
        }

        /// <summary>Null when the review does not exist.</summary>
        public ReviewInfo GetCodeReviewInfo(
            IBaseCommands baseCommands,
            RepositoryInfo repInfo,
            long reviewId)
        {
            throw new NotImplementedException();
        }

        public void AddOrUpdateAssignee(
            RepositoryInfo repInfo,
            long reviewId,
            SEID assignee,
            CodeReviewStatus status)
        {
            throw new NotImplementedException();
        }

        public void DeleteCodeReview(RepositoryInfo repInfo, long reviewId)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Runs "find" queries, on the workspace's repository unless the query names one.</summary>
    public class FindQueryCmdImpl
    {
        public FindQueryCmdImpl(WorkspaceInfo wkInfo, ICmdNotifier notifier, string dateFormat)
        {
            WkInfo = wkInfo;
            Notifier = notifier;
            DateFormat = dateFormat;
        }

        public WorkspaceInfo WkInfo { get; private set; }
        public ICmdNotifier Notifier { get; private set; }
        public string DateFormat { get; private set; }

        public QueryResult FindQuery(string query, IUnityOrgResolver unityOrgResolver)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Repository operations: create and rename.</summary>
    public class RepositoryCmdImpl : NotifierCmdImpl
    {
        public RepositoryCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public RepositoryInfo CreateRepository(RepositorySpec repSpec, RepositoryType type)
        {
            return ServerStore.For(repSpec.Server).CreateRepository(repSpec.Name, type);
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            return ServerStore.For(repInfo.Server).RenameRepository(repInfo, newName);
        }

        public List<RepositoryInfo> GetRepositories(string server)
        {
            return ServerStore.For(server).GetRepositories();
        }

        /// <summary>Plugs in a repository database of the server (one deleted before) under a name.</summary>
        public RepositoryInfo AddRepository(string database, string repName, string server)
        {
            return ServerStore.For(server).AddRepository(database, repName);
        }
    }


    /// <summary>Xlink operations: show, create, edit and expansion rules.</summary>
    public class XLinkCmdImpl : NotifierCmdImpl
    {
        public XLinkCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>What to create or edit.</summary>
        public class XlinkParams
        {
            public string path;
            public ChangesetSpec csetSpec;
            public RepositoryInfo parentRepInfo;
            public string rootPath = "/";
            public bool bWritable;
            public bool bRelativeServer;
            public bool bRelativeRepository;
            public List<XlinkExpansionRule> expansionRules;
        }

        /// <summary>The xlink at a workspace path; null when there is none.</summary>
        public ClientXlink GetXlink(string path)
        {
            throw new NotImplementedException();
        }

        public ClientXlink CreateXlink(XlinkParams xlinkParams)
        {
            throw new NotImplementedException();
        }

        public ClientXlink EditXlink(XlinkParams xlinkParams)
        {
            throw new NotImplementedException();
        }

        public ClientXlink AddXlinkExpansionRules(string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            throw new NotImplementedException();
        }

        public ClientXlink RemoveXlinkExpansionRules(string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            throw new NotImplementedException();
        }
    }
}
