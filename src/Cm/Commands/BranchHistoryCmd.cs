/*
 * Prints the history of one branch. Execute checks the date-format and machine-readable options
 * and applies the machine-readable ones to this command. It reads the branch spec and gets the
 * history and its repository spec from BranchCmdImpl. BranchHistoryPrinter then writes the results
 * through this command.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class BranchHistoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCHHISTORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCHHISTORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCHHISTORY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, new string[] { "--dateformat", "--machinereadable",
                "--startlineseparator", "--endlineseparator", "--fieldseparator" }, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // This must run before anything is printed, so the separators and the machine-readable
            // flag are in place for the printer.
            ReadMachineReadableOptions(cla);

            string branchSpec = cla.ReadArgument();

            if (branchSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            RepositorySpec repSpec;
            // The repository spec is filled in by the call and handed to the printer alongside the
            // history.
            BranchHistory history = new BranchCmdImpl(this).GetBranchHistory(
                GetCurrentRepository(), branchSpec, UnityOrgResolver, out repSpec);

            // The machine-readable flag is worked out here from the raw option value, apart from
            // the flag ReadMachineReadableOptions set. A null --dateformat is passed through as it
            // is.
            new BranchHistoryPrinter(
                this, history, repSpec, cla["--dateformat"], cla["--machinereadable"] != null).PrintResults();
            return 0;
        }
    }
}
