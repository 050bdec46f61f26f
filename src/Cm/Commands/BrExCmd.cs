/*
 * Console command that resolves a repository from an optional argument, stops if no repository is
 * found, and then hands the work to BrExCmdImpl. With no subcommand it gets the data set. With
 * "tree" it writes the explorer tree for the workspace. With any other subcommand it builds a
 * layout from the tree file given by --tree. Options are checked first.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    class BrExCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return "Get BrEx data for the current workspace repository";
        }

        protected override string DoGetUsage()
        {
            return "";
        }

        protected override string DoGetHelp()
        {
            return "";
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] optionsList = new string[] {
                "tree",
                "layout",
                "--tree",
                "--outputfile",
                "--wk"};

            string errorMsg;
            if (!CheckCommandOptions.Check(cla, optionsList, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Arguments are read in order, so when only one positional argument is given it is
            // always taken as the subcommand, never as the repository.
            string subcommand = cla.ReadArgument(); // optional param
            string dstrepos = cla.ReadArgument();

            RepositorySpec repSpec = new SpecGenerator().GenRepositorySpec(
                false, dstrepos, UnityOrgResolver);

            RepositoryInfo repInfo = new SpecResolver(
                GetCurrentRepository()).GetRepInfo(repSpec);

            // A null repository info is reported as "not a workspace" error, with the current
            // directory as its argument.
            if (repInfo == null)
                throw new CmException("ISNOT_WK", CurrentDirectory.Get());

            BrExCmdImpl cmd = new BrExCmdImpl(notifier);

            // This path returns before any workspace lookup, so getting the data set needs no
            // workspace path.
            if (string.IsNullOrEmpty(subcommand))
            {
                cmd.GetExplorerDataSet(repInfo);
                return 0;
            }

            string path = GetWorkspacePath(cla);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path, true);

            string outputFile = cla["--outputfile"];

            // Any subcommand other than "tree", whether "layout" or an unknown word, falls through
            // to the layout step.
            if (subcommand == "tree")
            {
                cmd.GetExplorerTree(wkInfo, repInfo, outputFile);
                return 0;
            }

            string input = cla["--tree"];
            cmd.GetLayoutFromExplorerTree(repInfo, input, outputFile);
            return 0;
        }
    }
}
