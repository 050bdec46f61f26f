using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Check;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PartialSwitchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SWITCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SWITCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SWITCH");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] options =
            {
                "--silent",
                "--report",
                "--configure",
                "--ignorefailed", "--ignorecase",
                "--noinput",
            };

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, options, out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                notifier.NotifyError(GetUsage(cla));
                return (int)(CommandStatus.CommandFailed);
            }

            string sBranchName = cla.ReadArgument();

            bool bSilent = cla["--silent"] != null;

            bool bReport = cla["--report"] != null &&
                           !bSilent;

            bool bConfigure = cla["--configure"] != null;

            List<ConfiguredPath> configuredPaths = PartialConfigureCmd.ReadPaths(cla);

            if ((!bConfigure && cla.ArgumentReadCount() != 2) ||
                 (bConfigure && cla.ArgumentReadCount() < 3))
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)(CommandStatus.CommandFailed);
            }

            WorkspaceInfo wkInfo = GetWorkspaceInfo.FromPath(GetWorkspacePath(cla));

            RepositoryInfo wkInfoRepInfo;
            GetRepositoryInfo.TryFromPath(wkInfo.ClientPath, out wkInfoRepInfo);

            RepositoryInfo repInfo = wkInfoRepInfo;

            //we could be passing a branch of a different repository
            BranchInfo brInfo = SwitchToBranchCmd.GetBranchInfo(sBranchName, ref repInfo, UnityOrgResolver);

            if (brInfo == null)
                throw new CmClientException("BRANCH_DOESNOTEXIST", sBranchName);

            if (!wkInfoRepInfo.Equals(repInfo))
            {
                string sError = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SwitchToPartialToDifferentRepositoryError);
                notifier.NotifyRawError(sError, "ERROR", sError);
                return (int)CommandStatus.CommandFailed;
            }

            bool ignoreInteractive = KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla);

            IShelvePendingChangesQuestioner questioner =
                new CliShelvePendingChangesQuestioner(
                    GetConsolePrinter(),
                    GetConsoleReader(),
                    ignoreInteractive || bSilent);

            IShelveBeforeSwitchOperations operations =
                new CliShelveBeforeSwitchOperations(null, notifier);

            PendingChangesBeforeSwitchResult pendingChangesBeforeSwitchResult =
                new PendingChangesBeforeSwitch(null, questioner, operations,
                    false, null, notifier).AllowPartialSwitch(wkInfo);

            if (!pendingChangesBeforeSwitchResult.IsOperationAllowed)
                return (int)(CommandStatus.CommandSuccess);

            if (!SetSelectorAndUpdate(wkInfo, wkInfoRepInfo, brInfo,
                configuredPaths,
                bSilent, bReport, bConfigure,
                cla.ContainsOption("--ignorecase"),
                cla.ContainsOption("--ignorefailed"),
                notifier))
                return (int)(CommandStatus.CommandFailed);

            if (bSilent || ignoreInteractive)
                return (int)(CommandStatus.CommandSuccess);

            if (!new PendingChangesAfterPartialSwitch(new CliApplyShelveAfterPartialSwitchOperations(notifier))
                     .Apply(wkInfo, pendingChangesBeforeSwitchResult))
                return (int)CommandStatus.CommandFailed;

            return (int)(CommandStatus.CommandSuccess);
        }

        bool SetSelectorAndUpdate(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            List<ConfiguredPath> configuredPaths,
            bool bSilent, bool bReport,
            bool bConfigure,
            bool bIgnoreCase,
            bool bIgnoreFailed,
            ICmdNotifier notifier)
        {
            UpdateProgress progress = new UpdateProgress();

            PartialUpdateCmd.UpdateProgressNotifier progressNotifier =
                new PartialUpdateCmd.UpdateProgressNotifier(notifier, progress, wkInfo.ClientPath);

            if (!bSilent)
                progressNotifier.Start();

            try
            {
                PartialSwitchCmdImpl switchCmdImpl = new PartialSwitchCmdImpl(this);

                if (bConfigure)
                {
                    switchCmdImpl.SetSelectorAndConfigure(
                        repInfo,
                        wkInfo,
                        brInfo.Name,
                        SetSelectorFlags.Default,
                        configuredPaths,
                        progress,
                        bIgnoreCase,
                        bIgnoreFailed);
                }
                else
                {
                    switchCmdImpl.SetSelectorAndUpdate(
                        repInfo,
                        wkInfo,
                        brInfo.Name,
                        SetSelectorFlags.Default,
                        progress);
                }

                if (bReport && !bConfigure)
                    progressNotifier.PrintReport(progress);

                if (progress.ErrorMessages.Count == 0)
                    return true;

                progressNotifier.PrintErrors(progress.ErrorMessages, notifier);
                return false;
            }
            finally
            {
                if (!bSilent)
                    progressNotifier.Stop();
            }
        }
    }
}
