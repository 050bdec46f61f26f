/*
 * Decides on the command line whether pending changes should be shelved before a switch. When the
 * ignore-question flag given to the constructor is set, it never prompts and picks a fixed policy.
 * Otherwise it builds a localized multiple-choice question and reads the reply through a
 * UserMultipleChoiceAnswer that wraps the console printer and reader. Which choices are offered
 * depends on whether the caller allows bringing changes, and the shelve choice's label warns when
 * existing shelves would be replaced.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    internal sealed class CliShelvePendingChangesQuestioner : IShelvePendingChangesQuestioner
    {
        internal CliShelvePendingChangesQuestioner(
            IConsolePrinter printer,
            IConsoleReader reader,
            bool bIgnoreQuestion)
        {
            mUserMultipleChoiceAnswer = new UserMultipleChoiceAnswer(printer, reader);
            mbIgnoreQuestion = bIgnoreQuestion;
        }

        ShelvePendingChangesAction IShelvePendingChangesQuestioner.ShelvePendingChanges(
            string srcObject,
            string dstObject,
            bool canBringChanges,
            bool warnOverwriteExistingShelves)
        {
            // In non-interactive mode it picks BringChanges when that is allowed and Shelve
            // otherwise, then logs the choice. It never returns None here, so a non-interactive
            // switch is not cancelled at this step.
            if (mbIgnoreQuestion)
            {
                ShelvePendingChangesAction policy = canBringChanges ?
                    ShelvePendingChangesAction.BringChanges :
                    ShelvePendingChangesAction.Shelve;

                mLog.WarnFormat(
                    "Ignoring ShelvePendingChanges question because the CLI is in non-interactive mode. " +
                    "Best effort policy for this case is '{0}'.", policy);

                return policy;
            }

            if (!canBringChanges)
                return AskShelveOrCancel(mUserMultipleChoiceAnswer, warnOverwriteExistingShelves);

            return AskBringChangesOrShelveOrCancel(mUserMultipleChoiceAnswer, warnOverwriteExistingShelves);
        }

        /// <summary>
        /// Offers Shelve and No. No is built as the default answer and maps to None, which
        /// PendingChangesBeforeSwitch treats as refusing the switch.
        /// </summary>
        static ShelvePendingChangesAction
            AskShelveOrCancel(UserMultipleChoiceAnswer userAnswer, bool warnOverwriteExistingShelves)
        {
            string strQuestion = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PendingChangesOnShelveQuestion);

            return userAnswer.Ask(strQuestion, new[]
                {
                    UserMultipleChoiceAnswer.Answer<ShelvePendingChangesAction>.Build(
                        ShelvePendingChangesAction.Shelve,
                        GetShelveOrBringPendingChangesQuestionShelveOption(warnOverwriteExistingShelves)),

                    UserMultipleChoiceAnswer.Answer<ShelvePendingChangesAction>.BuildDefault(
                        ShelvePendingChangesAction.None,
                        BaseCommandsLocalization.Name.NoOption)
                }).Value;
        }

        /// <summary>
        /// Offers the same choices as AskShelveOrCancel plus BringChanges, and is reached only when
        /// canBringChanges is true.
        /// </summary>
        static ShelvePendingChangesAction
            AskBringChangesOrShelveOrCancel(UserMultipleChoiceAnswer userAnswer, bool warnOverwriteExistingShelves)
        {
            string strQuestion = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PendingChangesBringToDesinationQuestion);

            return userAnswer.Ask(strQuestion, new[]
                {
                    UserMultipleChoiceAnswer.Answer<ShelvePendingChangesAction>.Build(
                        ShelvePendingChangesAction.Shelve,
                        GetShelveOrBringPendingChangesQuestionShelveOption(warnOverwriteExistingShelves)),

                    UserMultipleChoiceAnswer.Answer<ShelvePendingChangesAction>.Build(
                        ShelvePendingChangesAction.BringChanges,
                        BaseCommandsLocalization.Name.BringChangesOption),

                    UserMultipleChoiceAnswer.Answer<ShelvePendingChangesAction>.BuildDefault(
                        ShelvePendingChangesAction.None,
                        BaseCommandsLocalization.Name.NoOption)
                }).Value;
        }

        static string GetShelveOrBringPendingChangesQuestionShelveOption(bool warnOverwriteExistingShelves)
        {
            if (!warnOverwriteExistingShelves)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ShelvePendingChangesOption);

            object[] args =
            {
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ShelvePendingChangesOption),

                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ShelvePendingChangesReplaceOption)
            };

            return string.Format("{0} {1}", args);
        }

        /// <summary>
        /// The prompt helper is built once in the constructor and reused for every question this
        /// instance asks.
        /// </summary>
        readonly UserMultipleChoiceAnswer mUserMultipleChoiceAnswer;
        readonly bool mbIgnoreQuestion;

        static readonly ILog mLog = LogManager.GetLogger("PendingChangesBeforeSwitch");
    }
}
