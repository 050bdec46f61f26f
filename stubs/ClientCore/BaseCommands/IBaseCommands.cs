// Stand-in for the vendor's client library: the facade of client operations (IBaseCommands).

namespace Codice.Client.Commands
{
    /// <summary>
    /// The client operations on repositories, workspaces, branches, labels, revisions and pending
    /// changes. Every member has exactly one signature per shape, so calls that pass a literal null
    /// for one of the optional helpers are never ambiguous.
    /// </summary>
    public interface IBaseCommands
    {
        /// <summary>The notifier operations report to; may be null.</summary>
        void SetNotifier(ICmdNotifier notifier);

        // Repositories
        List<RepositoryInfo> GetAllRepositories(bool bIncludeHidden);
        RepositoryInfo GetRepositoryInfo(string repSpec, IUnityOrgResolver unityOrgResolver);
        RepositoryInfo GetRepositoryInfo(string repName, string server);
        RepositoryInfo GetRepositoryInfoFromPath(string path);
        RepositoryInfo MkRepository(string server, string repName);
        RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName);
        void RemoveRepository(RepositoryInfo repInfo);
        /// <summary>The repositories a workspace loads (elements are RepositoryInfo).</summary>
        IList GetRepositoriesFromWorkspace(WorkspaceInfo wkInfo);

        // Workspaces
        WorkspaceInfo[] GetWorkspaceList();
        WorkspaceInfo MkWorkspace(string path, string wkName, string repSpec, IUnityOrgResolver unityOrgResolver);
        WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName);
        void RmWorkspace(WorkspaceInfo wkInfo, bool bKeepMetadata);
        bool IsWorkspaceLocked(WorkspaceInfo wkInfo);
        WorkspaceTreeNode GetWorkspaceTreeNodeFromPath(string path);

        // Queries
        QueryResult FindQuery(RepositoryInfo repInfo, string query, IUnityOrgResolver unityOrgResolver);

        // Branches
        BranchInfo GetBranch(string branchFullName, RepositoryInfo repInfo);
        BranchInfo GetBranch(long branchId, RepositoryInfo repInfo);
        /// <summary>parentBranchId -1 makes a top-level branch.</summary>
        BranchInfo CreateBranch(RepositoryInfo repInfo, string name, long parentBranchId, long changesetId, string comment);
        BranchInfo RenameBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchFullName, string newName);
        void DeleteBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchFullName, int flags);

        // Changesets
        ChangesetInfo GetChangeset(long changesetId, RepositoryInfo repInfo);
        ChangesetInfo GetBranchParentChangeset(long branchId, RepositoryInfo repInfo);
        List<ClientDiff> DiffChangeset(RepositoryInfo repInfo, long srcChangesetId, long dstChangesetId);

        // Labels
        MarkerInfo GetLabel(string labelName, RepositoryInfo repInfo);
        MarkerInfo MkLabel(RepositoryInfo repInfo, string labelName, long changesetId, string comment);
        MarkerInfo RenameLabel(RepositoryInfo repInfo, long labelId, string newName);
        void RemoveLabel(RepositoryInfo repInfo, long labelId);
        IList<ClientXlink> GetXlinksInChangesetTree(RepositoryInfo repInfo, long changesetId);
        void MkLabelInAllXlinkedRepositories(string labelName, string comment, IList<ClientXlink> xlinks);

        // Revisions and trees
        RevisionInfo GetRevision(RepositoryInfo repInfo, long revisionId);
        /// <summary>Writes the content of the revision to destFile.</summary>
        void GetRevision(RepositorySpec repSpec, string destFile, RevisionInfo revInfo);
        /// <summary>The tree a selector loads at a path; null when the path does not exist.</summary>
        TreeContent GetSelectorContent(string selector, string path, bool bRecursive);
        ItemHistory GetRevisionHistory(RepositoryInfo repInfo, long itemId);
        ItemHistory GetRevisionHistory(string wkPath, bool bProcessSymlinks);

        // Pending changes
        /// <summary>The changes of a workspace (elements are ChangeInfo).</summary>
        IList GetWorkspaceChanges(WorkspaceInfo wkInfo, WorkspaceStatusOptions options, MovedMatchingOptions movedOptions);
        void UndoCheckout(WorkspaceInfo wkInfo, IList<string> paths, IList<string> skippedPaths,
            UndoCheckoutModifiers modifiers, IProgressNotifier progressNotifier);
        WkAddResult Add(string[] paths, AddOptions options, IProgressNotifier progressNotifier,
            ICmdNotifier notifier, out IList originalSelection);
        WkTriggerResult CheckOut(string[] paths, bool bRecursive);
        WkCheckoutResult CheckOut(string[] paths, CheckoutModifiers modifiers);
        void Move(string srcPath, string dstPath, MoveModifiers modifiers);
        void Delete(string path, DeleteModifiers modifiers);
        void Revert(string path, WorkspaceInfo wkInfo, RevisionInfo currentRevision, RevisionInfo targetRevision, string repSpec);
        ICheckinOperation CreateCheckInOperation();

        // Update and switch
        void Update(string wkPath, string outputFormat, UpdateFlags flags, IRunMergeDuringUpdate mergeController);
        IUpdateResult UpdateToLatest(WorkspaceInfo wkInfo, string outputFormat, XmlOutputConfig xmlOutputConfig,
            UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier);
        void SwitchToChangeset(WorkspaceInfo wkInfo, RepositoryInfo repInfo, BranchInfo brInfo, ChangesetInfo csetInfo,
            UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier);
        void SwitchToLabel(WorkspaceInfo wkInfo, RepositoryInfo repInfo, MarkerInfo labelInfo,
            UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier);
        void SwitchToBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, BranchInfo brInfo,
            UpdateFlags flags, IRunMergeDuringUpdate mergeController, ICmdNotifier notifier);

        // Triggers
        TriggerInfo[] QueryTrigger(string server);
        TriggerInfo[] QueryTrigger(EnumTriggerType type, EnumTriggerEventType eventType, string server);
    }
}
