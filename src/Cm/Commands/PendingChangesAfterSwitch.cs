/*
 * Finishes a switch that carried pending changes over by applying the shelve that was created
 * before the switch. Apply does nothing unless the before-switch result asked to bring changes. It
 * then computes the apply operations for the recorded shelveset in the workspace's repository and
 * applies them directly when there are no conflicts. When there are conflicts it asks the user,
 * who can print them any number of times, decline, or go ahead.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PendingChangesAfterSwitch
    {
        internal PendingChangesAfterSwitch(
            ICalculateApplyShelveAfterSwitchOperations calculateApplyShelveOperations,
            IApplyShelveWithConflictsQuestioner applyShelveQuestioner,
            ICmdNotifier notifier)
        {
            mCalculateApplyShelveOperations = calculateApplyShelveOperations;
            mApplyShelveQuestioner = applyShelveQuestioner;
            mNotifier = notifier;
        }

        internal void Apply(
            WorkspaceInfo wkInfo,
            PendingChangesBeforeSwitchResult switchResult)
        {
            if (!switchResult.BringPendingChanges)
                return;

            IApplyShelveAfterSwitchOperations applyShelveOperations =
                mCalculateApplyShelveOperations.CalculateApplyShelve(
                    wkInfo,
                    GetRepositoryInfo.FromPath(wkInfo.ClientPath),
                    switchResult.ShelvesetId);

            if (!applyShelveOperations.HasConflicts)
            {
                applyShelveOperations.ApplyShelve();
                return;
            }

            ApplyShelveWithConflictsAction applyShelveAction =
                mApplyShelveQuestioner.ApplyShelveWithConflicts(
                    string.Empty, switchResult.ShelvesetId);

            // Printing the conflicts is not a final answer: the question is asked again after each
            // print until some other action comes back.
            while (applyShelveAction == ApplyShelveWithConflictsAction.PrintConflicts)
            {
                applyShelveOperations.PrintConflicts();
                applyShelveAction = mApplyShelveQuestioner.ApplyShelveWithConflicts(
                    string.Empty, switchResult.ShelvesetId);
            }

            // Declining leaves the shelve unapplied and only reports that. Any other answer
            // applies the shelve despite the conflicts.
            if (applyShelveAction == ApplyShelveWithConflictsAction.None)
            {
                NotifyMessage(
                    BaseCommandsLocalization.Name.ShelveNotApplied, -switchResult.ShelvesetId);
                return;
            }

            applyShelveOperations.ApplyShelve();
        }

        void NotifyMessage(BaseCommandsLocalization.Name message, params object[] args)
        {
            // The notifier is optional, and when it is null the message is dropped.
            if (mNotifier == null)
                return;

            string notification = BaseCommandsLocalization.GetString(message, args);
            mNotifier.NotifyMessage(notification);
        }

        readonly ICalculateApplyShelveAfterSwitchOperations mCalculateApplyShelveOperations;
        readonly IApplyShelveWithConflictsQuestioner mApplyShelveQuestioner;
        readonly ICmdNotifier mNotifier;
    }
}
