// Stand-in for the vendor's client library: helpers around merges used by other commands (ignore filters, comparison methods, history entries, incoming changes, checkin conflicts).
using System.IO;
using Codice.Client.Commands.Tree;

namespace Codice.Client.BaseCommands
{
    public enum FilterMode
    {
        Workspace = 0,
        Server = 1
    }

    public enum FilterTypes
    {
        CmIgnore = 0
    }

    /// <summary>
    /// Adds and removes patterns in a filter file. Workspace mode writes the file at the
    /// workspace root (ignore.conf for CmIgnore), one pattern a line.
    /// </summary>
    public static class FilterWriter
    {
        public static void AddPatterns(
            string[] patterns, FilterTypes type, FilterMode mode, WorkspaceInfo wkInfo)
        {
            string file = GetFilterFile(type, mode, wkInfo);

            List<string> lines = ReadLines(file);
            bool bChanged = false;

            foreach (string pattern in patterns ?? new string[0])
            {
                if (string.IsNullOrWhiteSpace(pattern) || lines.Contains(pattern))
                    continue;

                lines.Add(pattern);
                bChanged = true;
            }

            if (bChanged)
                WriteLines(file, lines);
        }

        public static void RemovePatterns(
            string[] patterns, FilterTypes type, FilterMode mode, WorkspaceInfo wkInfo)
        {
            string file = GetFilterFile(type, mode, wkInfo);

            if (!File.Exists(file))
                return;

            List<string> lines = ReadLines(file);
            HashSet<string> toRemove = new HashSet<string>(patterns ?? new string[0]);

            int removed = lines.RemoveAll(line => toRemove.Contains(line));

            if (removed > 0)
                WriteLines(file, lines);
        }

        static string GetFilterFile(FilterTypes type, FilterMode mode, WorkspaceInfo wkInfo)
        {
            // The patterns of every workspace live in the client's configuration folder.
            if (mode != FilterMode.Workspace)
                return ConfigFileLocation.GetConfigFilePathWithFallback(null, GetFileName(type));

            if (wkInfo == null)
                throw new ArgumentNullException("wkInfo");

            return Path.Combine(wkInfo.ClientPath, GetFileName(type));
        }

        static string GetFileName(FilterTypes type)
        {
            switch (type)
            {
                case FilterTypes.CmIgnore:
                default:
                    return "ignore.conf";
            }
        }

        static List<string> ReadLines(string file)
        {
            if (!File.Exists(file))
                return new List<string>();

            return File.ReadAllLines(file).ToList();
        }

        static void WriteLines(string file, List<string> lines)
        {
            File.WriteAllLines(file, lines);
        }
    }

    /// <summary>What the dependencies of a set of changes are calculated for.</summary>
    public enum DependenciesOperation
    {
        None = 0,
        Undo = 1
    }

    /// <summary>A merge entry of a branch history: base, source, destination and kind of merge.</summary>
    public class MergeHistoryEntry : BranchHistoryEntry
    {
        public ChangesetInfo BaseChangeset { get; set; }

        public ChangesetInfo Destination { get; set; }

        public MergeChangeType MergeType { get; set; }
    }

    /// <summary>A branch that still has to be merged for a path (branch showmerges).</summary>
    public class MergeNeededBranchResult
    {
        public BranchInfo Branch { get; set; }

        public RepId RepId { get; set; }

        public string RepName { get; set; }

        public string RepServer { get; set; }
    }

    /// <summary>Prints the changeset or shelve created by a checkin.</summary>
    public static class PrintCreatedChangesetOrShelve
    {
        public static void Print(
            CheckinTree checkinTree,
            BaseCommandsLocalization.Name messageKey,
            string rawTag,
            Func<CheckinTree, string> getSpec,
            bool bMachineReadable,
            ICmdNotifier notifier)
        {
            if (checkinTree == null || notifier == null)
                return;

            string spec = getSpec(checkinTree);

            if (bMachineReadable)
            {
                notifier.NotifyRawMessage(spec, rawTag, spec);
                return;
            }

            notifier.NotifyRawMessage(
                string.Format(BaseCommandsLocalization.GetString(messageKey), spec),
                rawTag, spec);
        }
    }

}

namespace Codice.CM.Client.Differences
{
    public enum ComparisonMethodTypes
    {
        RecognizeAll = 0,
        IgnoreEol = 1,
        IgnoreWhitespaces = 2,
        IgnoreEolAndWhitespaces = 3
    }

    public static class ComparisonMethod
    {
        /// <summary>
        /// Reads "recognizeall", "ignoreeol", "ignorewhitespaces" or "ignoreeolandwhitespaces"
        /// (any case, '-', '_' and spaces ignored); false and RecognizeAll otherwise.
        /// </summary>
        public static bool TryGetTypeFromString(string text, out ComparisonMethodTypes type)
        {
            type = ComparisonMethodTypes.RecognizeAll;

            if (string.IsNullOrWhiteSpace(text))
                return false;

            string normalized = new string(text.Where(c => c != '-' && c != '_' && c != ' ').ToArray())
                .ToLowerInvariant();

            foreach (ComparisonMethodTypes value in Enum.GetValues(typeof(ComparisonMethodTypes)))
            {
                if (value.ToString().ToLowerInvariant() == normalized)
                {
                    type = value;
                    return true;
                }
            }

            return false;
        }

        public static string GetString(ComparisonMethodTypes type)
        {
            return type.ToString();
        }
    }
}

namespace Codice.Client.BaseCommands.Differences
{
}

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    /// <summary>Local changes of the workspace applied to the merge calculation and afterwards.</summary>
    public static class ApplyWorkspaceLocalChanges
    {
        public class ResultForFindMerge
        {
            public TreeChangedNode ChangedTree { get; set; }

            public List<ChangeInfo> AppliedChanges { get; set; } = new List<ChangeInfo>();
        }

        public static ResultForFindMerge ApplyInMemoryForFindMerge(
            WorkspaceInfo wkInfo, MovedMatchingOptions movedMatchingOptions)
        {
            return new ResultForFindMerge
            {
                ChangedTree = new WorkspaceTreeHandler().GetChangesTree(wkInfo),
                AppliedChanges = new PendingWorkspace(wkInfo).GetChanges(WorkspaceLoader.LOCAL_CHANGES),
            };
        }

        /// <summary>The locally changed files keep their content as checkouts, so the merge and the load after it keep them.</summary>
        public static void ApplyForProcessMerge(
            WorkspaceInfo wkInfo, List<ChangeInfo> changes, MovedMatchingOptions movedMatchingOptions)
        {
            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            foreach (ChangeInfo change in changes.Where(c => c.Is(ChangeTypes.Changed)))
                wk.Checkout(change.Path);
            wk.Save();
        }
    }

    public static class CalculateLocalChangesInvolvedInMerge
    {
        public static List<ChangeInfo> Calculate(List<ChangeInfo> appliedChanges, MergeResult mergeResult)
        {
            if (appliedChanges == null || appliedChanges.Count == 0)
                return new List<ChangeInfo>();

            MergeTreeResult r = mergeResult.ResultConflicts;
            HashSet<long> itemIds = new HashSet<long>(r.FileConflicts.Concat(r.FilesModifiedOnSource).Select(f => f.Dst.ItemId)
                .Concat(r.DeletesToApply.Select(d => d.ItemId)));
            return appliedChanges.Where(c => c.RevInfo != null && itemIds.Contains(c.RevInfo.ItemId)).ToList();
        }
    }
}

namespace Codice.Client.BaseCommands.Filters
{
    public static class CheckCloakedChanges
    {
        /// <summary>Throws when a cloaked item of the workspace has pending changes.</summary>
        public static void Check(WorkspaceInfo wkInfo)
        {
            WkCloakedFilesFilter filter = WkCloakedFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true);
            ChangeInfo cloaked = new PendingWorkspace(wkInfo).GetChanges(WorkspaceLoader.LOCAL_CHANGES)
                .FirstOrDefault(c => filter.IsCloaked(c.Path));
            if (cloaked != null)
                throw new CmClientException("CLOAKED_ITEM_WITH_CHANGES", cloaked.Path);
        }
    }
}

namespace Codice.Client.BaseCommands.Checkin.Errors
{
    /// <summary>A checkin found items changed on the server since they were loaded.</summary>
    public class CheckinConflictsException : Exception
    {
        public CheckinConflictsException(string message) : base(message)
        {
        }

        public CheckinConflictsException(string message, IList<string> conflictPaths) : base(message)
        {
            ConflictPaths = conflictPaths == null ? new List<string>() : new List<string>(conflictPaths);
        }

        public List<string> ConflictPaths { get; private set; } = new List<string>();
    }

    public static class SolveCheckinConflicts
    {
        /// <summary>Tells the user which items are in conflict and how to go on (update and merge).</summary>
        public static void Solve(ICmdNotifier notifier, WorkspaceInfo wkInfo, CheckinConflictsException ex)
        {
            if (notifier == null || ex == null)
                return;

            notifier.NotifyError(ex.Message);

            foreach (string path in ex.ConflictPaths)
                notifier.NotifyError(path);
        }
    }
}

namespace Codice.Client.BaseCommands.Irep
{
    public static class GetParentBranchCommonAncestor
    {
        /// <summary>The common ancestor of a branch and its parent branch; false when there is none.</summary>
        public static bool TryGet(
            RepositoryInfo repInfo,
            BranchInfo branchInfo,
            IItemHandler itemHandler,
            IBranchHandler branchHandler,
            out long changesetId)
        {
            changesetId = -1;
            Codice.Client.Common.Store.RepositoryState state = Codice.Client.Common.Store.RepositoryState.Of(repInfo);
            BranchInfo branch = state.Branches.FirstOrDefault(b => b.Id == branchInfo.Id);
            BranchInfo parent = branch == null ? null : state.Branches.FirstOrDefault(b => b.Id == branch.ParentBranch);
            if (parent == null)
                return false;

            HashSet<long> parentAncestors = state.GetAncestors(parent.Changeset);
            List<long> common = state.GetAncestors(branch.Changeset).Where(parentAncestors.Contains).ToList();
            if (common.Count == 0)
                return false;

            changesetId = common.Max();
            return true;
        }
    }
}

namespace Codice.Client.Common.Mount
{
    /// <summary>Switch the workspace to a shelve (its number given as text).</summary>
    public class SwitchToShelveSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToShelveSelectorEntry(RepositoryInfo repInfo, string shelveId)
        {
            RepInfo = repInfo;
            ShelveId = shelveId;
        }

        public RepositoryInfo RepInfo { get; private set; }

        public string ShelveId { get; private set; }
    }
}
