// Stand-in for the vendor's client library: the log and ls command implementations.
namespace Codice.Client.BaseCommands.Log
{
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
            throw new NotImplementedException();
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.Ls
{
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
            throw new NotImplementedException();
        }

        public TreeContent LsFromSelector(string selector, string cmPath, bool bRecursive)
        {
            throw new NotImplementedException();
        }

        /// <summary>path comes back as the full workspace path that was listed.</summary>
        public WorkspaceTreeNode LsFromWorkspace(WorkspaceInfo wkInfo, ref string path, bool bRecursive)
        {
            throw new NotImplementedException();
        }

        public TreeContent LsFromWorkspaceSelector(
            WorkspaceInfo wkInfo, string path, bool bRecursive, out string fullWorkspacePath)
        {
            fullWorkspacePath = null;
            throw new NotImplementedException();
        }

        readonly ICmdNotifier mNotifier;
    }
}
