// Stand-in for the vendor's client library: the implementation of the client operations facade.
namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Runs the client operations against the stand-in server state. The operations whose area is
    /// not written yet throw NotImplementedException.
    /// </summary>
    public partial class BaseCommandsImpl : IBaseCommands
    {
        public BaseCommandsImpl() { }

        /// <summary>The notifier set by SetNotifier (null when none is set).</summary>
        public ICmdNotifier Notifier
        {
            get { return mNotifier; }
        }

        public void SetNotifier(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>The pending changes tree of a workspace, or null when it has no changes.</summary>
        public static TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo);
        }

        public List<RepositoryInfo> GetAllRepositories(bool bIncludeHidden)
        {
            return ServerStore.For(null).GetRepositories();
        }

        public RepositoryInfo GetRepositoryInfo(string repSpec, IUnityOrgResolver unityOrgResolver)
        {
            RepositorySpec spec = new SpecGenerator().GenRepositorySpec(false, repSpec, unityOrgResolver);
            return new SpecResolver().GetRepInfo(spec);
        }

        public RepositoryInfo GetRepositoryInfo(string repName, string server)
        {
            return ServerStore.For(server).FindRepository(repName);
        }

        public RepositoryInfo GetRepositoryInfoFromPath(string path)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(path);
        }

        public RepositoryInfo MkRepository(string server, string repName)
        {
            return ServerStore.For(server).CreateRepository(repName, RepositoryType.Default);
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.rnrep,
                () => ServerStore.For(repInfo.Server).RenameRepository(repInfo, newName), null,
                "CM_REPOSITORY_NAME", repInfo.Name, "CM_REPOSITORY_NEW_NAME", newName);
        }

        public void RemoveRepository(RepositoryInfo repInfo)
        {
            TriggerRunner.Around(repInfo.Server, EnumTriggerType.rmrep,
                () => { ServerStore.For(repInfo.Server).DeleteRepository(repInfo); return 0; }, null,
                "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public IList GetRepositoriesFromWorkspace(WorkspaceInfo wkInfo)
        {
            return new List<RepositoryInfo> { WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo)) };
        }

        public WorkspaceInfo[] GetWorkspaceList()
        {
            return WorkspaceStore.GetAll().ToArray();
        }

        public WorkspaceInfo MkWorkspace(string path, string wkName, string repSpec, IUnityOrgResolver unityOrgResolver)
        {
            // Without a repository the workspace works on the one named "default".
            string rawRepSpec = string.IsNullOrEmpty(repSpec) ? DEFAULT_REPOSITORY : repSpec;
            RepositoryInfo repInfo = GetRepositoryInfo(rawRepSpec, unityOrgResolver);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", rawRepSpec);

            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.mkworkspace,
                () => WorkspaceStore.Create(path, wkName, repInfo), null,
                "CM_WORKSPACE_NAME", wkName, "CM_WORKSPACE_PATH", System.IO.Path.GetFullPath(path), "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            return WorkspaceStore.Rename(wkInfo, newName);
        }

        public void RmWorkspace(WorkspaceInfo wkInfo, bool bKeepMetadata)
        {
            TriggerRunner.Around(WorkspaceStore.Load(wkInfo).Server, EnumTriggerType.rmworkspace,
                () => { WorkspaceStore.Delete(wkInfo, bKeepMetadata); return 0; }, null,
                "CM_WORKSPACE_NAME", wkInfo.Name, "CM_WORKSPACE_PATH", wkInfo.ClientPath);
        }

        public WkAddResult Add(string[] paths, AddOptions options, IProgressNotifier progressNotifier, ICmdNotifier notifier, out IList originalSelection)
        {
            originalSelection = null;
            // Throws in this stub, unlike the client library, whose Add adds the given paths to
            // version control.
            throw new NotImplementedException();
        }

        public WkTriggerResult CheckOut(string[] paths, bool bRecursive)
        {
            // Throws in this stub, unlike the client library, which checks out the given paths.
            throw new NotImplementedException();
        }

        public void Update(string wkPath, string outputFormat, UpdateFlags flags, IRunMergeDuringUpdate mergeController)
        {
            // Throws in this stub, unlike the client library, which updates the workspace at the
            // given path.
            throw new NotImplementedException();
        }

        public void SwitchToChangeset(WorkspaceInfo wkInfo, RepositoryInfo repInfo, BranchInfo brInfo, ChangesetInfo csetInfo, UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier)
        {
            throw new NotImplementedException();
        }

        public void SwitchToLabel(WorkspaceInfo wkInfo, RepositoryInfo repInfo, MarkerInfo labelInfo, UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier)
        {
            throw new NotImplementedException();
        }

        public void SwitchToBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, BranchInfo brInfo, UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier)
        {
            throw new NotImplementedException();
        }

        ICmdNotifier mNotifier;

        const string DEFAULT_REPOSITORY = "default";
    }
}
