using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Client.GameUI.Checkin;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Wizard;
using Codice.Client.BaseCommands.Checkin.Errors;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common.Checkin.Partial;
using Codice.Client.Commands.CheckIn;

using Codice.Client.GameUI.Update;

namespace Codice.Client.Cm.Commands
{
    internal class PartialShelvesetCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SHELVESET_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SHELVESET_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            List<string> options = new List<string>
            {
                "--applychanged", "--silent",
                "--ignorefailed", "--symlink"
            };
            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, options, out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                notifier.NotifyError(GetUsage(cla));
                return (int)(CommandStatus.CommandFailed);
            }

            ReadMachineReadableOptions(cla);

            bool bSilent = cla["--silent"] != null;
            bool bFailOnFailedProcessingFiles = cla["--ignorefailed"] == null;

            bool bSymlink = cla["--symlink"] != null;

            string sComment = GetComment(cla);

            bool bSuggestConflictResolution;
            List<string> sources = PartialCheckinArguments.ReadPathsFromArguments(
                cla, bSymlink, out bSuggestConflictResolution);
            
            ApplyLocalChangesOptions applyLocalChangesOptions =
                ApplyLocalChangesOptionsFromArguments.Get(bSuggestConflictResolution, bSymlink, cla);

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(sources[0]);

            PartialCheckinCmdImpl checkinCmdImpl = new PartialCheckinCmdImpl(notifier, wkInfo);

            List<ItemError> applyErrors;
            if (!checkinCmdImpl.ApplyChanged(applyLocalChangesOptions, sources, out applyErrors))
                return (int)CommandStatus.CommandFailed;

            PrintCheckinProgress printProgress = new PrintCheckinProgress();
            List<ItemError> ignoredErrors = null;
            try
            {
                if (!bSilent)
                {
                    NotifyRawMessage(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ShelvingChangedStarted),
                        "SHELVE_START");

                    printProgress.Start(
                        CheckinUploadProgressRenderBuilder.BuildCheckinUploadProgressRender(),
                        checkinCmdImpl,
                        this,
                        IsOutputRedirected,
                        wkInfo.ClientPath);
                }

                CheckinTree changesetTree = checkinCmdImpl.PartialCheckin(
                    sources,
                    sComment,
                    true,
                    bFailOnFailedProcessingFiles,
                    true,
                    out ignoredErrors);

                printProgress.Stop();

                if ((changesetTree != null) && (!bSilent))
                {
                    CheckinNodePrinter checkinNodePrinter = new CheckinNodePrinter(notifier);

                    checkinNodePrinter.PrintResults(changesetTree.HeadChgTree, wkInfo);
                }

                if (changesetTree != null)
                    PrintCreatedChangesetOrShelve.Print(
                        changesetTree,
                        BaseCommandsLocalization.Name.ShelveCheckinSuccessful,
                        "SHELVE",
                        (ci) => string.Format(
                            "sh:{0}@{1}@{2}",
                            (-ci.CreatedChangesetId),
                            ci.RepInfo.Name,
                            ResolveServer.ToDisplayString(ci.RepInfo.Server)),
                        mbMachineReadable,
                        this);

                if (ignoredErrors != null)
                    applyErrors.AddRange(ignoredErrors);
                PrintCheckinIgnoredErrors.Print(notifier, applyErrors, wkInfo);

                return (int)(CommandStatus.CommandSuccess);
            }
            catch (CheckinConflictsException ex)
            {
                printProgress.Stop();
                SolveCheckinConflicts.Solve(notifier, wkInfo, ex);
                return (int)CommandStatus.CommandFailed;
            }
            catch (CmClientException ex)
            {
                printProgress.Stop();
                if (ex.KeyMessage != "CHECKIN_TOO_MANY_IGNORED_ERRORS")
                    throw;

                if (ignoredErrors != null)
                    applyErrors.AddRange(ignoredErrors);
                PrintCheckinIgnoredErrors.Print(notifier, applyErrors, wkInfo);

                throw;
            }
            finally
            {
                printProgress.Stop();
            }
        }
    }
}
