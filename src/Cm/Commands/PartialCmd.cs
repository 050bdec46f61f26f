/*
 * Dispatches the partial command to configure, switch, update or shelveset, chosen by the next
 * argument word. Description, usage and help get that sub-command from SubCommandFactory and let
 * SubCommandHelpBuilder merge its text with the partial command's own text. Execute hands the same
 * argument reader to the sub-command, so the sub-command sees only the arguments after its word.
 * An unknown or missing word prints usage as an error and returns 1.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PartialCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            return SubCommandHelpBuilder.GetDescription(helpCmd, cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            // Usage combines the partial command's own description and usage text, but not its
            // help text.
            return SubCommandHelpBuilder.GetUsage(helpCmd, cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            return SubCommandHelpBuilder.GetHelp(helpCmd, cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCmd == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        /// <summary>Consumes the sub-command word: configure, switch, update or shelveset.</summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // A null reader yields no sub-command. ReadArgument consumes the word, so the reader
            // moves past it even when no case matches.
            switch (cla == null ? null : cla.ReadArgument())
            {
                case "configure":
                    return new PartialConfigureCmd();
                case "switch":
                    return new PartialSwitchCmd();
                case "update":
                    return new PartialUpdateCmd();
                case "shelveset":
                    return new PartialShelvesetCmd();
            }

            return null;
        }
    }
}
