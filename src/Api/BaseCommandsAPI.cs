using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Codice.Client.Api.Model;
using Codice.Client.Api.Operations;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Api
{
    /// <summary>
    /// Implements IBaseCommandsApi on top of the internal command layer; instances normally come
    /// from Init and Get, while the protected constructor leaves setup to a derived class.
    /// </summary>
    public class BaseCommandsAPI : IBaseCommandsApi
    {
        /// <summary>
        /// All six protected fields are assigned only in InitBaseCommandsImpl; a derived class
        /// built through the protected constructor must set them itself before any public method
        /// runs, or those methods hit null fields.
        /// </summary>
        protected IRevisionFormatterFactory mRevisionFormatterFactory;
        protected IBranchResolverFactory mBranchResolverFactory;
        protected ObjectInfoProvider mObjectInfoProvider;
        protected ContentDownloader mContentDownloader;
        protected IBaseCommands mBaseCommands;
        protected IActionExecutor mActionExecutor;

        /// <summary>
        /// Path of the client configuration file; when null or empty, InitConfiguration calls
        /// ClientConfig.Get() and does not call ClientConfig.Init with a path.
        /// </summary>
        private string mClientConfFilePath;

        /// <summary>
        /// Process-wide instance; stays null until Init runs and is never replaced once set.
        /// </summary>
        private static BaseCommandsAPI mInstance = null;

        /// <summary>
        /// Returns null when Init has not been called yet.
        /// </summary>
        internal static BaseCommandsAPI Get()
        {
            return mInstance;
        }

        /// <summary>
        /// Runs once per process: a later call returns immediately even if it passes a different
        /// configuration path. The instance is stored before the three setup steps, so if one of
        /// them throws, the partly set up instance remains and later Init calls return at once
        /// without retrying. Configuration must come before localization because InitLocalization
        /// reads the language from ClientConfig.
        /// </summary>
        internal static void Init(string clientConfFilePath)
        {
            if (mInstance != null)
            {
                return;
            }

            mInstance = new BaseCommandsAPI(clientConfFilePath);
            mInstance.InitConfiguration();
            mInstance.InitLocalization();
            mInstance.InitBaseCommandsImpl();
        }

        /// <summary>
        /// Lets derived classes construct an instance without the configuration path or any of the
        /// Init steps.
        /// </summary>
        protected BaseCommandsAPI()
        {
        }

        /// <summary>
        /// Only records the configuration path; Init performs the actual setup afterwards.
        /// </summary>
        private BaseCommandsAPI(string clientConfFilePath)
        {
            mClientConfFilePath = clientConfFilePath;
        }

        /// <summary>
        /// Wraps every non-null RepositoryInfo returned by the command layer; the result is a new
        /// list and is empty when no repositories come back.
        /// </summary>
        public List<ApiRepository> GetAllRepositories()
        {
            List<ApiRepository> apiRepList = new List<ApiRepository>();

            List<RepositoryInfo> repList = mBaseCommands.GetAllRepositories(true);

            foreach (RepositoryInfo repInfo in repList)
            {
                if (repInfo == null)
                    continue;

                apiRepList.Add(new ApiRepository(repInfo));
            }

            return apiRepList;
        }

        /// <summary>
        /// The repository name is resolved through the provider with the given org resolver, and
        /// the result is wrapped without a null check.
        /// </summary>
        public ApiRepository GetRepository(string name, IUnityOrgResolver unityOrgResolver)
        {
            return new ApiRepository(mObjectInfoProvider.GetRepositoryInfo(name, unityOrgResolver));
        }

        /// <summary>
        /// Turns the given name into a full repository spec, which supplies both the repository
        /// name and its server; a null spec means nothing is created and null is returned,
        /// otherwise the server overload does the work.
        /// </summary>
        public ApiRepository CreateRepository(string name, IUnityOrgResolver unityOrgResolver)
        {
            RepositorySpec spec = new SpecGenerator().GenRepositorySpec(false, name, unityOrgResolver);

            if (spec == null)
                return null;

            return CreateRepository(spec.Name, spec.Server);
        }

        /// <summary>
        /// MkRepository returns null when nothing was created, and that null is passed straight
        /// back to the caller.
        /// </summary>
        public ApiRepository CreateRepository(string name, string server)
        {
            RepositoryInfo repInfo = mBaseCommands.MkRepository(server, name);
            if (repInfo == null)
                return null;

            return new ApiRepository(repInfo);
        }

        /// <summary>
        /// Looks up the current repository by its old name so the rename acts on the resolved
        /// RepositoryInfo; a null rename result becomes a null return.
        /// </summary>
        public ApiRepository RenameRepository(string oldName, string newName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(oldName, unityOrgResolver);

            repInfo = mBaseCommands.RenameRepository(repInfo, newName);

            return repInfo == null ? null : new ApiRepository(repInfo);
        }

        /// <summary>
        /// The repository is resolved by name first and the resolved info is what gets removed.
        /// </summary>
        public void RemoveRepository(string repName, IUnityOrgResolver unityOrgResolver)
        {
            mBaseCommands.RemoveRepository(
                mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver));
        }

        /// <summary>
        /// Skips null entries from the provider's workspace array so each ApiWorkspace wraps a real
        /// WorkspaceInfo.
        /// </summary>
        public List<ApiWorkspace> GetAllWorkspaces()
        {
            List<ApiWorkspace> apiWkList = new List<ApiWorkspace>();

            WorkspaceInfo[] wkList = mObjectInfoProvider.GetWorkspaceList();

            foreach (WorkspaceInfo wkInfo in wkList)
            {
                if (wkInfo == null)
                    continue;

                apiWkList.Add(new ApiWorkspace(wkInfo));
            }

            return apiWkList;
        }

        public ApiWorkspace GetWorkspace(string wkName)
        {
            return new ApiWorkspace(mObjectInfoProvider.GetWorkspaceInfo(wkName));
        }

        /// <summary>
        /// A missing repository in the request is replaced by an empty string before MkWorkspace is
        /// called, so the command layer never receives null for it.
        /// </summary>
        public ApiWorkspace CreateWorkspace(ApiNewWorkspace wkData, IUnityOrgResolver unityOrgResolver)
        {
            var repository = wkData.Repository != null ? wkData.Repository : string.Empty;

            return new ApiWorkspace(mBaseCommands.MkWorkspace(
                wkData.Path, wkData.Name, repository, unityOrgResolver));
        }

        /// <summary>
        /// The workspace is resolved by its current name, renamed, and whatever the rename returns
        /// is wrapped.
        /// </summary>
        public ApiWorkspace RenameWorkspace(string wkName, string newName)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            wkInfo = mBaseCommands.RenameWorkspace(wkInfo, newName);

            return new ApiWorkspace(wkInfo);
        }

        /// <summary>
        /// Resolves the workspace by name and removes it with the flag left false.
        /// </summary>
        public void RemoveWorkspace(string wkName)
        {
            mBaseCommands.RmWorkspace(mObjectInfoProvider.GetWorkspaceInfo(wkName), false);
        }

        /// <summary>
        /// An empty query makes GetQueryString produce "find branches" with no where clause, so
        /// every branch in the repository is returned.
        /// </summary>
        public List<ApiBranch> GetAllBranches(
            string repName,
            IUnityOrgResolver unityOrgResolver)
        {
            return GetAllBranches(repName, string.Empty, unityOrgResolver);
        }

        /// <summary>
        /// The query text Q becomes "find branches where Q"; only the first result set, Result[0],
        /// is read, each element is treated as a BranchInfo, and null elements are skipped.
        /// </summary>
        public List<ApiBranch> GetAllBranches(
            string repName,
            string query,
            IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            QueryResult result = mBaseCommands.FindQuery(repInfo, GetQueryString("branches", query), unityOrgResolver);

            List<ApiBranch> apiBrList = new List<ApiBranch>();

            foreach (BranchInfo brInfo in result.Result[0])
            {
                if (brInfo == null)
                    continue;

                apiBrList.Add(new ApiBranch(brInfo, repInfo));
            }

            return apiBrList;
        }

        /// <summary>
        /// The branch is looked up inside the resolved repository, and that repository is also kept
        /// in the ApiBranch.
        /// </summary>
        public ApiBranch GetBranch(string branchFullName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            return new ApiBranch(mObjectInfoProvider.GetBranchInfo(branchFullName, repInfo), repInfo);
        }

        /// <summary>
        /// OriginType is matched exactly against "changeset", "branch" and "label"; any other
        /// value, including a different letter case, returns null without creating anything. Origin
        /// is read according to that type: a changeset number, a branch name or a label name.
        /// </summary>
        public ApiBranch CreateBranch(ApiNewBranch newBranch, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            switch (newBranch.OriginType)
            {
                case "changeset":
                    return CreateBranchFromChangeset(repInfo, newBranch);
                case "branch":
                    return CreateBranchFromBranch(repInfo, newBranch);
                case "label":
                    return CreateBranchFromLabel(repInfo, newBranch);
            }

            return null;
        }

        /// <summary>
        /// The rename is addressed by the original full branch name, and the new name is first
        /// passed through ObjectInfoProvider.GetBranchName; a null rename result becomes a null
        /// return.
        /// </summary>
        public ApiBranch RenameBranch(string branchFullName, string newName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            BranchInfo branchInfo = mObjectInfoProvider.GetBranchInfo(branchFullName, repInfo);

            branchInfo = mBaseCommands.RenameBranch(null, repInfo,
                branchFullName, ObjectInfoProvider.GetBranchName(newName));

            if (branchInfo == null)
                return null;

            return new ApiBranch(branchInfo, repInfo);
        }

        /// <summary>
        /// Deletes by the branch name stored in the ApiBranch, so no org resolver is needed.
        /// </summary>
        public void DeleteBranch(ApiBranch branch)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfoFromResolvedServer(branch.Repository.Name, branch.Repository.Server);

            // The repository is resolved from the name and server stored in the ApiBranch.
            mBaseCommands.DeleteBranch(null, repInfo, branch.Name, 0);
        }

        public List<ApiLabel> GetAllLabels(
            string repName,
            IUnityOrgResolver unityOrgResolver)
        {
            // An empty query gives "find labels", which lists every label in the repository.
            return GetAllLabels(repName, string.Empty, unityOrgResolver);
        }

        public List<ApiLabel> GetAllLabels(
            string repName,
            string query,
            IUnityOrgResolver unityOrgResolver)
        {
            // Each label's branch is looked up by name, so building the list costs one branch
            // lookup per non-null label in Result[0].
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            QueryResult result = mBaseCommands.FindQuery(repInfo, GetQueryString("labels", query), unityOrgResolver);

            List<ApiLabel> apiLalels = new List<ApiLabel>();

            foreach (MarkerExtendedInfo markerInfo in result.Result[0])
            {
                if (markerInfo == null)
                    continue;

                BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(markerInfo.BranchName, repInfo);

                apiLalels.Add(new ApiLabel(markerInfo, brInfo, repInfo));
            }

            return apiLalels;
        }

        /// <summary>
        /// The label's branch is found through the label itself with GetLabelBranchInfo, not
        /// through a separate branch name.
        /// </summary>
        public ApiLabel GetLabel(string labelName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            MarkerInfo lbInfo = mObjectInfoProvider.GetLabelInfo(labelName, repInfo);
            BranchInfo brInfo = mObjectInfoProvider.GetLabelBranchInfo(lbInfo, repInfo);

            return new ApiLabel(lbInfo, brInfo, repInfo);
        }

        /// <summary>
        /// newLabel.Changeset is a nullable value and must be set; reading Value on an empty
        /// nullable throws InvalidOperationException. The label is created in the main repository
        /// first, and only if that succeeds are xlinked repositories labelled too.
        /// </summary>
        public ApiLabel CreateLabel(ApiNewLabel newLabel, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            MarkerInfo lbInfo = mBaseCommands.MkLabel(
                repInfo, newLabel.Name, newLabel.Changeset.Value, newLabel.Comment);

            if (lbInfo == null)
                return null;

            // Finds every xlink in the tree of the changeset that was just labelled, and creates a
            // label with the same name and comment in each repository those xlinks point to.
            if (newLabel.ApplyToXlinks)
            {
                IList<ClientXlink> xlinks = mBaseCommands.GetXlinksInChangesetTree(repInfo, lbInfo.Changeset);

                mBaseCommands.MkLabelInAllXlinkedRepositories(newLabel.Name, newLabel.Comment, xlinks);
            }

            BranchInfo brInfo = mObjectInfoProvider.GetLabelBranchInfo(lbInfo, repInfo);

            return new ApiLabel(lbInfo, brInfo, repInfo);
        }

        /// <summary>
        /// The label is found by its current name to get its Id, and the rename is done by that Id;
        /// a null result returns null before the branch lookup.
        /// </summary>
        public ApiLabel RenameLabel(ApiLabel label, string newName)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfoFromResolvedServer(label.Repository.Name, label.Repository.Server);
            MarkerInfo lbInfo = mObjectInfoProvider.GetLabelInfo(label.Name, repInfo);

            lbInfo = mBaseCommands.RenameLabel(repInfo, lbInfo.Id, newName);

            if (lbInfo == null)
                return null;

            BranchInfo brInfo = mObjectInfoProvider.GetLabelBranchInfo(lbInfo, repInfo);

            return new ApiLabel(lbInfo, brInfo, repInfo);
        }

        /// <summary>
        /// Removes by the Id held in the ApiLabel, so the label is not looked up by name first.
        /// </summary>
        public void RemoveLabel(ApiLabel label)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfoFromResolvedServer(label.Repository.Name, label.Repository.Server);

            mBaseCommands.RemoveLabel(repInfo, label.Id);
        }

        public List<ApiChangeset> GetAllChangesets(
            string repName,
            IUnityOrgResolver unityOrgResolver)
        {
            // An empty query gives "find changesets", so every changeset of the repository is
            // listed.
            return GetAllChangesets(repName, string.Empty, unityOrgResolver);
        }

        public List<ApiChangeset> GetAllChangesets(
            string repName,
            string query,
            IUnityOrgResolver unityOrgResolver)
        {
            // Each changeset's branch is resolved by its BranchId through one IBranchResolver,
            // using the repository spec, because the changesets may come from different branches.
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            QueryResult result = mBaseCommands.FindQuery(repInfo, GetQueryString("changesets", query), unityOrgResolver);

            IBranchResolver brResolver = mBranchResolverFactory.GetBranchResolver();

            List<ApiChangeset> apiCsets = new List<ApiChangeset>();

            foreach (ChangesetInfo csetInfo in result.Result[0])
            {
                BranchInfo brInfo = brResolver.GetBranchInfo(repInfo.GetRepSpec(), csetInfo.BranchId);
                apiCsets.Add(new ApiChangeset(csetInfo, brInfo, repInfo));
            }

            return apiCsets;
        }

        /// <summary>
        /// Restricts the changeset query to one branch, with any caller query added as an extra
        /// condition.
        /// </summary>
        public List<ApiChangeset> GetBranchChangesets(
            string fullBranchName,
            string repName,
            string query,
            IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);

            BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(fullBranchName, repInfo);

            // The branch filter always comes first, and the caller's query is joined after it with
            // "and", in parentheses. For example, branch id 7 with "date > x" becomes "branch = 7 and (date > x)".
            string brQuery = "branch = " + brInfo.BranchId.ToString();

            if (!string.IsNullOrEmpty(query))
            {
                brQuery = string.Format("{0} and ({1})", brQuery, query);
            }

            // With branch id 7 and no caller query, the final text is "find changesets where
            // branch = 7".
            QueryResult result = mBaseCommands.FindQuery(repInfo, GetQueryString("changesets", brQuery), unityOrgResolver);

            List<ApiChangeset> apiCsets = new List<ApiChangeset>();

            // Every result was filtered to the one branch, so the BranchInfo resolved earlier is
            // reused for all of them with no per-changeset lookup.
            foreach (ChangesetInfo csetInfo in result.Result[0])
            {
                apiCsets.Add(new ApiChangeset(csetInfo, brInfo, repInfo));
            }

            return apiCsets;
        }

        /// <summary>
        /// Resolves the changeset, then its branch from the changeset's BranchId, so the
        /// ApiChangeset carries both.
        /// </summary>
        public ApiChangeset GetChangeset(long changesetId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            ChangesetInfo cInfo = mObjectInfoProvider.GetChangesetInfo(changesetId, repInfo);
            BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(cInfo.BranchId, repInfo);

            return new ApiChangeset(cInfo, brInfo, repInfo);
        }

        /// <summary>
        /// The requested change types are turned into status options, and moved items are matched
        /// using DEFAULT_MOVED_MATCHING_OPTIONS; a null or empty change list gives an empty result
        /// list, never null.
        /// </summary>
        public List<ApiChange> GetPendingChanges(string wkName, string[] types)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            WorkspaceStatusOptions statusOptions = ChangeTypesParser.GetStatusOptions(types);

            IList wkChanges = mBaseCommands.GetWorkspaceChanges(
                wkInfo, statusOptions, DEFAULT_MOVED_MATCHING_OPTIONS);

            List<ApiChange> apiWkChanges = new List<ApiChange>();

            if (wkChanges == null || wkChanges.Count == 0)
                return apiWkChanges;

            foreach (ChangeInfo changeInfo in wkChanges)
            {
                apiWkChanges.Add(new ApiChange(changeInfo, wkInfo));
            }

            return apiWkChanges;
        }

        /// <summary>
        /// Undoes changes under the given paths, recursing into directories, and returns the items
        /// the notifier recorded during the call. UndoCheckout is called directly rather than
        /// through mActionExecutor, so the recorded items are complete by the time they are read. A
        /// null data object passes null paths on to BuildSelectedPathsList.
        /// </summary>
        public List<string> UndoPendingChanges(string wkName, UndoChangesData data)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            IList<string> selectedPaths = InputPathsNormalizer
                .BuildSelectedPathsList(wkInfo.ClientPath, data?.Paths);

            UndoProgressNotifier progressNotifier = new UndoProgressNotifier();

            mBaseCommands.UndoCheckout(
                wkInfo,
                selectedPaths,
                new List<string>(),
                UndoCheckoutModifiers.Recurse,
                progressNotifier);

            return progressNotifier.UndoneItems;
        }

        /// <summary>
        /// Reports only an update operation; see GetOperationStatus for what a different or missing
        /// operation returns.
        /// </summary>
        public OperationStatus GetUpdateStatus(string wkName)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            return GetOperationStatus(wkInfo, OperationType.Update);
        }

        /// <summary>
        /// Chooses the partial or the full update path by workspace type and returns the watcher's
        /// status right after the update is handed to the executor.
        /// </summary>
        public OperationStatus Update(string wkName)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            if (!IsPartialWorkspace(wkInfo))
            {
                return FullUpdate(wkInfo);
            }

            return PartialUpdate(wkInfo);
        }

        /// <summary>
        /// ObjectType is matched exactly against "changeset", "branch" and "label"; anything else
        /// throws SWITCH_OPERATION_NOT_SUPPORTED. Each helper sets the watcher through its out
        /// parameter or throws before returning.
        /// </summary>
        public OperationStatus Switch(string wkName, SwitchTarget switchTarget, IUnityOrgResolver unityOrgResolver)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            IOperationWatcher watcher;

            switch (switchTarget.ObjectType)
            {
                case "changeset":
                    SwitchToChangeset(wkInfo, switchTarget.Object, unityOrgResolver, out watcher);
                    break;
                case "branch":
                    SwitchToBranch(wkInfo, switchTarget.Object, unityOrgResolver, out watcher);
                    break;
                case "label":
                    SwitchToLabel(wkInfo, switchTarget.Object, unityOrgResolver, out watcher);
                    break;
                default:
                    throw new CmClientException("SWITCH_OPERATION_NOT_SUPPORTED");
            };

            // Returns the status the watcher reports at this moment; GetUpdateStatus can be polled
            // later for the same workspace.
            return watcher.GetStatus();
        }

        /// <summary>
        /// Each instruction becomes a ConfiguredPath whose flag is true only when the action is
        /// Load, so every other action is passed as false. The configure call runs inside the
        /// executor with a PartialUpdateWatcher that reads the same UpdateProgress object the
        /// command writes to.
        /// </summary>
        public OperationStatus PartialConfigure(
            string wkName,
            ApiPartialConfigureInfo info)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            UpdateProgress progress = new UpdateProgress();

            PartialConfigureCmdImpl cmdConfigure = new PartialConfigureCmdImpl(null, progress);

            PartialUpdateWatcher watcher = new PartialUpdateWatcher(progress);

            List<ConfiguredPath> paths = info.Instructions
                .Select(l => new ConfiguredPath(l.Path, l.Action == ApiPartialConfigureInfo.PartialConfigureAction.Load)).ToList();

            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
                cmdConfigure.PartialConfigure(wkInfo, false, paths, false));

            return watcher.GetStatus();
        }

        /// <summary>
        /// Reports only a check-in operation; a running update or anything else yields a default
        /// status.
        /// </summary>
        public OperationStatus GetCheckinStatus(string wkName)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            return GetOperationStatus(wkInfo, OperationType.Checkin);
        }

        /// <summary>
        /// Partial workspaces use PartialCheckinCmdImpl, and all others build check-in parameters
        /// for a full check-in operation.
        /// </summary>
        public OperationStatus Checkin(string wkName, CheckinData checkinData)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            if (!IsPartialWorkspace(wkInfo))
            {
                return FullCheckin(wkInfo, checkinData);
            }

            return PartialCheckin(wkInfo, checkinData);
        }

        /// <summary>
        /// Partial workspaces get a status with a localized message instead of an exception, and
        /// nothing is shelved. For other workspaces, the shelve runs as a check-in operation
        /// through the executor, watched by a CheckinWatcher.
        /// </summary>
        public OperationStatus CreateShelveset(string wkName, ShelveCreateData shelveCreateData)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            if (IsPartialWorkspace(wkInfo))
            {
                return new OperationStatus(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NotAvailableForGameUISelectiveWorkspace));
            }

            CheckinParamsBuilder paramsBuilder = new CheckinParamsBuilder(wkInfo.ClientPath);

            var ciParams = paramsBuilder.BuildForShelve(shelveCreateData);

            ICheckinOperation checkinOp = new ShelveOperation(null);
            IOperationWatcher watcher = new CheckinWatcher(checkinOp);

            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () => checkinOp.Run(ciParams));

            return watcher.GetStatus();
        }

        /// <summary>
        /// The formatter is asked for the properties "path" and "branch" in that order, so in the
        /// first resolved row index 0 is the path and index 1 is the branch. The cast throws
        /// InvalidCastException if the factory returns a formatter that is not an ObjectFormatter.
        /// </summary>
        public ApiRevisionContent GetRevision(long revId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            RevisionInfo revisionInfo = mObjectInfoProvider.GetRevisionInfo(revId, repInfo);

            var formater = mRevisionFormatterFactory
                .GetRevisionFormatter(repInfo, revisionInfo, new string[] { "path", "branch" });

            string[] properties = ((ObjectFormatter)formater).Resolve()[0];

            return new ApiRevisionContent(revisionInfo, properties[0], properties[1], repInfo);
        }

        /// <summary>
        /// The branch is resolved first so the selector uses its stored BranchName; content that
        /// cannot be found under that selector turns into an ItemNotFoundException of kind
        /// "branch".
        /// </summary>
        public ApiRevisionContent GetRevisionFromBranch(string path, string branchName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(branchName, repInfo);

            string selector = SelectorBuilder.GetSelectorFromSmartBranch(repInfo, brInfo.BranchName);
            ApiRevisionContent apiRevision = GetRevisionFromSelector(selector, path, repInfo);

            if (apiRevision == null)
            {
                throw new ItemNotFoundException(path, "branch", brInfo.BranchName, repName);
            }

            return apiRevision;
        }

        /// <summary>
        /// The label is looked up first, which gives its stored name for the error message, while
        /// the selector itself is built from labelName as passed in.
        /// </summary>
        public ApiRevisionContent GetRevisionFromLabel(string path, string labelName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            MarkerInfo lbInfo = mObjectInfoProvider.GetLabelInfo(labelName, repInfo);

            string selector = SelectorBuilder.GetSelectorFromLabel(repInfo, labelName);
            ApiRevisionContent apiRevision = GetRevisionFromSelector(selector, path, repInfo);

            if (apiRevision == null)
            {
                throw new ItemNotFoundException(path, "label", lbInfo.Name, repName);
            }

            return apiRevision;
        }

        /// <summary>
        /// The selector combines the branch that owns the changeset with the changeset number; for
        /// changeset 42 on branch B, it names B at changeset 42.
        /// </summary>
        public ApiRevisionContent GetRevisionFromChangeset(string path, long csetId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            ChangesetInfo cInfo = mObjectInfoProvider.GetChangesetInfo(csetId, repInfo);
            BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(cInfo.BranchId, repInfo);

            string selector = SelectorBuilder.GetSelectorFromBranchAndChangeset(repInfo, brInfo.BranchName, csetId.ToString());
            ApiRevisionContent apiRevision = GetRevisionFromSelector(selector, path, repInfo);

            if (apiRevision == null)
            {
                throw new ItemNotFoundException(path, "changeset", csetId.ToString(), repName);
            }

            return apiRevision;
        }

        /// <summary>
        /// The revision type is written to the out parameter before the directory check, so callers
        /// still learn the type when null is returned for a directory; for any other type, the
        /// downloader's result is returned.
        /// </summary>
        public string DownloadRevisionContentToFile(
            long revId,
            string repName,
            IUnityOrgResolver unityOrgResolver,
            out EnumRevisionType revisionType)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            RevisionInfo revisionInfo = mObjectInfoProvider.GetRevisionInfo(revId, repInfo);

            revisionType = revisionInfo.Type;

            if (revisionInfo.Type == EnumRevisionType.enDir)
            {
                return null;
            }

            return mContentDownloader.DownloadRevisionContentToFile(repInfo.GetRepSpec(), revisionInfo);
        }

        /// <summary>
        /// Passing null as the source makes DoGetChangesetDiff compare the changeset with its
        /// parent, so this shows what the changeset itself changed.
        /// </summary>
        public List<ApiDiff> GetChangesetDiff(long changesetId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            ChangesetInfo csetInfo = mObjectInfoProvider.GetChangesetInfo(changesetId, repInfo);

            return DoGetChangesetDiff(null, csetInfo, repInfo);
        }

        /// <summary>
        /// Both changesets are resolved in the same repository, and the diff runs from the source
        /// to the destination.
        /// </summary>
        public List<ApiDiff> GetChangesetDiff(long srcCsetId, long dstCsetId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo rInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            ChangesetInfo srcCsetInfo = mObjectInfoProvider.GetChangesetInfo(srcCsetId, rInfo);
            ChangesetInfo dstCsetInfo = mObjectInfoProvider.GetChangesetInfo(dstCsetId, rInfo);

            return DoGetChangesetDiff(srcCsetInfo, dstCsetInfo, rInfo);
        }

        /// <summary>
        /// Diffs from the branch's parent changeset to its last changeset, branchInfo.Changeset, so
        /// the result covers all the work done on the branch.
        /// </summary>
        public List<ApiDiff> GetBranchDiff(string branchName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo rInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            BranchInfo branchInfo = mObjectInfoProvider.GetBranchInfo(branchName, rInfo);
            ChangesetInfo lastChangesetInBranch = mObjectInfoProvider.GetChangesetInfo(branchInfo.Changeset, rInfo);
            ChangesetInfo parentChangesetInBranch = mObjectInfoProvider.GetBranchParentChangeset(branchInfo, rInfo);

            return DoGetChangesetDiff(parentChangesetInBranch, lastChangesetInBranch, rInfo);
        }

        /// <summary>
        /// Adds one path, given relative to the workspace, and returns the full path of every node
        /// added, including children of added directories. A failed after-trigger is rethrown as
        /// the exception the trigger produced.
        /// </summary>
        public List<string> Add(
            string wkName,
            string path,
            AddOptions options)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            List<string> selectedPaths = InputPathsNormalizer.BuildSelectedPathsList(wkInfo.ClientPath, new string[] { path });

            WkAddResult result = mBaseCommands.Add(
                selectedPaths.ToArray(), options, null, null, out var _);

            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;

            List<string> operationResults = new List<string>();

            foreach (AddWorkspaceTreeNode node in result.AddWkTreeNode)
                BuildWkOperationResults(operationResults, node.RootPath, node.Node);

            return operationResults;
        }

        /// <summary>
        /// Returns the normalized input paths when the command layer reports at least one
        /// checked-out node, and an empty list when none were checked out; a failed after-trigger
        /// is rethrown.
        /// </summary>
        public List<string> Checkout(string wkName, string path)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            List<string> selectedPaths = InputPathsNormalizer.BuildSelectedPathsList(wkInfo.ClientPath, new string[] { path });

            WkTriggerResult result = mBaseCommands.CheckOut(selectedPaths.ToArray(), false);
            if (result.HasTriggerFailed)
            {
                throw result.AfterTriggerException;
            }

            if (result.WkNodes.Count > 0)
            {
                return selectedPaths;
            }

            return new List<string>();
        }

        /// <summary>
        /// Moves a workspace item and returns the path where it ends up.
        /// </summary>
        public List<string> Move(string wkName, string path, string destination)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            string selectedPath = InputPathsNormalizer.BuildSelectedPath(wkInfo.ClientPath, path);
            string selectedDestination = InputPathsNormalizer.BuildSelectedPath(wkInfo.ClientPath, destination);

            // Checked before the move because the result path depends on it: moving "/wk/a.txt" to
            // an existing directory "/wk/docs" puts the item at "/wk/docs/a.txt", while any other
            // destination is taken as the new full name.
            bool destinationIsDirectory = System.IO.Directory.Exists(selectedDestination);

            // The move combines the Controlled, TryAutoCheckout and Force modifiers.
            MoveModifiers modifier = MoveModifiers.Controlled | MoveModifiers.TryAutoCheckout | MoveModifiers.Force;

            mBaseCommands.Move(selectedPath, selectedDestination, modifier);

            string newMovedPath = selectedDestination;

            if (destinationIsDirectory)
            {
                newMovedPath = Path.Combine(selectedDestination, Path.GetFileName(selectedPath));
            }

            return new List<string>() { newMovedPath };
        }

        /// <summary>
        /// Only the first normalized path is deleted, with the Force modifier, and that same path
        /// is returned.
        /// </summary>
        public List<string> Remove(string wkName, string path)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            string selectedPath = InputPathsNormalizer.BuildSelectedPathsList(wkInfo.ClientPath, new string[] { path })[0];

            DeleteModifiers modifier = DeleteModifiers.Force;

            mBaseCommands.Delete(selectedPath, modifier);

            return new List<string>(new string[] { selectedPath });
        }

        /// <summary>
        /// Reverts one workspace item to the revision it had in the given changeset. The normalized
        /// path is what gets reverted, while a separately built absolute path is used to find the
        /// workspace tree node, and that node supplies both the item id and the current revision.
        /// </summary>
        public List<string> Revert(string wkName, string path, long changesetId)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);

            string currentFilePath = InputPathsNormalizer.BuildSelectedPathsList(wkInfo.ClientPath, new string[] { path })[0];
            string destFileFullPath = Path.GetFullPath(Path.Combine(wkInfo.ClientPath, path));

            var repInfo = CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(wkInfo.ClientPath);
            var wkTreeNode = CmConnection.Get().GetWorkspaceTreeHandler().WkGetWorkspaceTreeNode(destFileFullPath);

            if (wkTreeNode == null)
            {
                throw new ItemNotFoundException(path, "workspace", wkName, repInfo.GetRepSpec().Name);
            }

            var repSpecResolver = new SpecResolver(repInfo);
            var revInfoFromTreeNode = wkTreeNode.RevInfo;

            // The base revision is located by the item id plus the requested changeset number; a
            // result that is not a RevisionInfo means the item did not exist there, and an
            // ItemNotFoundException is thrown.
            var baseRevInfo = repSpecResolver.GetObjectInfoFromSpec(new RevSpec { itemId = revInfoFromTreeNode.ItemId, changesetNumber = changesetId }) as RevisionInfo;

            if (baseRevInfo == null)
            {
                throw new ItemNotFoundException(wkTreeNode.RevInfo.ItemId.ToString(), "changeset", changesetId.ToString(), repInfo.GetRepSpec().Name);
            }

            mBaseCommands.Revert(currentFilePath, wkInfo, revInfoFromTreeNode, baseRevInfo, repInfo.GetRepSpec().ToString());

            return new List<string> { currentFilePath };
        }

        /// <summary>
        /// The path and changeset select one revision, and only its ItemId is used, so the history
        /// covers that item rather than the path; the repository name passed in is used as the
        /// display name.
        /// </summary>
        public List<ApiRevisionHistory> GetHistoryFromChangeset(string path, long csetId, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            RevisionInfo revisionInfo = mObjectInfoProvider.GetRevisionInfoFromCsetSpec(path, csetId, repInfo);

            return GetHistoryFromItemId(revisionInfo.ItemId, repName, repInfo);
        }

        /// <summary>
        /// The same as the changeset form, except that the item is found at the path under the
        /// given label.
        /// </summary>
        public List<ApiRevisionHistory> GetHistoryFromLabel(string path, string labelName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            RevisionInfo revisionInfo = mObjectInfoProvider.GetRevisionInfoFromLabelSpec(path, labelName, repInfo);

            return GetHistoryFromItemId(revisionInfo.ItemId, repName, repInfo);
        }

        /// <summary>
        /// The same as the changeset form, except that the item is found at the path under the
        /// given branch.
        /// </summary>
        public List<ApiRevisionHistory> GetHistoryFromBranch(string path, string branchName, string repName, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repName, unityOrgResolver);
            RevisionInfo revisionInfo = mObjectInfoProvider.GetRevisionInfoFromBranchSpec(path, branchName, repInfo);

            return GetHistoryFromItemId(revisionInfo.ItemId, repName, repInfo);
        }

        /// <summary>
        /// The path is made absolute under the workspace root before history is requested, and the
        /// display name is the repository spec text, not a caller-supplied name.
        /// </summary>
        public List<ApiRevisionHistory> GetHistoryFromWorkspace(string path, string wkName)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            RepositoryInfo repInfo = mObjectInfoProvider.GetWorkspaceRepositoryInfo(wkInfo);

            path = Path.GetFullPath(Path.Combine(wkInfo.ClientPath, path));

            ItemHistory historyResult = mBaseCommands.GetRevisionHistory(path, false);

            return GetApiHistoryFromHistoryResult(historyResult, repInfo.GetRepSpec().ToString());
        }

        /// <summary>
        /// Asks for base and status information for a single path; a null filePath becomes the
        /// workspace root itself. If no info comes back, FirstOrDefault passes null to ApiFileInfo.
        /// </summary>
        public ApiFileInfo GetFileInfo(string wkName, string filePath)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            var cmdImpl = new Codice.Client.BaseCommands.Fileinfo.FileInfoCmdImpl(wkInfo, Codice.Client.BaseCommands.Fileinfo.FileInfoFlags.Base | Codice.Client.BaseCommands.Fileinfo.FileInfoFlags.Status, null);
            string fullPath = Path.GetFullPath(Path.Combine(wkInfo.ClientPath, filePath ?? string.Empty));
            List<string> paths = new List<string>() { fullPath };

            return new ApiFileInfo(cmdImpl.GetFileInfos(paths).FirstOrDefault());
        }

        /// <summary>
        /// Applies a shelveset to the workspace as a merge: the shelve changeset becomes the merge
        /// source, the workspace's mount point for its repository is the target, and the current
        /// changes tree is taken into account. Only file conflicts are reported back, as
        /// destination paths.
        /// </summary>
        public ApplyShelvesetOperationResult ApplyShelveset(string wkName, long shelvesetId)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            RepositoryInfo repInfo = mObjectInfoProvider.GetWorkspaceRepositoryInfo(wkInfo);

            ChangesetInfo changesetInfo = mObjectInfoProvider.GetChangesetInfoFromShelveSpec(repInfo, shelvesetId);
            MergeSource source = GetMergeSourceFromShelve.Get(repInfo, changesetInfo);
            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            Codice.CM.Common.Mount.MountPointWithPath wkMountPoint = GetMountPointForRep.Get(wkInfo, repInfo, null, workspaceTreeHandler);

            // Resolution options are fixed to "forced" with the Merge contributor type.
            MergeResolutionOptions mergeResolutionOptions = new MergeResolutionOptions(
                "forced",
                MergeContributorType.Merge,
                false,
                true);

            MergeResult result = MergeImpl.ApplyShelve(
                wkInfo, source, wkMountPoint, workspaceTreeHandler.GetChangesTree(wkInfo),
                BuildMerge.ProgressForShelve(wkInfo), mergeResolutionOptions);

            return new ApplyShelvesetOperationResult
            {
                Conflicts = ExtractFileConflictsFromMergeResult(result)
            };
        }

        /// <summary>
        /// Restores a deleted item from a revision spec into the workspace at the given path.
        /// </summary>
        public List<string> Undelete(string wkName, string spec, string path, IUnityOrgResolver unityOrgResolver)
        {
            WorkspaceInfo wkInfo = mObjectInfoProvider.GetWorkspaceInfo(wkName);
            RepositoryInfo repInfo = mObjectInfoProvider.GetWorkspaceRepositoryInfo(wkInfo);

            if (repInfo == null || wkInfo == null)
                throw new CmException(CmException.ExceptionType.ISNOT_WK, path);

            SpecGenerator g = new SpecGenerator();
            var repSpec = g.GenRevSpec(false, spec, unityOrgResolver);

            // A spec that cannot be parsed or that is path-based is passed to ExceptIncorrectSpec
            // for rejection.
            if (repSpec == null || (repSpec is PathBasedRevSpec))
                g.ExceptIncorrectSpec(spec);

            // A spec naming a repository other than the workspace's own raises
            // MUST_BE_ON_SAME_REP; a spec with no repository is accepted and resolved against the
            // workspace repository.
            if (repSpec.repSpec != null && (!repSpec.repSpec.EqualsToRepInfo(repInfo)))
                throw new CmClientException(
                    CmClientException.ExceptionType.MUST_BE_ON_SAME_REP, spec, path);

            var revSpec = Codice.Client.Cm.Commands.UndeleteCmd.ConvertToRevSpec(repInfo, repSpec, spec);

            UndeleteCmdImpl undeleteCmd = new UndeleteCmdImpl(null);

            // Leading slashes are trimmed because Path.Combine returns the second argument
            // unchanged when it is rooted; "/a/b.txt" becomes "a/b.txt" and then lands under the
            // workspace root.
            string destPath = Path.GetFullPath(Path.Combine(wkInfo.ClientPath, path.TrimStart('/')));

            undeleteCmd.Undelete(repInfo.GetRepSpec(), wkInfo, revSpec, destPath);

            List<string> operationResults = new List<string>();

            // The original path is reported only if a file exists at the destination afterwards,
            // so a restored directory gives an empty list.
            if (File.Exists(destPath))
                operationResults.Add(path);

            return operationResults;
        }

        /// <summary>
        /// Keeps only the conflicts that are FileConflict instances and returns their destination
        /// paths; other entries in FileConflicts are ignored.
        /// </summary>
        private static List<string> ExtractFileConflictsFromMergeResult(MergeResult mergeResult)
        {
            List<string> fileConflicts = new List<string>();

            foreach (var fileConflict in mergeResult.ResultConflicts.FileConflicts)
            {
                var fileConflictModel = fileConflict as FileConflict;

                if (fileConflictModel != null)
                {
                    fileConflicts.Add(fileConflictModel.Dst.Path);
                }
            }

            return fileConflicts;
        }

        /// <summary>
        /// Seeding the SpecGenerator with the workspace's default repository lets a bare changeset
        /// number resolve in that repository. Partial workspaces set the selector and update to the
        /// changeset in one command; full workspaces check pending changes and switch, both inside
        /// the action handed to the executor.
        /// </summary>
        private void SwitchToChangeset(WorkspaceInfo wkInfo, string targetCset, IUnityOrgResolver unityOrgResolver, out IOperationWatcher watcher)
        {
            SpecGenerator g = new SpecGenerator(mObjectInfoProvider.GetDefaultWorkspaceRepository(wkInfo));
            ChangesetSpec csetSpec = g.GenChangesetSpec(false, targetCset, unityOrgResolver);

            if (csetSpec == null)
                throw new ChangesetNotFoundException(targetCset);

            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(csetSpec.repSpec);
            ChangesetInfo csetInfo = mObjectInfoProvider.GetChangesetInfo(csetSpec.csNumber, repInfo);
            BranchInfo brInfo = mObjectInfoProvider.GetBranchInfo(csetInfo.BranchId, repInfo);

            if (IsPartialWorkspace(wkInfo))
            {
                UpdateProgress progress = new UpdateProgress();
                watcher = new PartialUpdateWatcher(progress);
                PartialSwitchCmdImpl partialSwitchCmdImpl = new PartialSwitchCmdImpl(null);

                mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
                    partialSwitchCmdImpl.SetSelectorAndUpdateToChangeset(
                        repInfo, wkInfo, brInfo.Name, csetSpec.csNumber, SetSelectorFlags.None, progress));

                return;
            }

            watcher = new UpdateWatcher(new UpdateNotifier());
            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
            {
                // The pending-changes check sits inside the launched action, so it is evaluated
                // when the executor runs the action rather than before launch.
                PendingChangesBeforeSwitchFromApi.AssertCanSwitchToChangeset(wkInfo, repInfo, brInfo, csetInfo);

                mBaseCommands.SwitchToChangeset(
                    wkInfo,
                    repInfo,
                    brInfo,
                    csetInfo,
                    UpdateFlags.None,
                    null,
                    null);
            });
        }

        /// <summary>
        /// The label is resolved before the workspace type is checked, so a missing label is
        /// reported even for a partial workspace, which otherwise always throws
        /// PARTIAL_SWITCH_TO_LABEL_ERROR_NOT_SUPPORTED.
        /// </summary>
        private void SwitchToLabel(WorkspaceInfo wkInfo, string targetLabel, IUnityOrgResolver unityOrgResolver, out IOperationWatcher watcher)
        {
            SpecGenerator g = new SpecGenerator(mObjectInfoProvider.GetDefaultWorkspaceRepository(wkInfo));
            MarkerSpec markerSpec = g.GenMarkerSpec(false, targetLabel, unityOrgResolver);

            if (markerSpec == null)
                throw new LabelNotFoundException(targetLabel);

            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(markerSpec.repSpec);
            MarkerInfo labelInfo = mObjectInfoProvider.GetLabelInfo(markerSpec.markerName, repInfo);

            if (IsPartialWorkspace(wkInfo))
            {
                throw new CmClientException("PARTIAL_SWITCH_TO_LABEL_ERROR_NOT_SUPPORTED");
            }

            watcher = new UpdateWatcher(new UpdateNotifier());
            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
            {
                PendingChangesBeforeSwitchFromApi.AssertCanSwitchToLabel(wkInfo, repInfo, labelInfo);

                mBaseCommands.SwitchToLabel(
                    wkInfo,
                    repInfo,
                    labelInfo,
                    UpdateFlags.None,
                    null,
                    null);
            });
        }

        /// <summary>
        /// Only a BranchNameSpec is accepted; any other spec kind from GenBranchSpec becomes null
        /// through the as-cast and is reported as BranchNotFoundException.
        /// </summary>
        private void SwitchToBranch(WorkspaceInfo wkInfo, string targetBranch, IUnityOrgResolver unityOrgResolver, out IOperationWatcher watcher)
        {
            SpecGenerator g = new SpecGenerator(mObjectInfoProvider.GetDefaultWorkspaceRepository(wkInfo));

            BranchNameSpec branchSpec = g.GenBranchSpec(false, targetBranch, unityOrgResolver) as BranchNameSpec;
            if (branchSpec == null)
                throw new BranchNotFoundException(targetBranch);

            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(branchSpec.repSpec);
            BranchInfo branchInfo = mObjectInfoProvider.GetBranchInfo(branchSpec.brName, repInfo);

            if (IsPartialWorkspace(wkInfo))
            {
                UpdateProgress progress = new UpdateProgress();
                watcher = new PartialUpdateWatcher(progress);
                PartialSwitchCmdImpl partialSwitchCmdImpl = new PartialSwitchCmdImpl(null);

                mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
                    partialSwitchCmdImpl.SetSelectorAndUpdate(
                        repInfo, wkInfo, branchSpec.brName, SetSelectorFlags.None, progress));

                return;
            }

            watcher = new UpdateWatcher(new UpdateNotifier());
            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () =>
            {
                PendingChangesBeforeSwitchFromApi.AssertCanSwitchToBranch(wkInfo, repInfo, branchInfo);

                mBaseCommands.SwitchToBranch(
                    wkInfo,
                    repInfo,
                    branchInfo,
                    UpdateFlags.None,
                    null,
                    null);
            });
        }

        /// <summary>
        /// Runs inside the action launched by FullUpdate: the pending-changes policy is checked
        /// first, and only when it allows continuing is the whole workspace root updated.
        /// </summary>
        private void LaunchUpdate(WorkspaceInfo wkInfo)
        {
            PendingChangesBeforeSwitchFromApi.AssertCanUpdate(wkInfo);

            mBaseCommands.Update(
                wkInfo.ClientPath, null, UpdateFlags.None, null);
        }

        /// <summary>
        /// Returns a default OperationStatus when no watcher is registered for the workspace or the
        /// watcher belongs to another operation type; for example, asking for update status while a
        /// check-in runs gives the default. Otherwise a stored exception takes precedence, giving a
        /// status holding its message, and only then is the watcher's own status returned.
        /// </summary>
        private OperationStatus GetOperationStatus(WorkspaceInfo wkInfo, OperationType operationType)
        {
            IOperationWatcher operationWatcher = mActionExecutor.GetOperationWatcher(wkInfo.Id);

            if (operationWatcher == null || operationWatcher.GetOperationType() != operationType)
                return new OperationStatus();

            Exception ex = mActionExecutor.GetException(wkInfo.Id);

            if (ex != null)
            {
                return new OperationStatus(ex.Message);
            }

            return operationWatcher.GetStatus();
        }

        /// <summary>
        /// Origin is parsed with long.Parse, so text that is not a number throws FormatException.
        /// TopLevel passes -1 in place of a parent branch id; otherwise the parent is the branch
        /// that owns the origin changeset, which is also the new branch's base.
        /// </summary>
        private ApiBranch CreateBranchFromChangeset(RepositoryInfo repInfo, ApiNewBranch newBranch)
        {
            long csetId = long.Parse(newBranch.Origin);

            ChangesetInfo csInfo = mObjectInfoProvider.GetChangesetInfo(csetId, repInfo);
            long parentBranchId = newBranch.TopLevel ? -1 : csInfo.BranchId;

            BranchInfo brInfo = mBaseCommands.CreateBranch(repInfo, newBranch.Name, parentBranchId, csInfo.ChangesetId, newBranch.Comment);

            if (brInfo == null)
                return null;

            return new ApiBranch(brInfo, repInfo);
        }

        /// <summary>
        /// The new branch starts at the origin branch's head changeset, info.Changeset, and takes
        /// the origin branch as its parent unless TopLevel is set.
        /// </summary>
        private ApiBranch CreateBranchFromBranch(RepositoryInfo repInfo, ApiNewBranch newBranch)
        {
            BranchInfo info = mObjectInfoProvider.GetBranchInfo(newBranch.Origin, repInfo);
            long parentBranchId = newBranch.TopLevel ? -1 : info.BranchId;

            BranchInfo obj = mBaseCommands.CreateBranch(repInfo, newBranch.Name, parentBranchId, info.Changeset, newBranch.Comment);

            if (obj == null)
                return null;

            return new ApiBranch(obj, repInfo);
        }

        /// <summary>
        /// The label's changeset is the base; its owning branch is looked up only when a parent is
        /// needed, so a top-level branch skips that lookup and keeps -1.
        /// </summary>
        private ApiBranch CreateBranchFromLabel(RepositoryInfo repInfo, ApiNewBranch newBranch)
        {
            long parentBranchId = -1;

            MarkerInfo info = mObjectInfoProvider.GetLabelInfo(newBranch.Origin, repInfo);
            if (!newBranch.TopLevel)
            {
                ChangesetInfo lbCsInfo = mObjectInfoProvider.GetChangesetInfo(info.Changeset, repInfo);
                parentBranchId = lbCsInfo.BranchId;
            }

            BranchInfo brInfo = mBaseCommands.CreateBranch(repInfo, newBranch.Name, parentBranchId, info.Changeset, newBranch.Comment);

            if (brInfo == null)
                return null;

            return new ApiBranch(brInfo, repInfo);
        }

        /// <summary>
        /// Returns null when no content is found for the path under the selector; each caller turns
        /// that into an ItemNotFoundException carrying its own object kind.
        /// </summary>
        private ApiRevisionContent GetRevisionFromSelector(string selector, string path, RepositoryInfo repInfo)
        {
            TreeContent content = mBaseCommands.GetSelectorContent(selector, path, false);

            if (content == null)
                return null;

            return new ApiRevisionContent(path, content, repInfo);
        }

        private void InitConfiguration()
        {
            if (string.IsNullOrEmpty(mClientConfFilePath))
                ClientConfig.Get();
            else
                ClientConfig.Init(mClientConfFilePath);
        }

        /// <summary>
        /// Uses the destination's parent when no source is given; for destination 12 with ParentId
        /// 11, the diff runs from 11 to 12. An empty or null diff list yields an empty result, and
        /// the branch resolver is created only when there are diffs to annotate.
        /// </summary>
        private List<ApiDiff> DoGetChangesetDiff(ChangesetInfo srcCset, ChangesetInfo dstCset, RepositoryInfo repInfo)
        {
            long srcCsetId = (srcCset == null) ? dstCset.ParentId : srcCset.ChangesetId;
            long dstCsetId = dstCset.ChangesetId;

            List<ClientDiff> diffs = mBaseCommands.DiffChangeset(repInfo, srcCsetId, dstCsetId);

            List<ApiDiff> apiDiffs = new List<ApiDiff>();

            if ((diffs == null) || (diffs.Count == 0))
                return apiDiffs;

            IBranchResolver brResolver = mBranchResolverFactory.GetBranchResolver();

            foreach (ClientDiff diff in diffs)
            {
                ApiDiff apiDiff = new ApiDiff(diff);

                AddMergeInfoToDiff(diff, apiDiff, brResolver);

                apiDiffs.Add(apiDiff);
            }

            return apiDiffs;
        }

        /// <summary>
        /// If the configured language cannot be set, localization is initialized with an empty
        /// language before the exception is rethrown, so Localization is set up even though Init
        /// fails.
        /// </summary>
        private void InitLocalization()
        {
            try
            {
                Localization.Init(ClientConfig.Get().GetLanguage());
            }
            catch (Exception)
            {
                Localization.Init(string.Empty);
                throw;
            }
        }

        /// <summary>
        /// Adds to the ApiDiff one ApiMerge per merge recorded on the item, each built from the
        /// merged changeset and its branch. The repository is rebuilt from the name and server held
        /// in the ApiDiff itself, and each merge link's source object is cast to ChangesetInfo,
        /// which throws InvalidCastException if it is anything else.
        /// </summary>
        private void AddMergeInfoToDiff(ClientDiff diff, ApiDiff apiDiff, IBranchResolver branchResolver)
        {
            if (!diff.HasRelatedMerges())
                return;

            RepositorySpec repSpec = RepositorySpec.BuildFromNameAndResolvedServer(
                apiDiff.Repository.Name, apiDiff.Repository.Server);

            RepositoryInfo repInfo = mObjectInfoProvider.GetRepositoryInfo(repSpec);

            foreach (RevisionMerge merge in diff.ItemMerge.Merges)
            {
                ChangesetInfo mergedCsetInfo = (ChangesetInfo)merge.Link.SourceObject;

                BranchInfo brInfo = branchResolver.GetBranchInfo(repSpec, mergedCsetInfo.BranchId);

                apiDiff.AddMerge(new ApiMerge(
                    merge.Type,
                    new ApiChangeset(mergedCsetInfo, brInfo, repInfo)));
            }
        }

        /// <summary>
        /// Delegates fully to MergeImpl, passing the shared object provider so names are resolved
        /// the same way as in the rest of this class.
        /// </summary>
        public MergeResultStatus Merge(string wkName, string source, IUnityOrgResolver unityOrgResolver)
        {
            return MergeImpl.Merge(
                wkName,
                source,
                mObjectInfoProvider,
                unityOrgResolver);
        }

        /// <summary>
        /// AssemblyResolver is enabled before BaseCommandsImpl is created, and client handlers are
        /// registered right after it. The object provider, content downloader and action executor
        /// are then built on that same IBaseCommands instance, so they share one command layer.
        /// </summary>
        private void InitBaseCommandsImpl()
        {
            AssemblyResolver.Enabled();

            mBaseCommands = new BaseCommandsImpl();

            ClientHandlers.Register();

            mObjectInfoProvider = new ObjectInfoProvider(mBaseCommands, new SpecResolverFactory());

            mContentDownloader = new ContentDownloader(mBaseCommands);

            mBranchResolverFactory = new BranchResolverFactory();

            mRevisionFormatterFactory = new RevisionFormatterFactory();

            mActionExecutor = new ActionExecutor(mBaseCommands);
        }

        /// <summary>
        /// "branches" with no query gives "find branches"; "labels" with query Q gives "find labels
        /// where Q".
        /// </summary>
        private string GetQueryString(string objectType, string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return string.Format("find {0}", objectType);
            }

            return string.Format("find {0} where {1}", objectType, query);
        }

        /// <summary>
        /// Walks the tree depth-first, adding each node before its children, with each child's path
        /// built on its parent's; root "/wk" with node "src" and child "a.cs" yields "/wk/src" and
        /// then "/wk/src/a.cs".
        /// </summary>
        private void BuildWkOperationResults(List<string> results, string rootPath, WorkspaceTreeNode node)
        {
            string treeNodePath = Path.Combine(rootPath, node.Name);
            results.Add(treeNodePath);

            if (!node.HasChildren)
            {
                return;
            }

            foreach (WorkspaceTreeNode children in node.Children)
            {
                BuildWkOperationResults(results, treeNodePath, children);
            }
        }

        /// <summary>
        /// History is taken for the item id across the repository, and repositoryDisplayName is
        /// attached to each entry as given.
        /// </summary>
        private List<ApiRevisionHistory> GetHistoryFromItemId(long itemId, string repositoryDisplayName, RepositoryInfo repInfo)
        {
            ItemHistory historyResult = mBaseCommands.GetRevisionHistory(repInfo, itemId);

            return GetApiHistoryFromHistoryResult(historyResult, repositoryDisplayName);
        }

        /// <summary>
        /// A workspace counts as partial when the workspace tree handler reports it as a Game UI
        /// workspace; every partial-versus-full choice in this class goes through this check.
        /// </summary>
        private static bool IsPartialWorkspace(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo);
        }

        /// <summary>
        /// Each revision is paired with the branch entry stored under its BranchId in the same
        /// history result, keeping the order of Revisions.
        /// </summary>
        private List<ApiRevisionHistory> GetApiHistoryFromHistoryResult(ItemHistory historyResult, string repositoryDisplayName)
        {
            List<ApiRevisionHistory> result = new List<ApiRevisionHistory>();

            foreach (HistoryRevision revision in historyResult.Revisions)
            {
                HistoryBranch branch = historyResult.Branches[revision.BranchId];
                result.Add(new ApiRevisionHistory(revision, branch, repositoryDisplayName));
            }

            return result;
        }

        /// <summary>
        /// A null checkinData checks in with null paths and comment and with Recurse false. The
        /// selected paths are normalized inside the lambda, so that happens when the executor runs
        /// the action, and the watcher reads the progress object of the same command instance.
        /// </summary>
        private OperationStatus PartialCheckin(WorkspaceInfo wkInfo, CheckinData checkinData)
        {
            PartialCheckinCmdImpl partialCheckinCmdImpl = new PartialCheckinCmdImpl(null, wkInfo);
            IOperationWatcher watcher = new PartialCheckinWatcher(partialCheckinCmdImpl.Progress);

            mActionExecutor.LaunchNotifierAction(
                wkInfo,
                watcher,
                () => partialCheckinCmdImpl.PartialCheckin(
                    InputPathsNormalizer.BuildSelectedPathsList(wkInfo.ClientPath, checkinData?.Paths),
                    checkinData?.Comment,
                    checkinData?.Recurse ?? false,
                    false,
                    false,
                    out List<ItemError> _));

            return watcher.GetStatus();
        }

        /// <summary>
        /// The check-in parameters are built from checkinData before launch, so bad input shows up
        /// here, while the operation itself runs through the executor with a watcher attached to
        /// that same operation.
        /// </summary>
        private OperationStatus FullCheckin(WorkspaceInfo wkInfo, CheckinData checkinData)
        {
            CheckinParamsBuilder paramsBuilder = new CheckinParamsBuilder(wkInfo.ClientPath);

            var ciParams = paramsBuilder.Build(checkinData);

            ICheckinOperation checkinOp = mBaseCommands.CreateCheckInOperation();
            IOperationWatcher watcher = new CheckinWatcher(checkinOp);

            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () => checkinOp.Run(ciParams));

            return watcher.GetStatus();
        }

        /// <summary>
        /// The command and the watcher share one UpdateProgress object, which is how the returned
        /// status reflects the running partial update.
        /// </summary>
        private OperationStatus PartialUpdate(WorkspaceInfo wkInfo)
        {
            UpdateProgress progress = new UpdateProgress();

            PartialUpdateCmdImpl cmdUpdate = new PartialUpdateCmdImpl(null, progress);

            PartialUpdateWatcher watcher = new PartialUpdateWatcher(progress);

            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () => cmdUpdate.PartialUpdate(wkInfo, null, false));

            return watcher.GetStatus();
        }

        /// <summary>
        /// The update runs through LaunchUpdate inside the executor, so the pending-changes check
        /// also runs there, not on the calling thread before launch.
        /// </summary>
        private OperationStatus FullUpdate(WorkspaceInfo wkInfo)
        {
            IOperationWatcher watcher = new UpdateWatcher(new UpdateNotifier());
            mActionExecutor.LaunchNotifierAction(wkInfo, watcher, () => LaunchUpdate(wkInfo));

            return watcher.GetStatus();
        }

        /// <summary>
        /// One static set of moved-item matching options, used by GetPendingChanges for every
        /// workspace.
        /// </summary>
        static readonly MovedMatchingOptions DEFAULT_MOVED_MATCHING_OPTIONS
            = new MovedMatchingOptions
            {
                AllowedChangesPerUnit = 0.2,
                bTxtMatchingOnlySameExtension = true,
                bBinMatchingOnlySameExtension = true,
                bIgnoreEolAndWhitespaces = true
            };

        /// <summary>
        /// Turns the configured pending-changes-on-switch policy into exceptions: any calculated
        /// action other than ContinueOperation throws PendingChangesException, so the update or
        /// switch that follows runs only when the policy allows it.
        /// </summary>
        static class PendingChangesBeforeSwitchFromApi
        {
            /// <summary>
            /// Evaluates the policy for a plain update with no flags.
            /// </summary>
            public static void AssertCanUpdate(
                WorkspaceInfo wkInfo)
            {
                PendingChangesBeforeSwitchAction.Action action =
                    PendingChangesBeforeSwitchAction.CalculateForUpdate(
                        wkInfo,
                        UpdateFlags.None,
                        ClientConfig.Get().GetPendingChangesOnSwitchAction(),
                        null,
                        null);

                if (action != PendingChangesBeforeSwitchAction.Action.ContinueOperation)
                    throw new PendingChangesException(
                        "CANNOT_UPDATE_WITH_PENDING_CHANGES");
            }

            /// <summary>
            /// Describes the target as a branch selector entry in the target repository.
            /// </summary>
            public static void AssertCanSwitchToBranch(
                WorkspaceInfo wkInfo,
                RepositoryInfo targetRepInfo,
                BranchInfo targetBrInfo)
            {
                var switchToSelectorEntry = new SwitchToBranchSelectorEntry(targetRepInfo, targetBrInfo.Name);

                AssertCanSwitch(wkInfo, switchToSelectorEntry);
            }

            /// <summary>
            /// The target changeset is given as text next to its branch name, matching the
            /// branch-and-changeset selector form.
            /// </summary>
            public static void AssertCanSwitchToChangeset(
                WorkspaceInfo wkInfo,
                RepositoryInfo targetRepInfo,
                BranchInfo targetBrInfo,
                ChangesetInfo targetCsetInfo)
            {
                var switchToSelectorEntry = new SwitchToChangesetSelectorEntry(
                    targetRepInfo, targetBrInfo.Name, targetCsetInfo.ChangesetId.ToString());

                AssertCanSwitch(wkInfo, switchToSelectorEntry);
            }

            /// <summary>
            /// The label is identified by its stored name in the target repository.
            /// </summary>
            public static void AssertCanSwitchToLabel(
                WorkspaceInfo wkInfo,
                RepositoryInfo targetRepInfo,
                MarkerInfo targetLbInfo)
            {
                var switchToSelectorEntry = new SwitchToLabelSelectorEntry(targetRepInfo, targetLbInfo.Name);

                AssertCanSwitch(wkInfo, switchToSelectorEntry);
            }

            /// <summary>
            /// Builds the selector text the workspace would have after the switch, parses it into a
            /// WorkspaceSelector, and checks the configured policy against that new selector rather
            /// than the current one.
            /// </summary>
            private static void AssertCanSwitch(
                WorkspaceInfo wkInfo,
                SwitchToSelectorEntry switchToSelectorEntry)
            {
                string newSelectorText = SwitchToBranchCmdImpl.BuildNewSelector(wkInfo, switchToSelectorEntry);

                Codice.CM.Common.Selectors.WorkspaceSelector newWorkspaceSelector =
                    CmConnection.Get().GetSelectorHandler().GetSelectorFromText(newSelectorText, true);

                UserAction action = ClientConfig.Get().GetPendingChangesOnSwitchAction();

                PendingChangesBeforeSwitchAction.Action switchAction =
                    PendingChangesBeforeSwitchAction.CalculateForSwitch(
                        wkInfo, newWorkspaceSelector, UpdateFlags.None,
                        SetSelectorFlags.None, action, null, null);

                if (switchAction != PendingChangesBeforeSwitchAction.Action.ContinueOperation)
                    throw new PendingChangesException(
                        "CANNOT_SWITCH_WITH_PENDING_CHANGES");
            }
        }
    }
}
