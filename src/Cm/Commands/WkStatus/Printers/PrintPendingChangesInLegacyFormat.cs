/*
 * Prints one group of pending changes in the legacy status layout: an optional group description,
 * one line per change, and an optional trailing blank line. HasToPrintHeadersInLegacyFormat
 * controls both the description and the blank line. Moved groups print the similarity and the
 * printable moved path, while other groups print the type, path and merges info.
 * StatusChangeInfoFromChangeInfos turns each change into the values that get printed.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands.WkStatus.Printers
{
    internal static class PrintPendingChangesInLegacyFormat
    {
        internal static void Print(
            IPrintablePendingChangesGroup printableGroup,
            string wkPath,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            // A null notifier prints nothing instead of failing.
            if (notifier == null)
            {
                return;
            }

            PrintChangesTextInLegacyFormat(
                printableGroup, wkPath, notifier, printerParams, mergesSearcher, groupAllowedTypes);
        }

        static void PrintChangesTextInLegacyFormat(
            IPrintablePendingChangesGroup printableGroup,
            string wkPath,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            if (printerParams.HasToPrintHeadersInLegacyFormat)
            {
                notifier.NotifyMessage(printableGroup.GetGroupDescription());
            }

            foreach (ChangeInfo change in printableGroup.GetChanges())
            {
                // The group's type, not each change's own types, picks the layout, so every change
                // in a MovedGroup gets the moved line.
                if (printableGroup is MovedGroup)
                {
                    PrintMovedChange(change, notifier, wkPath, printerParams, mergesSeacher, groupAllowedTypes);
                    continue;
                }

                PrintChange(change, notifier, wkPath, printerParams, mergesSeacher, groupAllowedTypes);
            }

            if (printerParams.HasToPrintHeadersInLegacyFormat)
            {
                notifier.NotifyMessage(string.Empty);
            }
        }

        static void PrintChange(
            ChangeInfo change,
            ICmdNotifier notifier,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = StatusChangeInfoFromChangeInfos.GetOne(
                change, wkPath, printerParams, mergesSeacher, groupAllowedTypes);

            // MergesInfo follows the path directly with no separator. For example, type A and path
            // /src/a.cs give " A /src/a.cs" followed by whatever MergesInfo holds.
            notifier.NotifyMessage(string.Format(
                " {0} {1}{2}",
                statusChangeInfo.Type, statusChangeInfo.Path, statusChangeInfo.MergesInfo));
        }

        static void PrintMovedChange(
            ChangeInfo change,
            ICmdNotifier notifier,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = StatusChangeInfoFromChangeInfos.GetOneForMoved(
                change, wkPath, printerParams, mergesSeacher, groupAllowedTypes);

            // The 0% format rounds the similarity to a whole percent, so 0.875 prints as 88%.
            notifier.NotifyMessage(string.Format(
                " {0} {1:0%} {2}",
                statusChangeInfo.Type, statusChangeInfo.SimilarityPerUnit, statusChangeInfo.PrintableMovedPath));
        }
    }
}
