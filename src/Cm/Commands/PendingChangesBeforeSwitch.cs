/*
 * Decides, before a switch, a partial switch or an update, whether the workspace's pending changes
 * let the operation proceed, and shelves them when the user chooses to. Each Allow method reads
 * the configured pending-changes action and lets PendingChangesBeforeSwitchAction classify the
 * workspace. It then maps that classification to an allowed or refused result, a thrown exception,
 * a continue question or a shelve question. Shelving applies local changes, creates a shelve and
 * undoes the pending changes. The returned result can carry the new shelve id so
 * PendingChangesAfterSwitch can reapply it once the operation is done. The questioners and shelve
 * operations passed in may be null, and the paths that need them then throw instead of prompting.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.LogWrapper;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;

namespace Codice.Client.Cm.Commands
{
    internal class PendingChangesBeforeSwitch
    {
        /// <summary>
        /// Pass isOutputFormatForced as true when --xml or --machinereadable output is in use; it
        /// turns a configured Shelve action into Fail.
        /// </summary>
        internal PendingChangesBeforeSwitch(
            IContinueWithPendingChangesQuestioner continueQuestioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveBeforeSwitchOperations,
            bool isOutputFormatForced,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            mContinueQuestioner = continueQuestioner;
            mShelveQuestioner = shelveQuestioner;
            mShelveBeforeSwitchOperations = shelveBeforeSwitchOperations;
            mIsOutputFormatForced = isOutputFormatForced;
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
        }

        /// <summary>
        /// This is the partial-workspace variant. Both Fail cases throw CmClientException at once
        /// instead of offering to continue, and both Warn cases go straight to the shelve question.
        /// </summary>
        internal PendingChangesBeforeSwitchResult
            AllowPartialSwitch(WorkspaceInfo wkInfo)
        {
            // The configured action is read again on every call instead of being kept in a field.
            UserAction action = GetPendingChangesOnSwitchAction(mIsOutputFormatForced);

            PendingChangesBeforeSwitchAction.Action pendingChangesAction =
                PendingChangesBeforeSwitchAction.CalculateForPartialSwitch(
                    wkInfo, action, mProgressNotifier, mNotifier);

            // Any classification not listed here is treated as a programming error and throws.
            switch (pendingChangesAction)
            {
                case PendingChangesBeforeSwitchAction.Action.ContinueOperation:
                    return PendingChangesBeforeSwitchResult.SwitchAllowed;
                case PendingChangesBeforeSwitchAction.Action.FailByNonAddedIgnored:
                    throw new CmClientException(
                        "CANNOT_SWITCH_WITH_PENDING_CHANGES");
                case PendingChangesBeforeSwitchAction.Action.FailByNonHijacked:
                    throw new CmClientException(
                        "CANNOT_SWITCH_WITH_PENDING_CHANGES");
                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonAddedIgnored:
                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonHijacked:
                    return AskToShelvePendingChangesOnPartialWorkspace(
                        wkInfo, pendingChangesAction);
                default:
                    throw new System.Exception("Unknown PendingChangesBeforeSwitchAction.Action");
            }
        }

        /// <summary>
        /// For a full-workspace switch, FailByNonAddedIgnored throws and FailByNonHijacked only
        /// asks whether to continue. The Warn cases offer to shelve. Every refusal reports
        /// CANNOT_SWITCH_WITH_PENDING_CHANGES.
        /// </summary>
        internal PendingChangesBeforeSwitchResult AllowSwitch(
            WorkspaceInfo wkInfo,
            WorkspaceSelector newSelector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags)
        {
            UserAction action = GetPendingChangesOnSwitchAction(mIsOutputFormatForced);

            PendingChangesBeforeSwitchAction.Action pendingChangesAction =
                PendingChangesBeforeSwitchAction.CalculateForSwitch(
                    wkInfo,
                    newSelector,
                    updateFlags,
                    setSelectorFlags,
                    action,
                    mProgressNotifier,
                    mNotifier);

            switch (pendingChangesAction)
            {
                case PendingChangesBeforeSwitchAction.Action.ContinueOperation:
                    return PendingChangesBeforeSwitchResult.SwitchAllowed;

                case PendingChangesBeforeSwitchAction.Action.FailByNonAddedIgnored:
                    throw new PendingChangesException("CANNOT_SWITCH_WITH_PENDING_CHANGES");

                case PendingChangesBeforeSwitchAction.Action.FailByNonHijacked:
                    return WarnAboutPendingChanges("CANNOT_SWITCH_WITH_PENDING_CHANGES");

                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonAddedIgnored:
                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonHijacked:
                    return AskToShelvePendingChangesOnCompleteWorkspace(
                        wkInfo,
                        pendingChangesAction,
                        "CANNOT_SWITCH_WITH_PENDING_CHANGES");

                default:
                    throw new System.Exception("Unknown PendingChangesBeforeSwitchAction.Action");
            }
        }

        /// <summary>
        /// Uses the same mapping as AllowSwitch but for an update, and reports
        /// CANNOT_UPDATE_WITH_PENDING_CHANGES when refused.
        /// </summary>
        internal PendingChangesBeforeSwitchResult AllowUpdate(
            WorkspaceInfo wkInfo,
            UpdateFlags updateFlags)
        {
            UserAction action = GetPendingChangesOnSwitchAction(mIsOutputFormatForced);

            PendingChangesBeforeSwitchAction.Action pendingChangesAction =
                PendingChangesBeforeSwitchAction.CalculateForUpdate(
                    wkInfo, updateFlags, action, mProgressNotifier, mNotifier);

            switch (pendingChangesAction)
            {
                case PendingChangesBeforeSwitchAction.Action.ContinueOperation:
                    return PendingChangesBeforeSwitchResult.SwitchAllowed;
                case PendingChangesBeforeSwitchAction.Action.FailByNonAddedIgnored:
                    throw new PendingChangesException(
                        "CANNOT_UPDATE_WITH_PENDING_CHANGES");
                case PendingChangesBeforeSwitchAction.Action.FailByNonHijacked:
                    return WarnAboutPendingChanges(
                        "CANNOT_UPDATE_WITH_PENDING_CHANGES");
                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonAddedIgnored:
                case PendingChangesBeforeSwitchAction.Action.WarnAboutNonHijacked:
                    return AskToShelvePendingChangesOnCompleteWorkspace(
                        wkInfo,
                        pendingChangesAction,
                        "CANNOT_UPDATE_WITH_PENDING_CHANGES");
                default:
                    throw new System.Exception("Unknown PendingChangesBeforeSwitchAction.Action");
            }
        }

        /// <summary>
        /// Without a continue questioner the warning becomes an error. With one, a negative answer
        /// refuses the operation without throwing.
        /// </summary>
        PendingChangesBeforeSwitchResult WarnAboutPendingChanges(string errorMessage)
        {
            if (mContinueQuestioner == null)
                throw new PendingChangesException(errorMessage);

            if (!mContinueQuestioner.ContinueWithPendingChanges())
                return PendingChangesBeforeSwitchResult.SwitchNotAllowed;

            return PendingChangesBeforeSwitchResult.SwitchAllowed;
        }

        /// <summary>
        /// Shelving needs both the questioner and the shelve operations; if either is missing, the
        /// offer becomes a CmClientException.
        /// </summary>
        PendingChangesBeforeSwitchResult AskToShelvePendingChangesOnPartialWorkspace(
            WorkspaceInfo wkInfo,
            PendingChangesBeforeSwitchAction.Action action)
        {
            if (mShelveQuestioner == null || mShelveBeforeSwitchOperations == null)
                throw new CmClientException(
                    "CANNOT_SWITCH_WITH_PENDING_CHANGES");

            return AskToShelvePendingChanges(wkInfo, action);
        }

        /// <summary>
        /// Uses the same guard as the partial variant, but throws PendingChangesException with the
        /// caller's message.
        /// </summary>
        PendingChangesBeforeSwitchResult AskToShelvePendingChangesOnCompleteWorkspace(
            WorkspaceInfo wkInfo,
            PendingChangesBeforeSwitchAction.Action action,
            string errorMessage)
        {
            if (mShelveQuestioner == null || mShelveBeforeSwitchOperations == null)
                throw new PendingChangesException(errorMessage);

            return AskToShelvePendingChanges(wkInfo, action);
        }

        PendingChangesBeforeSwitchResult AskToShelvePendingChanges(
            WorkspaceInfo wkInfo,
            PendingChangesBeforeSwitchAction.Action action)
        {
            // Existing shelved changes are read before the new shelve is created, so this list
            // holds only earlier shelves. Their count decides whether the shelve choice warns that
            // they will be replaced.
            ICalculateShelvedChanges calculateShelvedChanges =
                new CalculateShelvedChanges(new BaseCommandsImpl());
            ShelvedChangesInfo shelvedChangesInfo =
                calculateShelvedChanges.GetShelvedChanges(wkInfo);

            // Bringing changes is offered only for WarnAboutNonHijacked. WarnAboutNonAddedIgnored
            // gets only Shelve or cancel.
            ShelvePendingChangesAction shelveAction =
                mShelveQuestioner.ShelvePendingChanges(null, null,
                    action == PendingChangesBeforeSwitchAction.Action.WarnAboutNonHijacked,
                    shelvedChangesInfo.ShelvedChanges.Count > 0);

            if (shelveAction == ShelvePendingChangesAction.None)
                return PendingChangesBeforeSwitchResult.SwitchNotAllowed;

            // The steps run in order: local changes are applied first, then shelved, and the
            // pending changes are undone only after the shelve id exists, so undoing never runs
            // before shelving.
            mShelveBeforeSwitchOperations.ApplyLocalChanges(wkInfo);
            long shelveId = mShelveBeforeSwitchOperations.ShelvePendingChanges(wkInfo);
            mShelveBeforeSwitchOperations.UndoPendingChanges(wkInfo);

            // A plain Shelve replaces the earlier shelves by deleting them, while BringChanges
            // keeps them.
            if (shelveAction == ShelvePendingChangesAction.Shelve)
                DeleteShelvedChanges(shelvedChangesInfo.RepSpec, shelvedChangesInfo.ShelvedChanges);

            // Only BringChanges returns the shelve id, which PendingChangesAfterSwitch uses to
            // reapply the shelve.
            if (shelveAction != ShelvePendingChangesAction.BringChanges)
                return PendingChangesBeforeSwitchResult.SwitchAllowed;

            return PendingChangesBeforeSwitchResult.SwitchAllowedBringingChanges(shelveId);
        }

        /// <summary>
        /// Deletes each listed changeset through the item handler for the repository's server. An
        /// empty list returns before any connection is requested.
        /// </summary>
        static void DeleteShelvedChanges(
            RepositorySpec repSpec,
            List<ChangesetInfo> shelvedChanges)
        {
            if (shelvedChanges.Count == 0)
                return;

            CmConnection connection = CmConnection.Get();
            CM.Interfaces.IItemHandler itemHandler =
                connection.GetItemHandler(repSpec.Server);

            foreach (ChangesetInfo change in shelvedChanges)
            {
                itemHandler.DeleteChangeset(change.RepId, change.ChangesetId);
            }
        }

        /// <summary>
        /// Returns the configured action, downgraded in one case. For example, Shelve with forced
        /// output becomes Fail, while Shelve without forced output, or any other action, is
        /// returned unchanged.
        /// </summary>
        static UserAction GetPendingChangesOnSwitchAction(bool isOutputFormatForced)
        {
            UserAction result = ClientConfig.Get().GetPendingChangesOnSwitchAction();

            if (!isOutputFormatForced || result != UserAction.Shelve)
                return result;

            mLog.Warn(
                "Configured user action is Shelve, but the output format of the command is forced " +
                "(either --xml or --machinereadable options are in use). Forcing the action to Fail to preserve " +
                "a XML/machinereadable-compatible output. " +
                "Options None, Warn, and Fail are compatible with --xml and " +
                "--machinereadable options.");

            return UserAction.Fail;
        }

        readonly IContinueWithPendingChangesQuestioner mContinueQuestioner;
        readonly IShelvePendingChangesQuestioner mShelveQuestioner;
        readonly IShelveBeforeSwitchOperations mShelveBeforeSwitchOperations;
        readonly bool mIsOutputFormatForced;
        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mNotifier;
        static readonly ILog mLog = LogManager.GetLogger("PendingChangesBeforeSwitch");
    }
}
