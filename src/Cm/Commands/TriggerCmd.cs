/*
 * Dispatches the trigger command to a sub-command chosen by the first argument word, with aliases
 * such as mk/create and rm/delete. When an argument is present, help, usage and description
 * requests go through SubCommandFactory and SubCommandHelpBuilder, so help for "trigger create"
 * shows the create sub-command's text. With no argument, the parent's own texts are concatenated
 * directly. Execute runs the chosen sub-command on the same arguments, after its word has been
 * read.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class TriggerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            // Without an argument no sub-command is built, and the parent's description is
            // returned.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription();

            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand), cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            // Here the parent texts are concatenated without a separator; the
            // SubCommandHelpBuilder path joins them with line breaks when the word is unknown.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage();

            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand), cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand), cla,
                DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Building the sub-command reads its word, so the sub-command sees only the arguments
            // after it.
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCmd == null)
            {
                // A missing or unknown word prints the usage as an error and returns 1.
                NotifyError(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Matching is exact and case-sensitive; e.g. "Create" gives null.
            switch (cla.ReadArgument())
            {
                case "mk":
                case "create":
                    return new TriggerCreateCmd();
                case "rm":
                case "delete":
                    return new TriggerDeleteCmd();
                case "edit":
                    return new TriggerEditCmd();
                case "ls":
                case "list":
                    return new TriggerListCmd();
                case "showtypes":
                    return new TriggerShowTypesCmd();
            }

            return null;
        }
    }
}
