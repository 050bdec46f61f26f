/*
 * Dispatches branch sub-commands. "hide" and "list" are handled here; the other words go through
 * SubCommandFactory with CreateSubCommand, which falls back to branch creation. Each sub-command
 * word is consumed before its arguments are read, so the chosen command sees only its own
 * arguments. A null sub-command from the factory is a usage error with exit code 1.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class BranchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // PeekArgument leaves the word in place, and ReadArgument consumes it once matched.
            // HideBranches and ListBranches then read only what follows.
            switch (cla.PeekArgument())
            {
                case "hide":
                    cla.ReadArgument();
                    return HideBranches(cla);
                case "list":
                    cla.ReadArgument();
                    return ListBranches(cla);
            }

            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCmd == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        /// <summary>The sub-command word is consumed; any other first argument is left to the create command.</summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Each recognized word is read off so that the new command starts at its own first
            // argument. "create"/"mk" and "delete"/"rm" are aliases.
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    cla.ReadArgument();
                    return new BranchCreateCmd();
                case "delete":
                case "rm":
                    cla.ReadArgument();
                    return new BranchDeleteCmd();
                case "rename":
                    cla.ReadArgument();
                    return new BranchRenameCmd();
                case "history":
                    cla.ReadArgument();
                    return new BranchHistoryCmd();
                case "showmain":
                    cla.ReadArgument();
                    return new BranchShowMainCmd();
                case "showmerges":
                    cla.ReadArgument();
                    return new BranchShowMergesCmd();
                case "unhide":
                    cla.ReadArgument();
                    return new BranchUnhideCmd();
            }

            // Nothing is consumed here. A first argument such as a branch name therefore stays for
            // BranchCreateCmd to read as its spec, and no argument at all also reaches creation.
            return new BranchCreateCmd();
        }

        int HideBranches(CommandLineArguments cla)
        {
            List<string> branchSpecs = new List<string>();

            string spec;
            // Every remaining argument is taken as a branch spec, and at least one is required.
            while ((spec = cla.ReadArgument()) != null)
                branchSpecs.Add(spec);

            if (branchSpecs.Count == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            new BranchCmdImpl(this).HideBranches(GetCurrentRepository(), branchSpecs, UnityOrgResolver);
            return 0;
        }

        /// <summary>The visible branches of the workspace's repository, printed as 'find branches' does.</summary>
        int ListBranches(CommandLineArguments cla)
        {
            RepositoryInfo repInfo = GetCurrentRepository();

            // Outside a workspace this throws ISNOT_WK with the current directory, rather than
            // passing a null repository on.
            if (repInfo == null)
                throw new CmException("ISNOT_WK", CurrentDirectory.Get());

            // The calls run in order: prefix first, then the branches, then the suffix and the
            // final dump.
            QueryFormatter formatter = new QueryFormatter(
                this, EnumQueryObjectType.Branch, null, null, null, null);
            formatter.PrintPreffix();
            formatter.PrintQueryResult(repInfo, null, new BranchCmdImpl(this).GetBranches(repInfo));
            formatter.PrintSuffixAndDump();
            return 0;
        }
    }
}
