/*
 * Prints what a workspace is set to work on. It resolves the workspace from the optional argument,
 * lets a configuration calculator work out the working mode, the working object and the
 * repository, and writes them as one line. With no resolvable workspace, the exit code is 1.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetWorkspaceWorkingInfoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACEINFO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACEINFO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACEINFO");
        }

        /// <summary>Prints what the workspace works on, e.g. "Branch /main@rep@server".</summary>
        public override int Execute(CommandLineArguments cla)
        {
            // No options are accepted. Any option fails with both the error and the usage.
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                CmConnection.Get().GetWorkspaceHandler(), cla.ReadArgument());

            if (wkInfo == null)
                return 1;

            WorkspaceConfigurationCalculator calculator = new WorkspaceConfigurationCalculator();
            // Calculate runs first. The three getters below then read the same calculator. The
            // machine-readable field from the base command is passed through to it.
            calculator.Calculate(wkInfo, mbMachineReadable);

            // The mode code is turned into its display word. The repository follows the working
            // object after an "@", so the order of the last two arguments shapes the printed spec.
            NotifyMessage(string.Format("{0} {1}@{2}",
                WorkingModeCode.GetWorkingModeString(calculator.GetWorkingModeCode()),
                calculator.GetWorkingObject(),
                calculator.GetRepository()));
            return 0;
        }
    }
}
