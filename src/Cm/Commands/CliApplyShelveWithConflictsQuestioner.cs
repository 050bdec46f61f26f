using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Console implementation of the question asked after a switch when the shelve that carries the
    /// pending changes conflicts with the new workspace contents.
    /// </summary>
    internal sealed class CliApplyShelveWithConflictsQuestioner : IApplyShelveWithConflictsQuestioner
    {
        internal CliApplyShelveWithConflictsQuestioner(
            IConsolePrinter printer,
            IConsoleReader reader,
            bool bIgnoreQuestion)
        {
            mUserMultipleChoiceAnswer = new UserMultipleChoiceAnswer(printer, reader);
            mbIgnoreQuestion = bIgnoreQuestion;
        }

        ApplyShelveWithConflictsAction IApplyShelveWithConflictsQuestioner.ApplyShelveWithConflicts(
            string question, long shelvesetId)
        {
            // Conflicts need someone to solve them, so in non-interactive mode the shelve is left
            // unapplied; the caller then tells the user which shelve holds the changes.
            if (mbIgnoreQuestion)
            {
                mLog.WarnFormat(
                    "Ignoring ApplyShelveWithConflicts question because the CLI is in " +
                    "non-interactive mode. The shelve {0} is not applied.", -shelvesetId);

                return ApplyShelveWithConflictsAction.None;
            }

            string strQuestion = string.IsNullOrEmpty(question) ?
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ApplyShelveWithConflictsQuestion,
                    -shelvesetId) :
                question;

            // The default answer is None, so an empty reply leaves the shelve unapplied.
            return mUserMultipleChoiceAnswer.Ask(strQuestion, new[]
                {
                    UserMultipleChoiceAnswer.Answer<ApplyShelveWithConflictsAction>.Build(
                        ApplyShelveWithConflictsAction.Apply,
                        BaseCommandsLocalization.Name.ApplyShelveOption),

                    UserMultipleChoiceAnswer.Answer<ApplyShelveWithConflictsAction>.Build(
                        ApplyShelveWithConflictsAction.PrintConflicts,
                        BaseCommandsLocalization.Name.PrintConflictsOption),

                    UserMultipleChoiceAnswer.Answer<ApplyShelveWithConflictsAction>.BuildDefault(
                        ApplyShelveWithConflictsAction.None,
                        BaseCommandsLocalization.Name.NoOption)
                }).Value;
        }

        readonly UserMultipleChoiceAnswer mUserMultipleChoiceAnswer;
        readonly bool mbIgnoreQuestion;

        static readonly ILog mLog = LogManager.GetLogger("PendingChangesAfterSwitch");
    }
}
