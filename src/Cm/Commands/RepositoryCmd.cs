/*
 * Routes the repository command to list, create, delete, rename or add; ls, mk and rm are accepted
 * as short forms. With no argument left, description, usage and help use only the command's own
 * text. Otherwise SubCommandFactory picks a sub-command and SubCommandHelpBuilder merges its text.
 * An empty word maps to the list command. An unknown word yields null, so Execute prints usage and
 * returns 1.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            // PeekArgument leaves the word in place, so a bare "repository" gets the top-level
            // text without building any sub-command.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription();

            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetDescription(
                helpCmd,
                cla,
                DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            // The bare command's usage is its description followed directly by its usage text,
            // with no separator added.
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

            if (subCmd == null)
            {
                // An unknown sub-command prints usage through NotifyMessage rather than
                // NotifyError, but still returns 1.
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string subcmd = cla.ReadArgument();

            // A null or empty word means list, so "repository" alone lists the repositories of the
            // default server.
            if (string.IsNullOrEmpty(subcmd))
                return new RepositoryListCmd();

            switch (subcmd)
            {
                case "ls":
                case "list":
                    return new RepositoryListCmd();
                case "mk":
                case "create":
                    return new RepositoryCreateCmd();
                case "rm":
                case "delete":
                    return new RepositoryDeleteCmd();
                case "rename":
                    return new RepositoryRenameCmd();
                case "add":
                    return new RepositoryAddCmd();
            }

            return null;
        }
    }
}
