/*
 * Prints workspace status to a console as Spectre.Console trees and rounded tables. PrintOutput
 * writes the header and then builds a root tree that holds pending merge links and the changes
 * grouped by kind. It writes that tree and, unless short format was requested, reports any
 * performance threshold the status result reached. When changelists are present, the root is
 * written early and each changelist gets its own header and tree instead of sharing the root.
 */
using System.Collections.Generic;

using Spectre.Console;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands.WkStatus.Printers
{
    internal class RichConsoleWorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        internal RichConsoleWorkspaceStatusPrinter(
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            mWkPath = wkPath;
            mPrinterParams = printerParams;
            mNotifier = notifier;
        }

        void IWorkspaceStatusPrinter.PrintOutput(WorkspaceStatusOutput output)
        {
            PrintStatusHeader.Print(output, mPrinterParams, mNotifier);

            // The separator is drawn only when both status and changes are part of the output.
            if (output.PrintStatusAndChanges)
                PrintSeparator.Print(mNotifier);

            Tree root = new Tree("");

            PrintPendingMergeLinks(output.PendingMergeLinks, root);
            PrintChanges(output, mPrinterParams, mNotifier, root, mWkPath);

            // On the changelist path, PrintChanges has already written and cleared the root.
            AnsiConsole.Write(root);

            if (mPrinterParams.IsShortOutputFormat)
                return;

            // Threshold information is printed only when the status result reaches a threshold
            // other than None.
            PerformanceThreshold.StatusThreshold threshold =
                PerformanceThreshold.GetPerformanceThresholdForStatus(output.StatusResult);
            if (threshold != PerformanceThreshold.StatusThreshold.None)
                PrintPerformanceThresholdInformation.Print(threshold, output.StatusResult, mNotifier);
        }

        static void PrintChanges(
            WorkspaceStatusOutput output,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            Tree root,
            string wkPath)
        {
            // With no status result or no change list, the root holds only the merge links.
            if (output.StatusResult == null ||
                output.StatusResult.Changes == null)
                return;

            if (output.ChangeLists != null &&
                output.ChangeLists.Count > 0)
            {
                // Pending merge links are written first so they stay above the changelists.
                AnsiConsole.Write(root);
                // Clearing keeps the merge links from being written a second time when PrintOutput
                // writes the root after this returns.
                root.Nodes.Clear();

                foreach (ChangeList changeList in output.ChangeLists)
                {
                    PrintChangeListHeader.Print(changeList, notifier);

                    // Each changelist gets a separate tree, so its groups appear under its own
                    // header.
                    Tree changeListRoot = new Tree("");

                    PrintGroupedChangesTable(
                        changeList.Changes,
                        output.ChangesMergeSearcher,
                        printerParams,
                        wkPath,
                        changeListRoot
                    );

                    AnsiConsole.Write(changeListRoot);
                }

                return;
            }

            PrintGroupedChangesTable(
                output.StatusResult.Changes,
                output.ChangesMergeSearcher,
                printerParams,
                wkPath,
                root
            );
        }

        static void PrintGroupedChangesTable(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            string wkPath,
            Tree root)
        {
            // Groups come from splitting the changes by kind. Empty groups, and groups whose
            // allowed change types leave no printable entries, add no node.
            foreach (IPrintablePendingChangesGroup group in CreatePendingChangesGroupsFromListOfChanges.Create(changes))
            {
                if (group.IsEmpty())
                    continue;

                List<StatusChangeInfo> statusChangeInfos =
                    StatusChangeInfoFromChangeInfos.GetList(
                        wkPath,
                        group.GetChanges(),
                        printerParams,
                        mergesSearcher,
                        group.GetAllowedChangeTypesInThisGroup());

                if (statusChangeInfos.Count == 0)
                    continue;

                    // Size and date strings are prepared across the whole group before any row is
                    // added, so every row uses the table-formatted values.
                    PrintPendingChangesInTableFormat.FormatColumn.FormatSizeStringsForTable(statusChangeInfos);
                    PrintPendingChangesInTableFormat.FormatColumn.FormatDateStringsForTable(statusChangeInfos);

                    // The label uses Spectre markup to color the group description; the
                    // description itself is not escaped.
                    TreeNode node = root.AddNode(
                            string.Format(
                                    "[{0}]{1}[/]",
                                    group.GetConsoleColor(),
                                    group.GetShortGroupDescription()
                                    )
                            );

                    Table table = new Table().RoundedBorder();

                    foreach (string header in group.GetHeaders())
                        table.AddColumn(header);

                    // Cells per row depend on the group. Removed rows show type, size and path;
                    // moved rows add similarity and show the moved path; other rows show the
                    // last-modified date. Paths are escaped so that brackets in file names are not
                    // read as markup.
                    foreach (StatusChangeInfo changeInfo in statusChangeInfos)
                        if (group is RemovedGroup)
                            table.AddRow(
                                    changeInfo.TypeVerbose,
                                    changeInfo.PrintableSize,
                                    changeInfo.Path.EscapeMarkup()
                                    );
                        else if (group is MovedGroup)
                            table.AddRow(
                                    changeInfo.TypeVerbose,
                                    changeInfo.PrintableSize,
                                    changeInfo.Similarity,
                                    changeInfo.PrintableMovedPath.EscapeMarkup()
                                    );
                        else
                            table.AddRow(
                                    changeInfo.TypeVerbose,
                                    changeInfo.PrintableSize,
                                    changeInfo.PrintableLastModified,
                                    changeInfo.Path.EscapeMarkup()
                                    );

                    node.AddNode(table);
                }
        }

        static void PrintPendingMergeLinks(IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks, Tree root)
        {
            if (pendingMergeLinks == null || pendingMergeLinks.Count == 0)
                return;

            TreeNode node = root.AddNode(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmExtended_GetStatus_PendingMergeLinksToResolve
                        )
                    );

            Table table = new Table().RoundedBorder();

            // One headerless column turns the table into a plain boxed list.
            table.AddColumn(string.Empty);
            table.HideHeaders();

            // Each link is rendered with the repository spec of the mount point it belongs to.
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> link in pendingMergeLinks)
                foreach (PendingMergeLink mergeLink in link.Value)
                    table.AddRow(PendingMergeLinkPrinter.GetText(link.Key.RepSpec, mergeLink));

            node.AddNode(table);
        }

        WorkspaceStatusPrinterParams mPrinterParams;
        ICmdNotifier mNotifier;
        string mWkPath;
    }
}
