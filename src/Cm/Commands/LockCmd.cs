/*
 * Routes the lock command to its list or unlock sub-command. It uses the same routing for help, so
 * description, usage and help text come from whichever sub-command the arguments pick, with this
 * command's own texts passed alongside.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LockCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LOCK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LOCK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LOCK");
        }

        /// <summary>
        /// Each help getter builds the sub-command again from the arguments. When cla is null,
        /// CreateSubCommand picks the list command.
        /// </summary>
        public override string GetDescription(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            return SubCommandHelpBuilder.GetDescription(helpCmd, cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            // Usage is built from the description as well as the usage text.
            return SubCommandHelpBuilder.GetUsage(helpCmd, cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            // Help receives all three of this command's texts.
            return SubCommandHelpBuilder.GetHelp(helpCmd, cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        /// <summary>"list" (also without a word) or "unlock".</summary>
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

        /// <summary>
        /// Unlike the label dispatcher, this one consumes the first word. "lock" and "lock ls" both
        /// list. An unknown word, such as a path in "lock /src/a.c", yields null, and Execute then
        /// prints the usage.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string subcmd = cla == null ? null : cla.ReadArgument();

            if (string.IsNullOrEmpty(subcmd) || subcmd == "list" || subcmd == "ls")
                return new LockListCmd();

            if (subcmd == "unlock")
                return new LockUnlockCmd();

            return null;
        }
    }
}
