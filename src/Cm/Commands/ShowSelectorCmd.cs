/*
 * Prints the selector text of one workspace. Execute accepts at most one argument and defaults it
 * to the current directory. It resolves the argument to a workspace through the connection's
 * workspace handler, then asks the selector handler for that workspace's text. The exit code is 1
 * for usage errors, an unresolved workspace or a missing selector, and 0 after printing.
 */
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Prints the selector of a workspace, given by a path inside it or by a workspace spec; the
    /// current directory by default.
    /// </summary>
    internal class ShowSelectorCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWSELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWSELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWSELECTOR");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string workspace = cla.ReadArgument();

            // A second argument is a usage error even when the first one is valid.
            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if (workspace == null)
                workspace = CurrentDirectory.Get();

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                CmConnection.Get().GetWorkspaceHandler(), workspace);

            // No message is printed here when the workspace cannot be resolved; the only signal is
            // exit code 1.
            if (wkInfo == null)
                return 1;

            string selectorText = CmConnection.Get().GetSelectorHandler().
                GetSelectorText(wkInfo);

            // A null text is reported as not found, while an empty text is printed as it is.
            if (selectorText == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SELECTOR_NOTFOUND));
                return 1;
            }

            notifier.NotifyMessage(selectorText);
            return 0;
        }

        /// <summary>
        /// Prints the selector's ToString form as a single message.
        /// </summary>
        protected void WriteTextFromWorkspaceSelector(WorkspaceSelector selector)
        {
            ICmdNotifier notifier = this;
            notifier.NotifyMessage(selector.ToString());
        }
    }
}
