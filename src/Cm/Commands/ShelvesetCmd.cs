/*
 * Routes the shelveset command to create, delete or apply, with mk and rm as short forms. Unlike
 * the other dispatchers, the word is only peeked, and it is consumed only when recognized. Any
 * other first argument, or none, goes to ShelvesetCreateCmd, which then reads it itself.
 * CreateSubCommand never returns null, and Execute calls the result without checking it.
 */
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShelvesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET");
        }

        public override int Execute(CommandLineArguments cla)
        {
            return SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand).Execute(cla);
        }

        /// <summary>The sub-command word is consumed; any other first argument is left to the create command.</summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    cla.ReadArgument();
                    return new ShelvesetCreateCmd();
                case "delete":
                case "rm":
                    cla.ReadArgument();
                    return new ShelvesetDeleteCmd();
                case "apply":
                    cla.ReadArgument();
                    return new ShelvesetApplyCmd();
            }

            // Example: "shelveset src" leaves "src" unread for the create command.
            return new ShelvesetCreateCmd();
        }
    }
}
