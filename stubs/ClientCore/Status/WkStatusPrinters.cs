// Stand-in for the vendor's client library: workspace status output, printer parameters, change groups and the default status printers.
namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    using System.IO;
    using Codice.Client.BaseCommands.Changelist;

    /// <summary>How the status printers lay out their output.</summary>
    public class WorkspaceStatusPrinterParams
    {
        public bool IsMachineReadable { get; set; }
        public bool HasToPrintHeadersInLegacyFormat { get; set; }
        public bool IsShortOutputFormat { get; set; }
        public bool HasToForcePrintWkRootRelativePaths { get; set; }
        public bool HasToForcePrintFullPaths { get; set; }
        public bool NewHeader { get; set; }
        public bool LegacyTableFormat { get; set; }
        public bool PrettyFormat { get; set; }
        public bool CheckedForChanged { get; set; }
    }

    /// <summary>The workspace configuration shown in the status header.</summary>
    public class WorkspaceConfiguration
    {
        public string WorkingMode;
        public string WorkingType;
        public string WorkingObject;
        public string Repository;
    }

    /// <summary>The head changeset shown in the status header.</summary>
    public class HeadWorkspaceStatus
    {
        public RepositorySpec RepSpec;
        public long ChangesetId;
    }

    /// <summary>Everything the status command gathered, handed to a printer.</summary>
    public class WorkspaceStatusOutput
    {
        public IList WorkspaceStatusList { get; private set; }
        public WorkspaceConfiguration WorkspaceConfiguration { get; private set; }
        public HeadWorkspaceStatus HeadWorkspaceStatus { get; private set; }
        public IDictionary<MountPoint, IList<PendingMergeLink>> PendingMergeLinks { get; private set; }
        public WorkspaceStatusResult StatusResult { get; private set; }
        public List<ChangeList> ChangeLists { get; private set; }
        public ChangesMergesSearcher ChangesMergeSearcher { get; private set; }

        public bool PrintHeadOnly { get; set; }
        public bool PrintStatusAndChanges { get; set; } = true;

        public void SetWorkspaceStatus(IList workspaceStatus)
        {
            WorkspaceStatusList = workspaceStatus;
        }

        public void SetWorkspaceConfiguration(
            string workingMode, string workingType, string workingObject, string repository)
        {
            WorkspaceConfiguration = new WorkspaceConfiguration
            {
                WorkingMode = workingMode,
                WorkingType = workingType,
                WorkingObject = workingObject,
                Repository = repository,
            };
        }

        public void SetPendingMergeLinks(IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            PendingMergeLinks = pendingMergeLinks;
        }

        public void SetHeadWorkspaceStatus(RepositorySpec repSpec, long changesetId)
        {
            HeadWorkspaceStatus = new HeadWorkspaceStatus { RepSpec = repSpec, ChangesetId = changesetId };
        }

        public void SetStatusResult(WorkspaceStatusResult statusResult)
        {
            StatusResult = statusResult;
        }

        public void SetChangeLists(List<ChangeList> changeLists)
        {
            ChangeLists = changeLists;
        }

        public void SetChangesMergesSearcher(ChangesMergesSearcher searcher)
        {
            ChangesMergeSearcher = searcher;
        }

        public bool HasStatusResultChanges()
        {
            return StatusResult != null && StatusResult.Changes != null && StatusResult.Changes.Count > 0;
        }
    }

    /// <summary>A group of pending changes printed together under one header.</summary>
    public interface IPrintablePendingChangesGroup
    {
        bool IsEmpty();
        IList<ChangeInfo> GetChanges();
        ChangeTypes GetAllowedChangeTypesInThisGroup();
        string GetGroupDescription();
        string GetShortGroupDescription();
        string GetConsoleColor();
        IList<string> GetHeaders();
    }

    /// <summary>A group of the changes that carry one of the allowed types.</summary>
    public class PendingChangesGroup : IPrintablePendingChangesGroup
    {
        public PendingChangesGroup(
            string shortDescription, ChangeTypes allowedTypes, string consoleColor, IList<string> headers)
        {
            mShortDescription = shortDescription;
            mAllowedTypes = allowedTypes;
            mConsoleColor = consoleColor;
            mHeaders = headers;
        }

        public void Add(ChangeInfo change)
        {
            mChanges.Add(change);
        }

        public bool IsEmpty() { return mChanges.Count == 0; }
        public IList<ChangeInfo> GetChanges() { return mChanges; }
        public ChangeTypes GetAllowedChangeTypesInThisGroup() { return mAllowedTypes; }

        public string GetGroupDescription()
        {
            return string.Format("{0} ({1})", mShortDescription, mChanges.Count);
        }

        public string GetShortGroupDescription() { return mShortDescription; }
        public string GetConsoleColor() { return mConsoleColor; }
        public IList<string> GetHeaders() { return mHeaders; }

        readonly List<ChangeInfo> mChanges = new List<ChangeInfo>();
        readonly string mShortDescription;
        readonly ChangeTypes mAllowedTypes;
        readonly string mConsoleColor;
        readonly IList<string> mHeaders;
    }

    /// <summary>Splits a list of changes into printable groups: changed, deleted, moved, added/private.</summary>
    public static class CreatePendingChangesGroupsFromListOfChanges
    {
        public const ChangeTypes CHANGED_TYPES = ChangeTypes.CheckedOut | ChangeTypes.Changed |
            ChangeTypes.Copied | ChangeTypes.Replaced | ChangeTypes.HiddenChanged | ChangeTypes.ChangedInSubtree;
        public const ChangeTypes DELETED_TYPES = ChangeTypes.Deleted | ChangeTypes.LocalDeleted |
            ChangeTypes.PrivateDeleted | ChangeTypes.DeletedChangeset | ChangeTypes.MissingSymlink;
        public const ChangeTypes MOVED_TYPES = ChangeTypes.Moved | ChangeTypes.LocalMoved;
        public const ChangeTypes ADDED_TYPES = ChangeTypes.Added | ChangeTypes.Private |
            ChangeTypes.Ignored | ChangeTypes.Cloaked;

        public static List<IPrintablePendingChangesGroup> Create(IList<ChangeInfo> changes)
        {
            PendingChangesGroup changed = new PendingChangesGroup("Changed", CHANGED_TYPES, "yellow",
                new[] { "Status", "Size", "Last modified", "Path" });
            PendingChangesGroup deleted = new PendingChangesGroup("Deleted", DELETED_TYPES, "red",
                new[] { "Status", "Size", "Path" });
            PendingChangesGroup moved = new PendingChangesGroup("Moved", MOVED_TYPES, "blue",
                new[] { "Status", "Size", "Similarity", "Path" });
            PendingChangesGroup added = new PendingChangesGroup("Added", ADDED_TYPES, "green",
                new[] { "Status", "Size", "Last modified", "Path" });

            if (changes != null)
            {
                foreach (ChangeInfo change in changes)
                {
                    if (change == null)
                        continue;

                    // A change shows in every group that one of its types belongs to (e.g. a moved
                    // and changed file is listed as changed and as moved).
                    if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, CHANGED_TYPES))
                        changed.Add(change);
                    if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, DELETED_TYPES))
                        deleted.Add(change);
                    if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, MOVED_TYPES))
                        moved.Add(change);
                    if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ADDED_TYPES))
                        added.Add(change);
                }
            }

            return new List<IPrintablePendingChangesGroup> { changed, deleted, moved, added };
        }
    }

    /// <summary>A pending change as the printers show it (also the XML "Change" element).</summary>
    [Serializable]
    public class StatusChangeInfo
    {
        public string Type;
        public string TypeVerbose;
        public string Path;
        public string OldPath;
        public string PrintableMovedPath;
        public long Size;
        public string PrintableSize;
        public DateTime LastModified;
        public string PrintableLastModified;
        public double SimilarityPerUnit;
        public string Similarity;
        public string MergesInfo;
        public bool IsDirectory;
    }

    /// <summary>Builds StatusChangeInfo rows from ChangeInfo items.</summary>
    public static class StatusChangeInfoFromChangeInfos
    {
        public static List<StatusChangeInfo> GetList(
            string wkPath,
            IList<ChangeInfo> changes,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            List<StatusChangeInfo> result = new List<StatusChangeInfo>();
            if (changes == null)
                return result;

            bool isMovedGroup = ChangeTypesOperator.ContainsAny(
                groupAllowedTypes, CreatePendingChangesGroupsFromListOfChanges.MOVED_TYPES);

            foreach (ChangeInfo change in changes)
            {
                result.Add(isMovedGroup
                    ? GetOneForMoved(change, wkPath, printerParams, mergesSearcher, groupAllowedTypes)
                    : GetOne(change, wkPath, printerParams, mergesSearcher, groupAllowedTypes));
            }

            return result;
        }

        public static StatusChangeInfo GetOne(
            ChangeInfo change,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            ChangeTypes types = change.ChangeTypes & groupAllowedTypes;
            if (types == ChangeTypes.None)
                types = change.ChangeTypes;

            StatusChangeInfo result = new StatusChangeInfo();
            result.Type = WorkspaceStatusConstants.GetShortTypesStr(types);
            result.TypeVerbose = WorkspaceStatusConstants.GetLongTypesStr(types);
            result.Path = GetPrintablePath(change.Path, wkPath, printerParams);
            result.IsDirectory = change.IsDirectory;
            result.SimilarityPerUnit = change.SimilarityPerUnit;
            result.Similarity = change.SimilarityPerUnit.ToString("0.##%");

            if (change.LocalInfo != null)
            {
                result.Size = change.LocalInfo.Size;
                result.LastModified = change.LocalInfo.LastModifiedUtc.ToLocalTime();
            }

            result.PrintableSize = change.IsDirectory ? string.Empty : GetPrintableSize(result.Size);
            result.PrintableLastModified = result.LastModified == DateTime.MinValue
                ? string.Empty
                : result.LastModified.ToString("g");
            result.MergesInfo = GetMergesInfo(change, mergesSearcher);
            return result;
        }

        public static StatusChangeInfo GetOneForMoved(
            ChangeInfo change,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo result = GetOne(change, wkPath, printerParams, mergesSearcher, groupAllowedTypes);
            result.OldPath = GetPrintablePath(change.OldPath, wkPath, printerParams);
            result.PrintableMovedPath = string.IsNullOrEmpty(result.OldPath)
                ? result.Path
                : string.Format("{0} -> {1}", result.OldPath, result.Path);
            return result;
        }

        public static string GetPrintablePath(
            string fullPath, string wkPath, WorkspaceStatusPrinterParams printerParams)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;

            if (printerParams != null && printerParams.HasToForcePrintFullPaths)
                return fullPath;

            string basePath = printerParams != null && printerParams.HasToForcePrintWkRootRelativePaths
                ? wkPath
                : Environment.CurrentDirectory;

            if (string.IsNullOrEmpty(basePath) || !System.IO.Path.IsPathRooted(fullPath))
                return fullPath;

            return System.IO.Path.GetRelativePath(basePath, fullPath);
        }

        static string GetPrintableSize(long size)
        {
            Codice.Client.Common.SizeConverter.EnumUnitSize unit =
                Codice.Client.Common.SizeConverter.GetSuitableUnit(size);
            return string.Format("{0} {1}",
                Codice.Client.Common.SizeConverter.ConvertToSizeString_NoUnit(size, unit),
                Codice.Client.Common.SizeConverter.GetUnitString(unit));
        }

        static string GetMergesInfo(ChangeInfo change, ChangesMergesSearcher mergesSearcher)
        {
            if (mergesSearcher == null)
                return string.Empty;

            string[] merges = mergesSearcher.GetChangeMergesInfo(change);
            if (merges == null || merges.Length == 0)
                return string.Empty;

            return " (" + string.Join(", ", merges) + ")";
        }
    }

    /// <summary>Column alignment for the table layout.</summary>
    public static class PrintPendingChangesInTableFormat
    {
        public static class FormatColumn
        {
            public static void FormatSizeStringsForTable(List<StatusChangeInfo> changes)
            {
                if (changes == null || changes.Count == 0)
                    return;

                int width = changes.Max(c => (c.PrintableSize ?? string.Empty).Length);
                foreach (StatusChangeInfo change in changes)
                    change.PrintableSize = (change.PrintableSize ?? string.Empty).PadLeft(width);
            }

            public static void FormatDateStringsForTable(List<StatusChangeInfo> changes)
            {
                if (changes == null || changes.Count == 0)
                    return;

                int width = changes.Max(c => (c.PrintableLastModified ?? string.Empty).Length);
                foreach (StatusChangeInfo change in changes)
                    change.PrintableLastModified = (change.PrintableLastModified ?? string.Empty).PadLeft(width);
            }
        }
    }

    /// <summary>Prints the status header: working object, configuration, head changeset.</summary>
    public static class PrintStatusHeader
    {
        public static void Print(
            WorkspaceStatusOutput output,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            if (notifier == null || output == null)
                return;

            if (output.PrintHeadOnly && output.HeadWorkspaceStatus != null)
            {
                notifier.NotifyMessage(GetHeadText(output.HeadWorkspaceStatus));
                return;
            }

            bool bNewHeader = printerParams != null && printerParams.NewHeader && output.WorkspaceConfiguration != null;
            if (bNewHeader)
            {
                WorkspaceConfiguration config = output.WorkspaceConfiguration;
                string line = string.Format("{0}{1}@{2}",
                    config.WorkingType, config.WorkingObject, config.Repository);

                if (output.HeadWorkspaceStatus != null && output.HeadWorkspaceStatus.ChangesetId >= 0 &&
                    !string.Equals(config.WorkingType, "cs:", StringComparison.Ordinal))
                {
                    line += string.Format(" (cs:{0} - head)", output.HeadWorkspaceStatus.ChangesetId);
                }

                notifier.NotifyMessage(line);
            }

            if (output.WorkspaceStatusList == null)
                return;

            // The new header stands for the first status (the loaded changeset); the selector follows it.
            foreach (object status in output.WorkspaceStatusList.Cast<object>().Skip(bNewHeader ? 1 : 0))
            {
                if (status != null)
                    notifier.NotifyMessage(status.ToString());
            }
        }

        static string GetHeadText(HeadWorkspaceStatus head)
        {
            if (head.ChangesetId < 0)
                return string.Format("sh:{0}@{1}", -head.ChangesetId, head.RepSpec);

            return string.Format("cs:{0}@{1}", head.ChangesetId, head.RepSpec);
        }
    }

    /// <summary>Prints the blank line between the header and the changes.</summary>
    public static class PrintSeparator
    {
        public static void Print(ICmdNotifier notifier)
        {
            if (notifier != null)
                notifier.NotifyMessage(string.Empty);
        }
    }

    /// <summary>Prints the name (and description) of a changelist before its changes.</summary>
    public static class PrintChangeListHeader
    {
        public static void Print(ChangeList changeList, ICmdNotifier notifier)
        {
            if (notifier == null || changeList == null || changeList.ChangeListInfo == null)
                return;

            ChangeListInfo info = changeList.ChangeListInfo;
            notifier.NotifyMessage(string.IsNullOrEmpty(info.Description)
                ? info.Name
                : string.Format("{0} ({1})", info.Name, info.Description));
        }
    }

    /// <summary>Prints the hint shown when a status search was big or slow.</summary>
    public static class PrintPerformanceThresholdInformation
    {
        public static void Print(
            PerformanceThreshold.StatusThreshold threshold,
            WorkspaceStatusResult statusResult,
            ICmdNotifier notifier)
        {
            if (notifier == null || threshold == PerformanceThreshold.StatusThreshold.None)
                return;

            int count = statusResult == null || statusResult.Changes == null ? 0 : statusResult.Changes.Count;

            notifier.NotifyMessage(string.Empty);
            notifier.NotifyMessage(threshold == PerformanceThreshold.StatusThreshold.TooManyChanges
                ? string.Format("The workspace has {0} pending changes; consider cloaking or ignoring the items you do not need to track.", count)
                : "Finding the pending changes took long; consider cloaking or ignoring the items you do not need to track.");
        }
    }

    /// <summary>The default status printer: header, separator and grouped changes.</summary>
    public class WorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        public WorkspaceStatusPrinter(
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            mWkPath = wkPath;
            mPrinterParams = printerParams ?? new WorkspaceStatusPrinterParams();
            mNotifier = notifier;
        }

        public void PrintOutput(WorkspaceStatusOutput output)
        {
            if (mNotifier == null || output == null)
                return;

            PrintStatusHeader.Print(output, mPrinterParams, mNotifier);

            if (output.StatusResult == null || output.StatusResult.Changes == null)
                return;

            if (output.PrintStatusAndChanges)
                PrintSeparator.Print(mNotifier);

            if (output.ChangeLists != null && output.ChangeLists.Count > 0)
            {
                foreach (ChangeList changeList in output.ChangeLists)
                {
                    PrintChangeListHeader.Print(changeList, mNotifier);
                    PrintChanges(changeList.Changes, output.ChangesMergeSearcher);
                }
                return;
            }

            PrintChanges(output.StatusResult.Changes, output.ChangesMergeSearcher);
        }

        void PrintChanges(IList<ChangeInfo> changes, ChangesMergesSearcher mergesSearcher)
        {
            foreach (IPrintablePendingChangesGroup group in
                CreatePendingChangesGroupsFromListOfChanges.Create(changes))
            {
                if (group.IsEmpty())
                    continue;

                if (mPrinterParams.HasToPrintHeadersInLegacyFormat)
                    mNotifier.NotifyMessage(group.GetGroupDescription());

                foreach (StatusChangeInfo info in StatusChangeInfoFromChangeInfos.GetList(
                    mWkPath, group.GetChanges(), mPrinterParams, mergesSearcher,
                    group.GetAllowedChangeTypesInThisGroup()))
                {
                    string path = string.IsNullOrEmpty(info.PrintableMovedPath) ? info.Path : info.PrintableMovedPath;
                    mNotifier.NotifyMessage(string.Format(" {0} {1}{2}", info.Type, path, info.MergesInfo));
                }

                if (mPrinterParams.HasToPrintHeadersInLegacyFormat)
                    mNotifier.NotifyMessage(string.Empty);
            }
        }

        readonly string mWkPath;
        readonly WorkspaceStatusPrinterParams mPrinterParams;
        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Short and long names of the change types.</summary>
    public static class WorkspaceStatusConstants
    {
        static readonly KeyValuePair<ChangeTypes, string[]>[] TYPES = new[]
        {
            Entry(ChangeTypes.Added, "AD", "Added"),
            Entry(ChangeTypes.CheckedOut, "CO", "Checked-out"),
            Entry(ChangeTypes.Changed, "CH", "Changed"),
            Entry(ChangeTypes.Copied, "CP", "Copied"),
            Entry(ChangeTypes.Replaced, "RP", "Replaced"),
            Entry(ChangeTypes.Deleted, "DE", "Deleted"),
            Entry(ChangeTypes.LocalDeleted, "LD", "Locally deleted"),
            Entry(ChangeTypes.Moved, "MV", "Moved"),
            Entry(ChangeTypes.LocalMoved, "LM", "Locally moved"),
            Entry(ChangeTypes.Private, "PR", "Private"),
            Entry(ChangeTypes.PrivateDeleted, "PD", "Private deleted"),
            Entry(ChangeTypes.Ignored, "IG", "Ignored"),
            Entry(ChangeTypes.HiddenChanged, "HC", "Hidden changed"),
            Entry(ChangeTypes.Cloaked, "CL", "Cloaked"),
            Entry(ChangeTypes.DeletedChangeset, "DC", "Deleted changeset"),
            Entry(ChangeTypes.ChangedInSubtree, "CS", "Changes in subtree"),
            Entry(ChangeTypes.MissingSymlink, "MS", "Missing symlink"),
        };

        static KeyValuePair<ChangeTypes, string[]> Entry(ChangeTypes type, string shortName, string longName)
        {
            return new KeyValuePair<ChangeTypes, string[]>(type, new[] { shortName, longName });
        }

        public const string TYPES_SEPARATOR = "+";

        public static string[] GetShortTypesArray(ChangeTypes types)
        {
            return TYPES.Where(t => (types & t.Key) != 0).Select(t => t.Value[0]).ToArray();
        }

        public static string GetShortTypesStr(ChangeTypes types)
        {
            return string.Join(TYPES_SEPARATOR, GetShortTypesArray(types));
        }

        public static string[] GetLongTypesArray(ChangeTypes types)
        {
            return TYPES.Where(t => (types & t.Key) != 0).Select(t => t.Value[1]).ToArray();
        }

        public static string GetLongTypesStr(ChangeTypes types)
        {
            return string.Join(" " + TYPES_SEPARATOR + " ", GetLongTypesArray(types));
        }
    }

}
