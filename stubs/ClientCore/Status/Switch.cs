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
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public static Action CalculateForPartialSwitch(
            WorkspaceInfo wkInfo,
            UserAction userAction,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public List<OutOfDateItemsByMount> PartialUpdateToChangeset(
            WorkspaceInfo wkInfo, IList<string> paths, long changesetId, bool bMerge)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public void SetSelectorAndUpdateToChangeset(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            SetSelectorFlags flags,
            UpdateProgress progress)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
