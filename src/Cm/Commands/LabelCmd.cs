/*
 * Sends the label command to its create, delete or rename sub-command, chosen by the first
 * argument. It returns that sub-command's exit code. The same argument list is handed on, so the
 * sub-command reads whatever the choice left.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LabelCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // The factory is given CreateSubCommand as its builder.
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
            // Example: "label rm lb:a lb:b" consumes "rm" and deletes both labels. "label lb:a
            // cs:10" keeps lb:a for the create command.
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    cla.ReadArgument();
                    return new LabelCreateCmd();
                case "delete":
                case "rm":
                    cla.ReadArgument();
                    return new LabelDeleteCmd();
                case "rename":
                    cla.ReadArgument();
                    return new LabelRenameCmd();
            }

            // An empty argument list also lands here. A bare "label" then reaches create, which
            // prints its usage because the label spec is missing.
            return new LabelCreateCmd();
        }
    }
}
