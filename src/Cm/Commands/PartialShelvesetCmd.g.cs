using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Cm.Commands;
using System;
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands
{
    internal class PartialShelvesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SHELVESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SHELVESET");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommandForHelp);

            if (subCmd == null)
                return DoGetDescription();

            string helpPrefix;

            if (mHelpPrefixes.TryGetValue(subCmd.GetType(), out helpPrefix))
                return GetPartialShelvesetCommandDescription(helpPrefix);

            return subCmd.GetDescription(cla);
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommandForHelp);

            if (subCmd == null)
                return DoGetDescription() + DoGetUsage();

            string helpPrefix;

            if (mHelpPrefixes.TryGetValue(subCmd.GetType(), out helpPrefix))
                return GetPartialShelvesetCommandUsage(helpPrefix);

            return subCmd.GetUsage(cla);
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommandForHelp);

            if (subCmd == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            string helpPrefix;

            if (mHelpPrefixes.TryGetValue(subCmd.GetType(), out helpPrefix))
                return GetPartialShelvesetCommandHelp(helpPrefix);

            return subCmd.GetHelp(cla);
        }

        public override int Execute(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommandForExecution);

            if (subCmd == null)
            {
                NotifyMessage(GetUsage(cla));
                return (int)CommandStatus.CommandFailed;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommandForHelp(CommandLineArguments cla)
        {
            return CreateSubCommand(cla, true);
        }

        static BaseConsoleCmd CreateSubCommandForExecution(CommandLineArguments cla)
        {
            return CreateSubCommand(cla, false);
        }

        static BaseConsoleCmd CreateSubCommand(
            CommandLineArguments cla,
            bool bForHelp)
        {
            // CommandLineArguments still has to know whether we are
            // peeking or reading an argument
            bool bIsOrdinaryArg = true;

            BaseConsoleCmd subCmd;
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    subCmd = new PartialShelvesetCreateCmd();
                    break;
                case "delete":
                case "rm":
                    subCmd = new ShelvesetDeleteCmd();
                    break;
                case "apply":
                    subCmd = new PartialShelvesetApplyCmd();
                    break;
                default:
                    if (bForHelp)
                        return null;

                    bIsOrdinaryArg = false;
                    subCmd = new PartialShelvesetCreateCmd();
                    break;
            }

            if (bIsOrdinaryArg)
                cla.ReadArgument();

            return subCmd;
        }

        static string GetPartialShelvesetCommandHelp(string commandKey)
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey) +
                CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SHELVESET_" + commandKey) +
                CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SHELVESET_" + commandKey);
        }

        static string GetPartialShelvesetCommandUsage(string commandKey)
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey) +
                CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SHELVESET_" + commandKey);
        }

        static string GetPartialShelvesetCommandDescription(string commandKey)
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey);
        }

        static Dictionary<Type, string> mHelpPrefixes = new Dictionary<Type, string>
        {
            { typeof(ShelvesetDeleteCmd), "DELETE" },
        };
    }
}
