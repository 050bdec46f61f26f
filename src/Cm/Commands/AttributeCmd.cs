/*
 * Dispatches the "attribute" command. "edit" is handled inline and changes an attribute's comment
 * in the current repository; every other first word goes through CreateSubCommand, which maps it
 * and its aliases to a sub-command that then runs with the remaining arguments. A missing or
 * unknown word prints the usage and exits with 1.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AttributeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // "attribute edit <spec> <comment>" is handled here instead of through a sub-command
            // class.
            if (cla.PeekArgument() == "edit")
            {
                cla.ReadArgument();
                string attributeSpec = cla.ReadArgument();
                string comment = cla.ReadArgument();

                // Only the comment is checked, and a missing one ends with the usage and exit code
                // 1.
                if (comment == null)
                {
                    NotifyError(GetUsage(cla));
                    return 1;
                }

                // The attribute is resolved in the current repository.
                new AttributeCmdImpl(this).EditAttributeComment(
                    GetCurrentRepository(), attributeSpec, comment, UnityOrgResolver);
                return 0;
            }

            // A null result from the factory means the first word named no sub-command.
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCmd == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        /// <summary>The sub-command word is consumed; any other first argument names no sub-command.</summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Peeking first leaves the argument in place when no case matches; "mk" and "rm" are
            // aliases of create and delete.
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    cla.ReadArgument();
                    return new AttributeCreateCmd();
                case "delete":
                case "rm":
                    cla.ReadArgument();
                    return new AttributeDeleteCmd();
                case "rename":
                    cla.ReadArgument();
                    return new AttributeRenameCmd();
                case "set":
                    cla.ReadArgument();
                    return new AttributeSetCmd();
                case "unset":
                    cla.ReadArgument();
                    return new AttributeUnsetCmd();
            }

            return null;
        }
    }
}
