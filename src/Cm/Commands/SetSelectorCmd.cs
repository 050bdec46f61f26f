/*
 * Sets a workspace selector and updates the workspace to match it. Execute validates the options,
 * resolves the workspace path and the selector text (from --file or an interactive editor), and
 * then wires up the pending-changes helpers. PendingChangesBeforeSwitch runs before the update and
 * may shelve or refuse, and PendingChangesAfterSwitch reapplies a shelve afterwards. The update
 * runs either with a live progress line on a waiter or plainly, and both paths follow the same
 * check, update, apply order. Execute returns 0 on success and 1 on option errors, a missing
 * workspace, an empty selector or an update with errors.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;

namespace Codice.Client.Cm.Commands
{
    internal class SetSelectorCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SETSELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SETSELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SETSELECTOR");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside the GetOptions list is rejected before anything else runs.
            string errorMessage;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // Machine-readable output reuses the update command's separators, because this command
            // ends with an update.
            SetMachineReadableSeparators(
                UpdateWorkspaceCmd.START_SEPARATOR,
                UpdateWorkspaceCmd.FIELD_SEPARATOR,
                UpdateWorkspaceCmd.END_SEPARATOR);

            ReadMachineReadableOptions(cla);

            string selector = null;
            string wkPath = CurrentDirectory.Get();

            // The one optional positional argument is the workspace path. If no argument is read,
            // the current directory is used.
            string workspaceOrPath = cla.ReadArgument();

            if (cla["--file"] != null)
                selector = SelectorBuilder.GetSelectorFromFile(cla["--file"]);

            if (cla.ArgumentReadCount() == 1)
                wkPath = workspaceOrPath;

            UpdateFlags updateFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(cla);
            // AllowsWovenUpdateFailure is always added on top of whatever the update options ask
            // for.
            updateFlags |= UpdateFlags.AllowsWovenUpdateFailure;

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(wkHandler, wkPath);

            if (wkInfo == null)
                return 1;

            // Without --file the selector is edited interactively. A null or empty result means
            // nothing was chosen, so the command reports NotUpdated and returns 1.
            if (selector == null)
            {
                SelectorEditor selectorEditor = new SelectorEditor(this);
                selector = selectorEditor.EditSelector(wkInfo);
            }

            if (string.IsNullOrEmpty(selector))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.NotUpdated));
                return 1;
            }

            // This value is true when the skip-interactive option is set, and the same value goes
            // to all three questioners.
            bool bAskContinuePendingChanges = KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla);

            var continueQuestioner = new CliContinueWithPendingQuestioner(
                GetConsolePrinter(),
                GetConsoleReader(),
                bAskContinuePendingChanges);

            IShelvePendingChangesQuestioner shelveQuestioner = new CliShelvePendingChangesQuestioner(
                GetConsolePrinter(),
                GetConsoleReader(),
                bAskContinuePendingChanges);

            IShelveBeforeSwitchOperations shelveOperations = new CliShelveBeforeSwitchOperations(null, notifier);

            // isOutputFormatForced is passed as false, so a configured Shelve action is not turned
            // into Fail here. No progress notifier is given.
            var pendingChangesBeforeSwitch = new PendingChangesBeforeSwitch(
                continueQuestioner,
                shelveQuestioner,
                shelveOperations,
                false,
                null,
                notifier);

            var calculateApplyShelveOperations = new CliCalculateApplyShelveAfterSwitchOperations(
                null, notifier, GetConsoleReader());

            IApplyShelveWithConflictsQuestioner applyShelveQuestioner =
                new CliApplyShelveWithConflictsQuestioner(
                    GetConsolePrinter(),
                    GetConsoleReader(),
                    bAskContinuePendingChanges);

            var pendingChangesAfterSwitch = new PendingChangesAfterSwitch(
                calculateApplyShelveOperations,
                applyShelveQuestioner,
                notifier);

            // Live progress is used when --forcedetailedprogress is given or when output is not
            // redirected.
            if (cla["--forcedetailedprogress"] != null || !IsOutputRedirected)
            {
                if (!ExecuteWithDynamicProgress(
                        new SetSelectorCmdImpl(notifier, null),
                        notifier,
                        wkInfo,
                        selector,
                        updateFlags,
                        SetSelectorFlags.None,
                        pendingChangesBeforeSwitch,
                        pendingChangesAfterSwitch))
                    return 1;

                return 0;
            }

            if (!Execute(
                    new SetSelectorCmdImpl(notifier, null),
                    wkInfo,
                    selector,
                    updateFlags,
                    SetSelectorFlags.None,
                    pendingChangesBeforeSwitch,
                    pendingChangesAfterSwitch))
                return 1;

            return 0;
        }

        /// <summary>
        /// A refused switch returns true, so the command exits with 0 even though nothing changed.
        /// An update with errors returns false and skips reapplying the shelve.
        /// </summary>
        static bool ExecuteWithDynamicProgress(
            SetSelectorCmdImpl setSelectorCmdImpl,
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            PendingChangesAfterSwitch pendingChangesAfterSwitch)
        {
            // The selector text is parsed here only for the pending-changes check; the update
            // itself receives the raw text.
            WorkspaceSelector selectorForAction =
                CmConnection.Get().GetSelectorHandler().GetSelectorFromText(selector, true);

            PendingChangesBeforeSwitchResult result = pendingChangesBeforeSwitch.AllowSwitch(
                wkInfo, selectorForAction, updateFlags, setSelectorFlags);

            if (!result.IsOperationAllowed)
                return true;

            if (SetSelectorAndUpdateWithProgress(
                    setSelectorCmdImpl, notifier, wkInfo, selector, updateFlags, setSelectorFlags).HasErrors())
                return false;

            pendingChangesAfterSwitch.Apply(wkInfo, result);

            return true;
        }

        /// <summary>
        /// Runs the same check, update and apply sequence as ExecuteWithDynamicProgress, but
        /// without progress reporting.
        /// </summary>
        static bool Execute(
            SetSelectorCmdImpl cmdImpl,
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            PendingChangesAfterSwitch pendingChangesAfterSwitch)
        {
            WorkspaceSelector selectorForAction =
                CmConnection.Get().GetSelectorHandler().GetSelectorFromText(selector, true);

            PendingChangesBeforeSwitchResult result = pendingChangesBeforeSwitch.AllowSwitch(
                wkInfo, selectorForAction, updateFlags, setSelectorFlags);

            if (!result.IsOperationAllowed)
                return true;

            if (SetSelectorAndUpdate(
                    cmdImpl, wkInfo, selector, updateFlags, setSelectorFlags, null).HasErrors())
                return false;

            pendingChangesAfterSwitch.Apply(wkInfo, result);

            return true;
        }

        static IUpdateResult SetSelectorAndUpdateWithProgress(
            SetSelectorCmdImpl cmdImpl,
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags)
        {
            // This is assigned inside the work callback, so it stays null unless that callback
            // completes.
            IUpdateResult result = null;

            UpdateNotifier updateNotifier = new UpdateNotifier();
            CmThreadWaiter waiter = new CmThreadWaiter();
            // The first callback runs the update and feeds updateNotifier. The other two read that
            // notifier to draw progress on a single console line, and each write starts with a
            // carriage return so it overwrites the previous one.
            waiter.Execute(() =>
                {
                    result = SetSelectorAndUpdate(
                        cmdImpl, wkInfo, selector, updateFlags, setSelectorFlags, updateNotifier);
                },
                () =>
                {
                    string message = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    notifier.NotifyMessageWrite("\r" + message);
                    // A bare carriage return ends the last progress line, and afterwards any
                    // exception the waiter holds is rethrown.
                    notifier.NotifyMessage("\r");

                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                () =>
                {
                    string message = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    // Empty progress text is skipped so the current line is not overwritten with
                    // nothing.
                    if (string.IsNullOrEmpty(message))
                        return;

                    notifier.NotifyMessageWrite("\r" + message);
                });

            return result;
        }

        static IUpdateResult SetSelectorAndUpdate(
            SetSelectorCmdImpl cmdImpl,
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            UpdateNotifier updateNotifier)
        {
            // updateNotifier is null on the plain path and a live notifier on the progress path.
            return cmdImpl.SetSelectorAndUpdate(
                wkInfo, null, null, selector, updateFlags, setSelectorFlags, null, updateNotifier);
        }

        /// <summary>
        /// The accepted options are --file plus the update, machine-readable and skip-interactive
        /// option sets.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> result = new List<string> { "--file" };

            KnownCommandOptions.Update.Add(result);
            KnownCommandOptions.MachineReadable.Add(result);
            KnownCommandOptions.SkipInterative.Add(result);

            return result;
        }
    }
}
