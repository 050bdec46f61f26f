// Stand-in for the vendor's client library: the log and ls command implementations.
namespace Codice.Client.BaseCommands.Log
{
    using Codice.Client.Common.Store;
    using DiffNodeStatus = Codice.CM.Common.Merge.Difference.DiffNodeStatus;

    /// <summary>What a log lists.</summary>
    [Flags]
    public enum LogOptions
    {
        None = 0,
        /// <summary>List the changesets of every branch in the range.</summary>
        Branch = 1 << 0,
        /// <summary>Walk the changeset tree (parents) instead of a bounded range.</summary>
        Tree = 1 << 1,
        /// <summary>Only the changeset data, without the changed items.</summary>
        OnlyData = 1 << 2,
        /// <summary>List the ancestors of the upper bound.</summary>
        Ancestors = 1 << 3
    }

    /// <summary>Lists changesets with their changes.</summary>
    public class LogCmdImpl
    {
        public LogCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>fromCs and toCs may be null ("no bound").</summary>
        public List<LogChangesetInfo> GetLog(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            RepositoryState state = RepositoryState.Of(repInfo);
            IEnumerable<ChangesetState> csets;

            if ((options & (LogOptions.Tree | LogOptions.Ancestors)) != 0 && toCs != null)
                csets = GetAncestors(state, toCs.ChangesetId, fromCs);
            else if (toCs == null && fromCs == null)
                csets = state.Changesets;
            else
                csets = state.Changesets.Where(c =>
                    (toCs == null || c.ChangesetId <= toCs.ChangesetId) &&
                    (fromCs == null ? toCs == null || c.ChangesetId == toCs.ChangesetId : c.ChangesetId > fromCs.ChangesetId) &&
                    ((options & LogOptions.Branch) != 0 || toCs == null || c.BranchId == toCs.BranchId));

            return csets.OrderBy(c => c.ChangesetId).Select(c => new LogChangesetInfo
            {
                ChangesetId = c.ChangesetId,
                ObjId = c.Id,
                GUID = c.GUID,
                Branch = GetBranchName(state, c.BranchId),
                Date = c.LocalTimeStamp,
                Owner = state.GetOwnerName(c.Owner),
                Comment = c.Comment,
                Changes = (options & LogOptions.OnlyData) != 0 ? new List<LogChangeInfo>() : GetChanges(state, c),
            }).ToList();
        }

        static IEnumerable<ChangesetState> GetAncestors(RepositoryState state, long changesetId, ChangesetInfo fromCs)
        {
            for (ChangesetState cset = state.FindChangeset(changesetId);
                cset != null && (fromCs == null || cset.ChangesetId > fromCs.ChangesetId);
                cset = state.FindChangeset(cset.ParentId))
                yield return cset;
        }

        /// <summary>The items whose revision differs from the parent changeset's, matched by item id.</summary>
        static List<LogChangeInfo> GetChanges(RepositoryState state, ChangesetState cset)
        {
            ChangesetState parent = state.FindChangeset(cset.ParentId);
            Dictionary<long, TreeNodePath> before = parent == null ? new Dictionary<long, TreeNodePath>() :
                state.Walk(parent.Tree, "/").Skip(1).ToDictionary(n => n.Node.RevInfo.ItemId);
            Dictionary<long, TreeNodePath> after = state.Walk(cset.Tree, "/").Skip(1).ToDictionary(n => n.Node.RevInfo.ItemId);
            List<LogChangeInfo> result = new List<LogChangeInfo>();

            foreach (TreeNodePath node in after.Values)
            {
                TreeNodePath old;
                if (!before.TryGetValue(node.Node.RevInfo.ItemId, out old))
                    result.Add(ToChange(state, DiffNodeStatus.Added, node, null));
                else if (old.Path != node.Path)
                    result.Add(ToChange(state, DiffNodeStatus.Modified, node, old));
                else if (old.Node.RevInfo.Id != node.Node.RevInfo.Id)
                    result.Add(ToChange(state, DiffNodeStatus.Changed, node, old));
            }

            foreach (TreeNodePath node in before.Values.Where(n => !after.ContainsKey(n.Node.RevInfo.ItemId)))
                result.Add(ToChange(state, DiffNodeStatus.Deleted, node, node));

            return result;
        }

        static LogChangeInfo ToChange(RepositoryState state, DiffNodeStatus type, TreeNodePath node, TreeNodePath old)
        {
            RevisionInfo rev = node.Node.RevInfo;

            return new LogChangeInfo
            {
                Type = type,
                Branch = GetBranchName(state, rev.BranchId),
                RevNo = rev.Changeset,
                Owner = state.GetOwnerName(rev.Owner),
                Date = rev.LocalTimeStamp,
                RevId = rev.Id,
                ParentRevId = old == null ? -1 : old.Node.RevInfo.Id,
                SrcCmPath = old == null ? null : old.Path,
                DstCmPath = node.Path,
            };
        }

        static string GetBranchName(RepositoryState state, long branchId)
        {
            return state.Branches.Where(b => b.Id == branchId).Select(b => b.Name).FirstOrDefault();
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.Ls
{
    using Codice.Client.Common.Store;

    /// <summary>Lists the trees of workspaces, selectors and changesets.</summary>
    public class LsCmdImpl
    {
        public LsCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public TreeContent LsFromChangeset(
            RepositoryInfo repInfo, long changesetId, string cmPath, bool bRecursive)
        {
            ChangesetState cset = RepositoryState.Of(repInfo).FindChangeset(changesetId);
            if (cset == null)
                throw new CmException("CS_NOT_FOUND", changesetId);
            return new TreeContent(Revisions.CopyTree(cset.Tree, cmPath, bRecursive), repInfo);
        }

        public TreeContent LsFromSelector(string selector, string cmPath, bool bRecursive)
        {
            return Revisions.GetSelectorContent(selector, cmPath, bRecursive);
        }

        /// <summary>path comes back as the full workspace path that was listed.</summary>
        public WorkspaceTreeNode LsFromWorkspace(WorkspaceInfo wkInfo, ref string path, bool bRecursive)
        {
            path = System.IO.Path.GetFullPath(path);
            WorkspaceTreeNode result = Revisions.GetWorkspaceNode(wkInfo, path, bRecursive, true);
            if (result == null)
                throw new CmException("CMD_ITEM_DOES_NOT_EXIST", path);
            return result;
        }

        public TreeContent LsFromWorkspaceSelector(
            WorkspaceInfo wkInfo, string path, bool bRecursive, out string fullWorkspacePath)
        {
            fullWorkspacePath = System.IO.Path.GetFullPath(path);
            return Revisions.GetSelectorContent(new SelectorHandler().GetSelectorText(wkInfo),
                new PendingWorkspace(wkInfo).ToCmPath(fullWorkspacePath), bRecursive);
        }

        readonly ICmdNotifier mNotifier;
    }
}
