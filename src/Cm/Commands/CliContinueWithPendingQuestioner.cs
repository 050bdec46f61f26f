using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Console implementation of the question whether to go on with a switch or update while the
    /// workspace has pending changes.
    /// </summary>
    internal sealed class CliContinueWithPendingQuestioner : IContinueWithPendingChangesQuestioner
    {
        internal CliContinueWithPendingQuestioner(
            IConsolePrinter printer,
            IConsoleReader reader,
            bool bIgnoreQuestion)
        {
            mUserAnswer = new UserAnswer(printer, reader);
            mbIgnoreQuestion = bIgnoreQuestion;
        }

        bool IContinueWithPendingChangesQuestioner.ContinueWithPendingChanges()
        {
            // Nothing is read from the console in non-interactive mode: the operation goes on, as
            // the user asked for it without questions.
            if (mbIgnoreQuestion)
            {
                mLog.Warn(
                    "Ignoring ContinueWithPendingChanges question because the CLI is in " +
                    "non-interactive mode. The operation continues.");
                return true;
            }

            string question = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ContinueWithPendingChangesQuestion);

            return mUserAnswer.AskYesNo(question) == UserAnswer.Answer.Yes;
        }

        readonly UserAnswer mUserAnswer;
        readonly bool mbIgnoreQuestion;

        static readonly ILog mLog = LogManager.GetLogger("PendingChangesBeforeSwitch");
    }
}
