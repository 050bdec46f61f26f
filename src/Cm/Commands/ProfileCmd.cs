/*
 * Dispatches the profile command to list, create or delete sub-commands chosen by the first
 * positional argument, with list as the default. The description, usage and help overrides return
 * the parent's own text when no argument follows. Otherwise SubCommandHelpBuilder combines the
 * parent's text with that of the sub-command that SubCommandFactory finds through
 * CreateSubCommand.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ProfileCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            // A null cla or no pending argument means the text for the bare command.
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
            // Without a sub-command, usage is prefixed with the description, and full help below
            // also appends the help text.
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

            // An unrecognized sub-command name yields null, so usage is printed and the exit code
            // is 1.
            if (subCmd == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // The word is consumed before matching, so the chosen sub-command sees only the
            // arguments after it.
            string subcmd = cla.ReadArgument();

            // With no word at all the bare command lists profiles.
            if (string.IsNullOrEmpty(subcmd))
                return new ProfileListCmd();

            BaseConsoleCmd cmd = null;

            // Each action has a short and a long alias, e.g. "rm" and "delete" both build
            // ProfileDeleteCmd; matching is case-sensitive, so "LS" falls through and returns
            // null.
            switch (subcmd)
            {
                case "ls":
                case "list":
                    cmd = new ProfileListCmd();
                    break;
                case "mk":
                case "create":
                    cmd = new ProfileCreateCmd();
                    break;
                case "rm":
                case "delete":
                    cmd = new ProfileDeleteCmd();
                    break;
            }

            return cmd;
        }
    }
}
