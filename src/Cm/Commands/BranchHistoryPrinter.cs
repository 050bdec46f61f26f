/*
 * Prints a branch's history to a notifier: first its creation point, then each merge entry. Each
 * entry comes out either as one raw machine-readable message or as a labelled human-readable block
 * ended by a separator. Shared helpers turn an entry into text. The operation type becomes a fixed
 * word. Changesets become labelled names, with the branch spec on one side depending on merge
 * direction. Owners are looked up by SEID on the repository's server, and dates use the caller's
 * format string. The creation point takes its owner and date from the branch itself, while merge
 * entries take them from the destination changeset.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using BaseCommandsLocalization = Codice.Client.BaseCommands.BaseCommandsLocalization;

namespace Codice.Client.Cm.Commands
{
    internal class BranchHistoryPrinter
    {
        internal BranchHistoryPrinter(
            ICmdNotifier notifier,
            BranchHistory history,
            RepositorySpec repSpec,
            string dateFormat,
            bool machineReadable)
        {
            mHistory = history;
            mNameProvider = new BranchHistoryNameProvider(repSpec);
            mRepSpec = repSpec;
            mNotifier = notifier;
            mDateFormat = dateFormat;
            mbMachineReadable = machineReadable;
        }

        /// <summary>
        /// The creation point is always printed first, followed by Entries in their enumeration
        /// order; nothing is stored, so each call prints the whole history again.
        /// </summary>
        internal void PrintResults()
        {
            PrintCreationPointEntry(mHistory.CreationPoint);
            foreach (MergeHistoryEntry entry in mHistory.Entries)
            {
                PrintMergeEntry(entry);
            }
        }

        void PrintCreationPointEntry(BranchHistoryEntry entry)
        {
            if (mbMachineReadable)
            {
                PrintMachineReadableCreationPoint(entry);
                return;
            }

            PrintHumanReadableCreationPoint(entry);
        }

        void PrintMachineReadableCreationPoint(BranchHistoryEntry entry)
        {
            string entryType = GetType(entry);
            string branchOwner = GetOwnerText(mRepSpec.Server, mHistory.Branch.Owner);
            string entrySource = GetSource(entry);
            string dateText = GetDateText(mHistory.Branch.LocalTimeStamp);

            // The raw message carries the prefix plus four fields (type, owner, source, date);
            // merge entries add a destination field before the date.
            mNotifier.NotifyRawMessage(string.Empty, CREATION_POINT_PREFIX,
                entryType, branchOwner, entrySource, dateText);
        }

        void PrintHumanReadableCreationPoint(BranchHistoryEntry entry)
        {
            string entryType = GetType(entry);
            string branchOwner = GetOwnerText(mRepSpec.Server, mHistory.Branch.Owner);
            string entrySource = GetSource(entry);
            string dateText = GetDateText(mHistory.Branch.LocalTimeStamp);

            // The creation point uses fixed English labels, while merge entries below use
            // localized label strings.
            mNotifier.NotifyMessage(
                string.Format("Type: {0}", entryType));
            mNotifier.NotifyMessage(
                string.Format("Base changeset: {0}", entrySource));
            mNotifier.NotifyMessage(
                string.Format("Owner: {0}", branchOwner));
            mNotifier.NotifyMessage(
                string.Format("Date: {0}", dateText));
            mNotifier.NotifyMessage(SEPARATOR);
        }

        void PrintMergeEntry(MergeHistoryEntry entry)
        {
            if (mbMachineReadable)
            {
                PrintMachineReadableMergeEntry(entry);
                return;
            }

            PrintHumanReadableMergeEntry(entry);
        }

        void PrintMachineReadableMergeEntry(MergeHistoryEntry entry)
        {
            string entryType = GetType(entry);
            string branchOwner = GetOwnerText(mRepSpec.Server, entry.Destination.Owner);
            string entrySource = GetSource(entry);
            string entryDestination = GetDestination(entry);
            string dateText = GetDateText(entry.Destination.LocalTimeStamp);

            // The machine-readable form leaves out the base changeset and merge type, which only
            // the human-readable block shows.
            mNotifier.NotifyRawMessage(string.Empty, MERGE_ENTRY_PREFIX,
                entryType, branchOwner,
                entrySource, entryDestination, dateText);
        }

        void PrintHumanReadableMergeEntry(MergeHistoryEntry entry)
        {
            string entryType = GetType(entry);
            string branchOwner = GetOwnerText(mRepSpec.Server, entry.Destination.Owner);
            string entryBase = GetBase(entry);
            string entrySource = GetSource(entry);
            string entryDestination = GetDestination(entry);
            string dateText = GetDateText(entry.Destination.LocalTimeStamp);

            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_MergeTitle), entryType));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_BaseChangeset), entryBase));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_SourceChangeset), entrySource));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_DestinationChangeset), entryDestination));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_MergeType), entry.MergeType));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_Who), branchOwner));
            mNotifier.NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeHistoryPrinter_WhenMerge), dateText));
            mNotifier.NotifyMessage(SEPARATOR);
        }

        /// <summary>
        /// Any operation type other than the three checked here, not only a rebase, is shown as
        /// "Rebase from".
        /// </summary>
        string GetType(BranchHistoryEntry entry)
        {
            if (entry.OperationType == BranchHistoryEntryType.CreationPoint)
                return CREATION_POINT_TEXT;

            if (entry.OperationType == BranchHistoryEntryType.MergeFrom)
                return MERGE_FROM_TEXT;

            if (entry.OperationType == BranchHistoryEntryType.MergeTo)
                return MERGE_TO_TEXT;

            return REBASE_FROM_TEXT;
        }

        /// <summary>
        /// Returns empty when there is no base changeset; otherwise it adds the branch spec unless
        /// the entry is a merge-to, the same rule as for the source.
        /// </summary>
        string GetBase(MergeHistoryEntry entry)
        {
            if (entry == null || entry.BaseChangeset == null)
                return string.Empty;

            return GetChangesetText(entry.BaseChangeset, !IsMergeTo(entry));
        }

        bool IsMergeTo(BranchHistoryEntry entry)
        {
            return entry.OperationType == BranchHistoryEntryType.MergeTo;
        }

        /// <summary>
        /// The branch spec appears on one side only. A MergeFrom entry shows it on the source and
        /// not on the destination, and a MergeTo entry shows the reverse. A creation point never
        /// shows it on its source.
        /// </summary>
        string GetSource(BranchHistoryEntry entry)
        {
            if (entry == null)
                return string.Empty;

            if (entry.OperationType == BranchHistoryEntryType.CreationPoint)
                return GetChangesetText(entry.Source, false);

            return GetChangesetText(entry.Source, !IsMergeTo(entry));
        }

        string GetDestination(MergeHistoryEntry entry)
        {
            if (entry == null)
                return string.Empty;

            return GetChangesetText(entry.Destination, IsMergeTo(entry));
        }

        /// <summary>
        /// Labels come from the history's map keyed by changeset GUID. A missing key or a null list
        /// becomes an empty list, so the name provider always receives a list. Trailing whitespace
        /// in the provider's result is trimmed.
        /// </summary>
        string GetChangesetText(ChangesetInfo changesetInfo, bool hasToPrintBranchSpec)
        {
            System.Collections.Generic.IList<MarkerInfo> labels = null;

            if (mHistory.ChangesetLabels.ContainsKey(changesetInfo.GUID))
                labels = mHistory.ChangesetLabels[changesetInfo.GUID];

            if (labels == null)
                labels = new System.Collections.Generic.List<MarkerInfo>();

            if (hasToPrintBranchSpec)
                return mNameProvider.GetLabeledChangesetNameWithBranch(changesetInfo, labels).TrimEnd();

            return mNameProvider.GetLabeledChangesetName(changesetInfo, labels).TrimEnd();
        }

        /// <summary>
        /// Any exception from the user lookup falls back to the raw SEID data, so a failed name
        /// resolution does not stop the printing.
        /// </summary>
        string GetOwnerText(string server, SEID seid)
        {
            try
            {
                return UserInfo.Get().GetNameFromSeidOnServer(server, seid);
            }
            catch
            {
                return seid.Data;
            }
        }

        /// <summary>
        /// The inner Format builds a composite format item with escaped braces, e.g. "yyyy-MM-dd"
        /// gives "{0:yyyy-MM-dd}", which is then applied to the timestamp.
        /// </summary>
        string GetDateText(System.DateTime localTimeStamp)
        {
            return string.Format(string.Format("{{0:{0}}}", mDateFormat), localTimeStamp);
        }

        BranchHistory mHistory;
        BranchHistoryNameProvider mNameProvider;
        RepositorySpec mRepSpec;
        ICmdNotifier mNotifier;
        string mDateFormat;
        /// <summary>
        /// Chosen once at construction; it decides the output form for every entry.
        /// </summary>
        bool mbMachineReadable;

        /// <summary>
        /// The prefixes tag machine-readable lines; the *_TEXT values are the type words returned
        /// by GetType.
        /// </summary>
        static string CREATION_POINT_PREFIX = "CREATIONPOINT";
        static string MERGE_ENTRY_PREFIX = "MERGEENTRY";
        static string SEPARATOR = "----------------";
        static string CREATION_POINT_TEXT = "Creation Point";
        static string MERGE_FROM_TEXT = "Merge from";
        static string MERGE_TO_TEXT = "Merge to";
        static string REBASE_FROM_TEXT = "Rebase from";
    }
}
