/*
 * Routes the purge command to register, unregister, execute, show or history sub-commands. It also
 * supplies helpers that judge a purge status and map it to an error message name. Execute runs a
 * sub-command only when ClientConfig reports purge as enabled. CreateSubCommand peeks at the next
 * argument and consumes it only when it names a known sub-command.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Purge;

namespace Codice.Client.Cm.Commands
{
    internal class CheckPurgeStatus
    {
        internal static bool IsReadyToRun(PurgeStatus status)
        {
            // Only Ready counts as runnable.
            return status == PurgeStatus.Ready;
        }

        internal static bool CanBeDeleted(PurgeStatus status)
        {
            // None, Ready and UnExecutable may be deleted; any other status, such as InProgress,
            // returns false.
            switch (status)
            {
                case PurgeStatus.None:
                case PurgeStatus.Ready:
                case PurgeStatus.UnExecutable:
                    return true;
            }

            return false;
        }
    }

    internal static class GetPurgeStatusError
    {
        internal static BaseCommandsLocalization.Name ForExecute(
            PurgeStatus status)
        {
            // UnExecutable gets its own message for execution; other statuses fall through to the
            // shared mapping, with PurgeNotReadyError for anything unmatched.
            if (status == PurgeStatus.UnExecutable)
                return BaseCommandsLocalization.Name.PurgeUnExecutable;

            return DoGetErrorName(status,
                BaseCommandsLocalization.Name.PurgeNotReadyError);
        }

        internal static BaseCommandsLocalization.Name ForUnregister(
            PurgeStatus status)
        {
            // Same mapping with PurgeUnRegisterExecutionError as the fallback, so here
            // UnExecutable gets the fallback.
            return DoGetErrorName(status,
                BaseCommandsLocalization.Name.PurgeUnRegisterExecutionError);
        }

        static BaseCommandsLocalization.Name DoGetErrorName(
            PurgeStatus status,
            BaseCommandsLocalization.Name defaultError)
        {
            // UnRegistering and Unregistered share one message; unlisted statuses, e.g. Ready or
            // None, return the caller's default.
            switch (status)
            {
                case PurgeStatus.InProgress:
                    return BaseCommandsLocalization.Name.PurgeInProgress;
                case PurgeStatus.UnRegistering:
                case PurgeStatus.Unregistered:
                    return BaseCommandsLocalization.Name.PurgeUnRegistered;
                case PurgeStatus.NotRegistered:
                    return BaseCommandsLocalization.Name.PurgeNotRegistered;
                case PurgeStatus.AbortInProgress:
                    return BaseCommandsLocalization.Name.PurgeAborting;
            }

            return defaultError;
        }
    }

    internal class PurgeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            // A matched sub-command word is consumed from cla, and the sub-command's text is then
            // built with null arguments, giving its own description only.
            BaseConsoleCmd subCmd = CreateSubCommand(cla);

            if (subCmd != null)
                return subCmd.GetDescription(null);

            return base.GetDescription(null);
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = CreateSubCommand(cla);

            if (subCmd != null)
                return subCmd.GetUsage(null);

            return base.GetUsage(null);
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd subCmd = CreateSubCommand(cla);

            if (subCmd != null)
                return subCmd.GetHelp(null);

            return base.GetHelp(null);
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Checked before the sub-command lookup, so no arguments are consumed when purge is
            // disabled.
            if (!ClientConfig.Get().IsPurgeEnabled())
            {
                notifier.NotifyError("This command is not publicly available.");
                return 1;
            }

            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this,
                CreateSubCommand);

            if (subCmd != null)
                return subCmd.Execute(cla);

            // An unknown or missing sub-command prints the plain usage text from DoGetUsage and
            // returns 1.
            notifier.NotifyError(DoGetUsage());
            return 1;
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Peeking leaves the word in place, so an unknown word is not consumed; cla may be
            // null when this is reached from the help overrides.
            string subcmd = (cla != null) ? cla.PeekArgument() : null;

            BaseConsoleCmd cmd = null;

            switch (subcmd)
            {
                case "register":
                    cmd = new PurgeRegisterCmd();
                    break;
                case "unregister":
                    cmd = new PurgeUnregisterCmd();
                    break;
                case "execute":
                    cmd = new PurgeExecuteCmd();
                    break;
                case "show":
                    cmd = new PurgeShowCmd();
                    break;
                case "history":
                    cmd = new PurgeHistoryCmd();
                    break;
            }

            // The word is read only after a match, so the sub-command starts at the argument that
            // follows it.
            if (cmd != null)
                cla.ReadArgument();

            return cmd;
        }
    }
}
