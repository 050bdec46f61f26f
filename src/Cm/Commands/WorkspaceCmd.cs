/*
 * Dispatches the workspace command to list, create, delete, rename and move sub-commands chosen by
 * the first argument, most of them with short aliases. When an argument is present, help texts go
 * through SubCommandFactory and SubCommandHelpBuilder. Execute runs the chosen sub-command with
 * the arguments after its word. With no word at all, Execute lists workspaces instead of failing.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription();

            // Building the sub-command reads its word from cla, just as Execute does.
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetDescription(
                helpCmd,
                cla,
                DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            // With no argument, the parent texts are concatenated directly, without the line
            // breaks SubCommandHelpBuilder inserts.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage();

            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetUsage(
                helpCmd,
                cla,
                DoGetDescription(),
                DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetHelp(
                helpCmd,
                cla,
                DoGetDescription(),
                DoGetUsage(),
                DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            // Only an unknown word reaches this branch. The usage goes out as a normal message
            // here, yet the exit code is still 1.
            if (subCmd == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string subcmd = cla.ReadArgument();

            // A missing or empty word defaults to listing, so "workspace" alone lists the
            // workspaces.
            if (string.IsNullOrEmpty(subcmd))
                return new WorkspaceListCmd();

            // Matching is exact and case-sensitive; unknown words give null.
            switch (subcmd)
            {
                case "ls":
                case "list":
                    return new WorkspaceListCmd();
                case "mk":
                case "create":
                    return new WorkspaceCreateCmd();
                case "rm":
                case "delete":
                    return new WorkspaceDeleteCmd();
                case "rename":
                    return new WorkspaceRenameCmd();
                case "mv":
                case "move":
                    return new WorkspaceMoveCmd();
            }

            return null;
        }
    }
}
