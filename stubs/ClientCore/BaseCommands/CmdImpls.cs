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

    /// <summary>Runs "find" queries, on the workspace's repository unless the query names one.</summary>
    public partial class FindQueryCmdImpl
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
    }

    /// <summary>Repository operations: create and rename.</summary>
    public class RepositoryCmdImpl : NotifierCmdImpl
    {
        public RepositoryCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public RepositoryInfo CreateRepository(RepositorySpec repSpec, RepositoryType type)
        {
            return TriggerRunner.Around(repSpec.Server, EnumTriggerType.mkrep,
                () => ServerStore.For(repSpec.Server).CreateRepository(repSpec.Name, type), mNotifier,
                "CM_REPOSITORY_NAME", repSpec.Name);
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.rnrep,
                () => ServerStore.For(repInfo.Server).RenameRepository(repInfo, newName), mNotifier,
                "CM_REPOSITORY_NAME", repInfo.Name, "CM_REPOSITORY_NEW_NAME", newName);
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


}
