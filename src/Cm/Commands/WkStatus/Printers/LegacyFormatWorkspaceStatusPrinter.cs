/*
 * Writes workspace status in the legacy layout to a command notifier, in machine-readable, short
 * or grouped human-readable form as the printer parameters choose. PrintOutput prints the header,
 * an optional separator and the changes, and then, for full human-readable output only, a
 * performance threshold notice. When the output carries changelists, changes are printed per
 * changelist; otherwise they are printed as one flat list. Each list goes to raw field rows, to
 * bare paths, or to groups handed to PrintPendingChangesInLegacyFormat. The printer keeps only the
 * workspace path, parameters and notifier it was given at construction.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands.WkStatus.Printers
{
    internal class LegacyFormatWorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        internal LegacyFormatWorkspaceStatusPrinter(
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            mWkPath = wkPath;
            mPrinterParams = printerParams;
            mNotifier = notifier;
        }

        void IWorkspaceStatusPrinter.PrintOutput(
            WorkspaceStatusOutput output)
        {
            PrintStatusHeader.Print(output, mPrinterParams, mNotifier);

            if (output.PrintStatusAndChanges)
            {
                PrintSeparator.Print(mNotifier);
            }

            // Changes are printed even when PrintStatusAndChanges is false; that flag only
            // controls the separator.
            PrintChanges(output, mNotifier, mPrinterParams, mWkPath);

            // Machine-readable and short output end after the changes. The performance notice is
            // added only to the full human-readable form.
            if (mPrinterParams.IsMachineReadable
                || mPrinterParams.IsShortOutputFormat)
            {
                return;
            }

            PerformanceThreshold.StatusThreshold threshold =
                PerformanceThreshold.GetPerformanceThresholdForStatus(output.StatusResult);

            if (threshold == PerformanceThreshold.StatusThreshold.None)
            {
                return;
            }

            PrintPerformanceThresholdInformation.Print(
                threshold, output.StatusResult, mNotifier);
        }

        static void PrintChanges(
            WorkspaceStatusOutput output,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            string wkPath)
        {
            // A missing status result or change list prints nothing, not even changelist headers.
            if (output.StatusResult == null
                || output.StatusResult.Changes == null)
            {
                return;
            }

            if (printerParams.IsMachineReadable)
            {
                // In machine-readable mode, each changelist prints its header followed by its own
                // changes. Without changelists, the whole status change list is printed once.
                if (output.ChangeLists != null
                    && output.ChangeLists.Count > 0)
                {
                    foreach (ChangeList changeList in output.ChangeLists)
                    {
                        PrintChangeListHeader.Print(changeList, notifier);
                        PrintMachineReadableChanges(changeList.Changes, output.ChangesMergeSearcher, notifier);
                    }
                    return;
                }

                PrintMachineReadableChanges(
                    output.StatusResult.Changes, output.ChangesMergeSearcher, notifier);

                return;
            }

            if (output.ChangeLists == null || output.ChangeLists.Count == 0)
            {
                PrintHumanReadableChangesInLegacyFormat(
                    output.StatusResult.Changes, output.ChangesMergeSearcher,
                    printerParams, notifier, wkPath);

                return;
            }

            // Changelist headers are left out in short format, so short output is only paths
            // across all changelists.
            foreach (ChangeList changeList in output.ChangeLists)
            {
                if (!printerParams.IsShortOutputFormat)
                {
                    PrintLegacyChangeListHeader(changeList.ChangeListInfo, notifier);
                }

                PrintHumanReadableChangesInLegacyFormat(
                    changeList.Changes, output.ChangesMergeSearcher, printerParams, notifier, wkPath);
            }
        }

        static void PrintGroupedChangesInLegacyFormat(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            // Empty groups are skipped, which keeps their description header and trailing blank
            // line out of the output.
            foreach (IPrintablePendingChangesGroup group in
                CreatePendingChangesGroupsFromListOfChanges.Create(changes))
            {
                if (group.IsEmpty())
                {
                    continue;
                }

                PrintPendingChangesInLegacyFormat.Print(
                    group,
                    wkPath, 
                    notifier,
                    printerParams,
                    mergesSearcher,
                    group.GetAllowedChangeTypesInThisGroup());
            }
        }

        static void PrintLegacyChangeListHeader(
            ChangeListInfo clistInfo,
            ICmdNotifier notifier)
        {
            if (clistInfo == null)
            {
                return;
            }

            notifier.NotifyMessage(
                string.Format("Changelist: {0}", GetChangeListHeader(clistInfo)));
        }

        /// <summary>
        /// Builds Name or Name (Description). For example, name default with description fixes
        /// gives default (fixes), and a null or empty description gives just default.
        /// </summary>
        static string GetChangeListHeader(ChangeListInfo clistInfo)
        {
            string description = string.IsNullOrEmpty(clistInfo.Description) ? string.Empty
                : string.Format(" ({0})", clistInfo.Description);

            return string.Format("{0}{1}", clistInfo.Name, description);
        }

        static void PrintHumanReadableChangesInLegacyFormat(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            if (printerParams.IsShortOutputFormat)
            {
                PrintPathsOnly(changes, notifier);
                return;
            }

            PrintGroupedChangesInLegacyFormat(
                changes, mergesSearcher, printerParams, notifier, wkPath);
        }

        static void PrintMachineReadableChanges(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            ICmdNotifier notifier)
        {
            foreach (ChangeInfo change in changes)
            {
                notifier.NotifyRawMessage(
                    string.Empty,
                    GetRawFieldForChange(change, mergesSearcher));
            }
        }

        /// <summary>
        /// Builds the raw fields in a fixed order. First comes the short type string, then the
        /// similarity and old path for moves, then the path and directory flag, then merges info
        /// only when a searcher exists. A non-moved change has three fields, or four with a
        /// searcher; a moved one has five or six.
        /// </summary>
        static object[] GetRawFieldForChange(
            ChangeInfo change,
            ChangesMergesSearcher mergesSearcher)
        {
            List<object> result = new List<object>();

            result.Add(WorkspaceStatusConstants.GetShortTypesStr(change.ChangeTypes));

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Moved))
            {
                // The 0.##% format multiplies by 100 and keeps up to two decimals, so 0.8756
                // prints as 87.56% and 1 as 100%.
                result.Add(change.SimilarityPerUnit.ToString("0.##%"));
                result.Add(change.OldPath);
            }

            result.Add(change.Path);
            result.Add(change.IsDirectory);

            if (mergesSearcher == null)
            {
                return result.ToArray();
            }

            result.Add(GetMergesInfo(change, mergesSearcher));

            return result.ToArray();
        }

        /// <summary>
        /// Joins the searcher's entries with +, so entries a and b give a+b. A null or empty result
        /// gives NO_MERGES.
        /// </summary>
        static string GetMergesInfo(ChangeInfo change, ChangesMergesSearcher mergesSearcher)
        {
            if (mergesSearcher == null)
            {
                return "NO_MERGES";
            }

            string[] mergesInfo = mergesSearcher.GetChangeMergesInfo(change);

            if (mergesInfo == null || mergesInfo.Length == 0)
            {
                return "NO_MERGES";
            }

            return string.Join("+", mergesInfo);
        }

        /// <summary>
        /// Short format prints each change's path alone, with no type or merge details.
        /// </summary>
        static void PrintPathsOnly(IList<ChangeInfo> changes, ICmdNotifier notifier)
        {
            foreach (ChangeInfo change in changes)
            {
                notifier.NotifyMessage(change.Path);
            }
        }

        WorkspaceStatusPrinterParams mPrinterParams;
        ICmdNotifier mNotifier;

        string mWkPath;
    }
}
