using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Update.Partial;
using Codice.Client.BaseCommands.Update;
using System.IO;
using Codice.Client.GameUI.Update;

namespace Codice.Client.Cm.Commands
{
    internal class PartialUpdateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_UPDATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_UPDATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_UPDATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            List<string> options = new List<string>
            {
                "--silent",
                "--report",
                "--changeset",
                "--dontmerge", "--xml",
                "--encoding",
            };

            KnownCommandOptions.MachineReadable.Add(options);

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, options, out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                notifier.NotifyError(GetUsage(cla));
                return (int)(CommandStatus.CommandFailed);
            }

            WorkspaceInfo wkInfo = GetCurrentWorkspace();

            bool bXml = cla["--xml"] != null;
            bool bSilent = cla["--silent"] != null || bXml;
            bool bReport = cla["--report"] != null &&
                           !bSilent;
            bool bMerge = cla["--dontmerge"] == null;

            ReadMachineReadableOptions(cla);

            PartialUpdateCmdImpl updateCmdImpl = new PartialUpdateCmdImpl(notifier);

            UpdateProgressNotifier progressNotifier =
                new UpdateProgressNotifier(this, updateCmdImpl.Progress, wkInfo.ClientPath);

            if (!bSilent)
            {
                string sMessage =
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.StageFileComparison);
                notifier.NotifyRawMessage(sMessage, "STAGE", sMessage);
                progressNotifier.Start();
            }

            try
            {
                List<string> paths = CommandLinePaths.ReadPaths(cla, false);

                List<OutOfDateItemsByMount> previousToServerItems;
                if (cla["--changeset"] == null)
                {
                    previousToServerItems = updateCmdImpl.PartialUpdate(wkInfo, paths, bMerge);
                }
                else
                {
                    previousToServerItems = updateCmdImpl.PartialUpdateToChangeset(
                        wkInfo, paths, GetCsetNumber(cla["--changeset"]), bMerge);
                }

                if (bXml)
                    PrintXML(previousToServerItems, GetXmlOutputConfig(cla), wkInfo.ClientPath);

                if (bReport)
                    progressNotifier.PrintReport(updateCmdImpl.Progress);

                if (updateCmdImpl.Progress.ErrorMessages.Count == 0)
                    return (int)(CommandStatus.CommandSuccess);

                progressNotifier.PrintErrors(updateCmdImpl.Progress.ErrorMessages, notifier);
                return (int)CommandStatus.CommandFailed;
            }
            finally
            {
                if (!bSilent)
                    progressNotifier.Stop();
            }
        }

        static int GetCsetNumber(string csetString)
        {
            if (csetString.StartsWith("cs:"))
                csetString = csetString.Substring("cs:".Length);

            return int.Parse(csetString);
        }

        static UpdatedItems GetUpdatedItemsForSerialization(
            List<OutOfDateItemsByMount> outOfDateItems,
            string wkPath)
        {
            UpdatedItems result = new UpdatedItems();

            foreach (OutOfDateItemsByMount outOfDateItemByMount in outOfDateItems)
            {
                foreach (DiffChanged added in outOfDateItemByMount.Added)
                    result.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(
                            wkPath, added.Path, Path.DirectorySeparatorChar),
                        added.RevInfo,
                        UpdatedItem.Type.ADDED));

                foreach (DiffChanged changed in outOfDateItemByMount.Changed)
                    result.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(
                            wkPath, changed.Path, Path.DirectorySeparatorChar),
                        changed.RevInfo,
                        UpdatedItem.Type.CHANGED));

                foreach (DiffChanged deleted in outOfDateItemByMount.Deleted)
                    result.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(
                            wkPath, deleted.Path, Path.DirectorySeparatorChar),
                        deleted.RevInfo,
                        UpdatedItem.Type.DELETED));

                foreach (DiffMoved moved in outOfDateItemByMount.Moved)
                    result.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(
                            wkPath, moved.DstPath, Path.DirectorySeparatorChar),
                        WorkspacePath.GetWorkspacePathFromCmPath(
                            wkPath, moved.SrcPath, Path.DirectorySeparatorChar),
                        moved.RevInfo,
                        UpdatedItem.Type.MOVED));
            }

            return result;
        }

        internal static void PrintXML(
            List<OutOfDateItemsByMount> outOfDateItems,
            XmlOutputConfig xmlConfig,
            string wkPath)
        {
            if (xmlConfig == null)
            {
                return;
            }

            UpdatedItems itemsToSerialize = GetUpdatedItemsForSerialization(
                outOfDateItems, wkPath);

            XmlOutputSerializer.Serialize(xmlConfig, itemsToSerialize);
        }

        internal class UpdateProgressNotifier
        {
            internal UpdateProgressNotifier(
                ICmdNotifier notifier,
                UpdateProgress progress,
                string wkPath)
            {
                mNotifier = notifier;
                mProgress = progress;
                mWkPath = wkPath;
            }

            internal void Start()
            {
                mTimer = new System.Timers.Timer();
                mTimer.Interval = 1000;
                mTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);

                mTimer.Start();
            }

            internal void Stop()
            {
                if (mTimer == null)
                    return;

                mTimer.Stop();
                mTimer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Tick);
            }

            internal void PrintReport(UpdateProgress updateProgress)
            {
                PrintActionList(updateProgress.AddedItems, "AD");
                PrintActionList(updateProgress.ChangedItems, "CH");
                PrintMoved(updateProgress.MovedItems);
                PrintActionList(updateProgress.DeletedItems, "DE");
            }

            internal void PrintErrors(List<ErrorMessage> errors, ICmdNotifier notifier)
            {
                if (errors == null || errors.Count == 0)
                    return;

                foreach (ErrorMessage error in errors)
                    notifier.NotifyRawError(error.Error, "ERROR", error.Error);
            }

            void Timer_Tick(object sender, EventArgs e)
            {
                string sStage = UpdateProgressRender.GetProgressString(mProgress);

                if (string.IsNullOrEmpty(mProgress.CurrentFile))
                {
                    mNotifier.NotifyRawMessage(sStage, "STAGE", sStage);
                    return;
                }

                string sRelativePath = WorkspacePath.CmPathFromWorkspacePath(
                    mProgress.CurrentFile, mWkPath);
                mNotifier.NotifyRawMessage(string.Format("{0} - {1}", sStage, sRelativePath),
                    "STAGE", sStage, sRelativePath);
            }

            void PrintActionList(IEnumerable<UpdateProgress.UpdatedItem> items, string code)
            {
                foreach (string path in items.Select(i => i.Path))
                    mNotifier.NotifyRawMessage(string.Format("{0} {1}", code, path), code, path);
            }

            void PrintMoved(List<UpdateProgress.UpdatedMovedItem> movedItems)
            {
                foreach (UpdateProgress.UpdatedMovedItem movedItem in movedItems)
                    mNotifier.NotifyRawMessage(string.Format(
                        "{0} {1} -> {2}", "MV", movedItem.SrcPath, movedItem.DstPath),
                        "MV", movedItem.SrcPath, movedItem.DstPath);
            }

            System.Timers.Timer mTimer;
            readonly ICmdNotifier mNotifier;

            readonly UpdateProgress mProgress;
            readonly string mWkPath;
        }
    }
}
