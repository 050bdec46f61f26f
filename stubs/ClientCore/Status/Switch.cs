// Stand-in for the vendor's client library: the pending-changes checks before and after a switch or update, and the partial (selective) workspace operations.
namespace Codice.Client.Commands
{
    /// <summary>An update or switch refused because of pending changes.</summary>
    public class PendingChangesException : CmClientException
    {
        public PendingChangesException(string key) : base(key) { }

        public PendingChangesException(string key, params object[] args) : base(key, args) { }
    }
}

namespace Codice.Client.BaseCommands
{
    using Codice.CM.Common.Selectors;
    using Codice.CM.Common.Update.Partial;

    /// <summary>Asks the user whether to go on although the workspace has pending changes.</summary>
    public interface IContinueWithPendingChangesQuestioner
    {
        bool ContinueWithPendingChanges();
    }

    /// <summary>Applies, after a partial switch, the shelve that carried the pending changes.</summary>
    public interface IApplyShelveAfterPartialSwitchOperations
    {
        bool ApplyShelve(WorkspaceInfo wkInfo, long shelvesetId);
    }

    /// <summary>Decides what to do with the pending changes before an update or switch.</summary>
    public static class PendingChangesBeforeSwitchAction
    {
        public enum Action
        {
            ContinueOperation,
            FailByNonAddedIgnored,
            FailByNonHijacked,
            WarnAboutNonAddedIgnored,
            WarnAboutNonHijacked,
        }

        public static Action CalculateForUpdate(
            WorkspaceInfo wkInfo,
            UpdateFlags updateFlags,
            UserAction userAction,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            return Calculate(wkInfo, userAction);
        }

        public static Action CalculateForSwitch(
            WorkspaceInfo wkInfo,
            WorkspaceSelector newSelector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            UserAction userAction,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            return Calculate(wkInfo, userAction);
        }

        public static Action CalculateForPartialSwitch(
            WorkspaceInfo wkInfo,
            UserAction userAction,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            return Calculate(wkInfo, userAction);
        }

        /// <summary>
        /// Without pending changes, or with the None action, the operation goes on; Fail refuses,
        /// Warn asks whether to go on leaving them, Shelve offers to shelve them.
        /// </summary>
        static Action Calculate(WorkspaceInfo wkInfo, UserAction userAction)
        {
            if (userAction == UserAction.None ||
                new PendingWorkspace(wkInfo).GetChanges(WorkspaceLoader.LOCAL_CHANGES).Count == 0)
                return Action.ContinueOperation;

            if (userAction == UserAction.Fail)
                return Action.FailByNonAddedIgnored;

            return userAction == UserAction.Warn ? Action.FailByNonHijacked : Action.WarnAboutNonHijacked;
        }
    }

    /// <summary>Outcome of the pending-changes check: go on or not, and the shelve to bring back.</summary>
    public class PendingChangesBeforeSwitchResult
    {
        PendingChangesBeforeSwitchResult(bool isOperationAllowed, bool bringPendingChanges, long shelvesetId)
        {
            IsOperationAllowed = isOperationAllowed;
            BringPendingChanges = bringPendingChanges;
            ShelvesetId = shelvesetId;
        }

        public static PendingChangesBeforeSwitchResult SwitchAllowed
        {
            get { return new PendingChangesBeforeSwitchResult(true, false, 0); }
        }

        public static PendingChangesBeforeSwitchResult SwitchNotAllowed
        {
            get { return new PendingChangesBeforeSwitchResult(false, false, 0); }
        }

        public static PendingChangesBeforeSwitchResult SwitchAllowedBringingChanges(long shelvesetId)
        {
            return new PendingChangesBeforeSwitchResult(true, true, shelvesetId);
        }

        public bool IsOperationAllowed { get; private set; }

        public bool BringPendingChanges { get; private set; }

        /// <summary>Id of the shelve holding the pending changes (negative, like every shelve).</summary>
        public long ShelvesetId { get; private set; }
    }

    /// <summary>A path to load (or unload) in a partial workspace.</summary>
    public class ConfiguredPath
    {
        public ConfiguredPath(string path, bool load)
        {
            Path = path;
            Load = load;
        }

        public string Path { get; private set; }

        public bool Load { get; private set; }

        public override string ToString()
        {
            return (Load ? "+" : "-") + Path;
        }
    }

    /// <summary>Updates (part of) a partial workspace.</summary>
    public class PartialUpdateCmdImpl
    {
        public PartialUpdateCmdImpl(ICmdNotifier notifier) : this(notifier, new UpdateProgress())
        {
        }

        public PartialUpdateCmdImpl(ICmdNotifier notifier, UpdateProgress progress)
        {
            mNotifier = notifier;
            Progress = progress ?? new UpdateProgress();
        }

        public UpdateProgress Progress { get; private set; }

        public List<OutOfDateItemsByMount> PartialUpdate(WorkspaceInfo wkInfo, IList<string> paths, bool bMerge)
        {
            return Update(wkInfo, paths, WorkspaceStore.Load(wkInfo).Rule);
        }

        public List<OutOfDateItemsByMount> PartialUpdateToChangeset(
            WorkspaceInfo wkInfo, IList<string> paths, long changesetId, bool bMerge)
        {
            ItemSelector rule = WorkspaceStore.Load(wkInfo).Rule;
            return Update(wkInfo, paths, new ItemSelector("/")
            {
                branch = new BranchSelector(rule.branch == null ? null : rule.branch.name, changesetId.ToString()),
            });
        }

        /// <summary>The stand-in merges nothing: a local change on an item the update changes is an error.</summary>
        List<OutOfDateItemsByMount> Update(WorkspaceInfo wkInfo, IList<string> paths, ItemSelector rule)
        {
            List<OutOfDateItemsByMount> result = new List<OutOfDateItemsByMount>();
            PendingWorkspace pw = new PendingWorkspace(wkInfo);
            List<string> scopes = paths == null || paths.Count == 0
                ? new List<string> { "/" } : paths.Select(p => pw.ToCmPath(p)).ToList();

            foreach (string scope in scopes)
            {
                try
                {
                    result.Add(WorkspaceLoader.Run(wkInfo, rule, scope, true, false, null, null, Progress));
                }
                catch (CmClientException ex)
                {
                    Progress.ErrorMessages.Add(new ErrorMessage(pw.ToFullPath(scope), ex.Message));
                }
            }
            return result;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Switches a partial workspace to a branch (or changeset) and updates it.</summary>
    public class PartialSwitchCmdImpl
    {
        public PartialSwitchCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public void SetSelectorAndUpdate(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            SetSelectorFlags flags,
            UpdateProgress progress)
        {
            WorkspaceLoader.Run(wkInfo, new ItemSelector("/") { branch = new BranchSelector(branchName, null) },
                null, false, false, null, null, progress);
        }

        public void SetSelectorAndUpdateToChangeset(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            SetSelectorFlags flags,
            UpdateProgress progress)
        {
            WorkspaceLoader.Run(wkInfo, new ItemSelector("/")
            {
                branch = new BranchSelector(branchName, changesetId.ToString()),
            }, null, false, false, null, null, progress);
        }

        public void SetSelectorAndConfigure(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            SetSelectorFlags flags,
            List<ConfiguredPath> configuredPaths,
            UpdateProgress progress,
            bool bIgnoreCase,
            bool bIgnoreFailed)
        {
            ItemSelector rule = new ItemSelector("/") { branch = new BranchSelector(branchName, null) };
            WorkspaceLoader.Run(wkInfo, rule, null, false, false,
                PartialConfigureCmdImpl.Configure(wkInfo, rule, false, configuredPaths, bIgnoreFailed, progress),
                null, progress);
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Loads and unloads paths of a partial workspace.</summary>
    public class PartialConfigureCmdImpl
    {
        public PartialConfigureCmdImpl(ICmdNotifier notifier, UpdateProgress progress)
        {
            mNotifier = notifier;
            Progress = progress ?? new UpdateProgress();
        }

        public UpdateProgress Progress { get; private set; }

        public void PartialConfigure(
            WorkspaceInfo wkInfo,
            bool bIgnoreCase,
            List<ConfiguredPath> configuredPaths,
            bool bIgnoreFailed)
        {
            ItemSelector rule = WorkspaceStore.Load(wkInfo).Rule;
            OutOfDateItemsByMount items = WorkspaceLoader.Run(wkInfo, rule, null, false, true,
                Configure(wkInfo, null, bIgnoreCase, configuredPaths, bIgnoreFailed, Progress), null, Progress);
            WorkspaceLoader.Report(items, wkInfo, null, mNotifier);
        }

        /// <summary>
        /// The workspace's load rules with the paths added: a path that the changeset the rule
        /// loads (the loaded one when rule is null) does not hold fails, or is skipped with
        /// bIgnoreFailed. A whole workspace starts with nothing loaded.
        /// </summary>
        internal static Dictionary<string, bool> Configure(
            WorkspaceInfo wkInfo, ItemSelector rule, bool bIgnoreCase, List<ConfiguredPath> configuredPaths,
            bool bIgnoreFailed, UpdateProgress progress)
        {
            PendingWorkspace pw = new PendingWorkspace(wkInfo);
            RepositoryState repState = pw.Server.LoadRepository(WorkspaceStore.GetRepository(pw.State));
            TreeNode tree = (rule == null ? repState.GetChangeset(pw.State.ChangesetId) : WorkspaceLoader.Resolve(repState, rule)).Tree;
            Dictionary<string, bool> result = new Dictionary<string, bool>(pw.State.Partial ?? new Dictionary<string, bool>());

            foreach (ConfiguredPath path in configuredPaths)
            {
                string cmPath = FindPath(tree, pw.ToCmPath(path.Path), bIgnoreCase);
                if (cmPath == null)
                {
                    if (!bIgnoreFailed)
                        throw new CmException("CMD_ITEM_DOES_NOT_EXIST", path.Path);
                    progress.ErrorMessages.Add(new ErrorMessage(path.Path,
                        Localization.GetCorrectExceptionMessage(new CmException("CMD_ITEM_DOES_NOT_EXIST", path.Path).Message)));
                    continue;
                }
                foreach (string under in result.Keys.Where(k => PendingWorkspace.IsSameOrUnder(k, cmPath)).ToList())
                    result.Remove(under);
                result[cmPath] = path.Load;
            }
            return result;
        }

        /// <summary>The path as the tree spells it; null when the tree does not hold it.</summary>
        static string FindPath(TreeNode tree, string cmPath, bool bIgnoreCase)
        {
            string result = "/";
            TreeNode node = tree;
            foreach (string part in cmPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                node = node.GetChildrenCopy().FirstOrDefault(c => string.Equals(c.Name, part,
                    bIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                if (node == null)
                    return null;
                result = PendingWorkspace.Join(result, node.Name);
            }
            return result;
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.Check
{
    /// <summary>After a partial switch, brings back the pending changes shelved before it.</summary>
    public class PendingChangesAfterPartialSwitch
    {
        public PendingChangesAfterPartialSwitch(IApplyShelveAfterPartialSwitchOperations operations)
        {
            mOperations = operations;
        }

        public bool Apply(WorkspaceInfo wkInfo, PendingChangesBeforeSwitchResult switchResult)
        {
            if (switchResult == null || !switchResult.BringPendingChanges)
                return true;

            return mOperations.ApplyShelve(wkInfo, switchResult.ShelvesetId);
        }

        readonly IApplyShelveAfterPartialSwitchOperations mOperations;
    }

}
