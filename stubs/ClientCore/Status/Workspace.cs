// Stand-in for the vendor's client library: workspace tree nodes and handlers, status/find/undo command implementations, transactions, working-branch resolvers and cloaked filters.
namespace Codice.Client.Commands
{
    /// <summary>Progress of a per-item operation (e.g. undo).</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs() { }

        public ProgressEventArgs(string progressText)
        {
            ProgressText = progressText;
        }

        public string ProgressText { get; set; }
    }

    /// <summary>Receives the progress of a per-item operation.</summary>
    public interface IProgressNotifier
    {
        void SetProgressTotalWork(int totalElements);
        void SetProgressElement(ProgressEventArgs e);
        void NotifyProgress();
    }

    /// <summary>Reads the workspace trees (loaded items and pending changes) of the workspaces.</summary>
    public interface IWorkspaceTreeHandler
    {
        WorkspaceTreeNode GetWorkspaceTree(string path);
        WorkspaceTreeNode GetWorkspaceTree(WorkspaceInfo wkInfo, string path, bool bRecursive);
        WorkspaceTreeNode WkGetWorkspaceTreeNode(string path);
        RepositoryInfo GetRepositoryFromPath(string path);
        TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo);
        long GetLoadedChangeset(WorkspaceInfo wkInfo, MountPointWithPath mount);
        string[] GetItemLastPath(RepositoryInfo repInfo, WorkspaceInfo wkInfo, long[] itemIds);
        bool IsGameUIWorkspace(WorkspaceInfo wkInfo);
    }

    /// <summary>Picks the one workspace that holds every given path.</summary>
    public static class SingleWorkspaceChecker
    {
        public static WorkspaceInfo Check(IList<string> paths, string commandName)
        {
            WorkspaceInfo result = null;
            foreach (string path in paths)
            {
                WorkspaceInfo wkInfo = Codice.Client.Common.Store.WorkspaceStore.FindByPath(path);
                if (wkInfo == null)
                    throw new CmException("ISNOT_WK", path);
                if (result != null && !result.Equals(wkInfo))
                    throw new CmException("PATHS_IN_SEVERAL_WKS", commandName);
                result = wkInfo;
            }
            return result;
        }
    }
}

namespace Codice.Client.Commands.WkTree
{
    /// <summary>A node of a workspace tree: an item loaded in the workspace.</summary>
    public class WorkspaceTreeNode
    {
        public WorkspaceTreeNode() { }

        public WorkspaceTreeNode(string name, RevisionInfo revInfo, RepositorySpec repSpec)
        {
            Name = name;
            RevInfo = revInfo;
            RepSpec = repSpec;
        }

        public string Name { get; set; }

        public RevisionInfo RevInfo { get; set; }

        public RepositorySpec RepSpec { get; set; }

        public List<WorkspaceTreeNode> Children { get; set; }

        public WorkspaceTreeNode Parent { get; set; }

        public bool HasChildren
        {
            get { return Children != null && Children.Count > 0; }
        }

        public int ChildrenCount
        {
            get { return Children == null ? 0 : Children.Count; }
        }

        public bool IsDirectory
        {
            get { return RevInfo != null && RevInfo.Type == EnumRevisionType.Directory; }
        }

        public void AddChild(WorkspaceTreeNode child)
        {
            if (Children == null)
                Children = new List<WorkspaceTreeNode>();

            child.Parent = this;
            Children.Add(child);
        }

        public WorkspaceTreeNode GetChild(string name)
        {
            if (Children == null)
                return null;

            return Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.Ordinal));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A tree added by an add operation, with the path of its root.</summary>
    public class AddWorkspaceTreeNode
    {
        public AddWorkspaceTreeNode() { }

        public AddWorkspaceTreeNode(string rootPath, WorkspaceTreeNode node)
        {
            RootPath = rootPath;
            Node = node;
        }

        public string RootPath { get; set; }

        public WorkspaceTreeNode Node { get; set; }
    }

    /// <summary>An item found changed by findchanged.</summary>
    public class ChangedItem
    {
        public ChangedItem() { }

        public ChangedItem(string path, WorkspaceTreeNode wkNode)
        {
            Path = path;
            WkNode = wkNode;
        }

        public string Path { get; set; }

        public WorkspaceTreeNode WkNode { get; set; }
    }
}

namespace Codice.CM.Common
{
    /// <summary>How moved items are matched (deleted + added with similar content).</summary>
    public class MovedMatchingOptions
    {
        /// <summary>Fraction of the content that may change and still count as a move (0.2 = 20%).</summary>
        public double AllowedChangesPerUnit = 0.2;
        public bool bTxtMatchingOnlySameExtension;
        public bool bBinMatchingOnlySameExtension = true;
        public bool bIgnoreEolAndWhitespaces;
    }

    /// <summary>A checked-out revision found by findcheckouts.</summary>
    public class RevisionCheckoutInfo
    {
        public string wkPath;
        public RevisionInfo revInfo;
        public WorkspaceInfo wkInfo;
        public BranchInfo brInfo;
    }
}

namespace Codice.CM.WorkspaceServer
{
    /// <summary>Locks a workspace and runs metadata changes in one transaction.</summary>
    public interface ITransactionManager
    {
        void LockWorkspace(WorkspaceInfo wkInfo, LockingOperationType operation);
        void UnlockWorkspace(WorkspaceInfo wkInfo);
        void CreateMainWorkspaceTransaction(WorkspaceInfo wkInfo, LockingOperationType operation);
        void CommitMainWorkspaceTransaction(WorkspaceInfo wkInfo);
        void RollbackMainWorkspaceTransaction(WorkspaceInfo wkInfo);
    }

    public partial class TransactionManager : ITransactionManager
    {
        public static ITransactionManager Get()
        {
            return mInstance;
        }

        static readonly TransactionManager mInstance = new TransactionManager();
    }

    /// <summary>Tells which branch a workspace works on.</summary>
    public interface IWorkingBranchIdResolver
    {
        /// <summary>Id of the working branch, or -1 when there is none.</summary>
        long GetWorkingBranchId(WorkspaceInfo wkInfo);
    }

    /// <summary>Resolver for operations that must not depend on a working branch.</summary>
    public class WorkingWithoutBranchResolver : IWorkingBranchIdResolver
    {
        public long GetWorkingBranchId(WorkspaceInfo wkInfo)
        {
            return -1;
        }
    }

    /// <summary>Per-workspace override of the working-branch resolver.</summary>
    public static class WorkingBranchResolverProvider
    {
        /// <summary>Sets the resolver of the workspace; returns the one it replaces (null for the default).</summary>
        public static IWorkingBranchIdResolver SetCustomWorkingBranchResolver(
            WorkspaceInfo wkInfo, IWorkingBranchIdResolver resolver)
        {
            string key = GetKey(wkInfo);
            lock (mResolvers)
            {
                IWorkingBranchIdResolver previous;
                mResolvers.TryGetValue(key, out previous);
                mResolvers[key] = resolver;
                return previous;
            }
        }

        public static void RestoreCustomWorkingBranchResolver(
            WorkspaceInfo wkInfo, IWorkingBranchIdResolver previousResolver)
        {
            string key = GetKey(wkInfo);
            lock (mResolvers)
            {
                if (previousResolver == null)
                    mResolvers.Remove(key);
                else
                    mResolvers[key] = previousResolver;
            }
        }

        static string GetKey(WorkspaceInfo wkInfo)
        {
            return wkInfo == null ? string.Empty : (wkInfo.ClientPath ?? wkInfo.Name ?? string.Empty);
        }

        static readonly Dictionary<string, IWorkingBranchIdResolver> mResolvers =
            new Dictionary<string, IWorkingBranchIdResolver>();
    }

    /// <summary>The workspace tree handler of the stand-in.</summary>
    public partial class WorkspaceTreeHandler : IWorkspaceTreeHandler, IWorkspaceMountFinder
    {
        public static WorkspaceTreeHandler Get()
        {
            return mInstance;
        }

        /// <summary>The repository the workspace that holds path loads; null outside a workspace.</summary>
        public RepositoryInfo GetRepositoryFromPath(string path)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(path);
            return wkInfo == null ? null : WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo));
        }

        public long GetLoadedChangeset(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            if (mount != null && mount.MountPath != MountPointWithPath.ROOT_PATH)
                return GetMountPointForRep.GetXlink(wkInfo, mount.MountPath).ChangesetId;
            return WorkspaceStore.Load(wkInfo).ChangesetId;
        }

        /// <summary>The path of each item in the newest changeset that holds it; null for an unknown item.</summary>
        public string[] GetItemLastPath(RepositoryInfo repInfo, WorkspaceInfo wkInfo, long[] itemIds)
        {
            List<ChangesetState> changesets = Codice.Client.Common.Store.RepositoryState.Of(repInfo).Changesets
                .OrderByDescending(c => c.ChangesetId).ToList();
            return itemIds.Select(id => changesets
                .Select(c => Codice.Client.Common.Store.RepositoryState.FindItem(c.Tree, id))
                .Where(n => n != null).Select(n => n.Path).FirstOrDefault()).ToArray();
        }

        static readonly WorkspaceTreeHandler mInstance = new WorkspaceTreeHandler();
    }
}

namespace Codice.Client.BaseCommands
{
    using System.Diagnostics;
    using Codice.Client.Commands.WkTree;

    /// <summary>Finds the mount point (repository and path) a workspace path belongs to.</summary>
    public interface IWorkspaceMountFinder
    {
        MountPointWithPath GetMountPointFromPath(string path);
    }

    /// <summary>The branch a workspace (mount) works on.</summary>
    public static partial class WorkingBranchCalculator
    {
    }

    /// <summary>Tells whether the changeset the workspace is on was deleted.</summary>
    public static partial class IsWorkspaceChangesetDeleted
    {
    }

    /// <summary>Progress of a long server-side calculation (can be canceled).</summary>
    public class ProgressStatus
    {
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    /// <summary>The default moved-matching options: 20% change allowed, binaries with the same extension.</summary>
    public static class DefaultMovedMatchingOptions
    {
        public static MovedMatchingOptions Build()
        {
            return new MovedMatchingOptions
            {
                AllowedChangesPerUnit = 0.2,
                bTxtMatchingOnlySameExtension = false,
                bBinMatchingOnlySameExtension = true,
                bIgnoreEolAndWhitespaces = false,
            };
        }
    }

    /// <summary>Gives the cloaked rules of a workspace to the merge.</summary>
    public interface ICloakedRulesLoader
    {
    }

    public class CloakedRulesLoader : ICloakedRulesLoader
    {
        public CloakedRulesLoader(GlobalConfig globalConfig, string wkPath, bool bIncludeGlobalRules)
        {
        }
    }

    /// <summary>Tells whether a path is cloaked (by the rules of its workspace and the global ones).</summary>
    public partial class CloakedFilesFilter
    {
        public CloakedFilesFilter(GlobalConfig globalConfig, bool bIncludeGlobalRules)
        {
            mGlobalConfig = globalConfig;
            mbIncludeGlobalRules = bIncludeGlobalRules;
        }

        readonly GlobalConfig mGlobalConfig;
        readonly bool mbIncludeGlobalRules;
    }

    /// <summary>Workspace status: header, pending changes, pending merge links.</summary>
    public partial class WorkspaceStatusCmdImpl
    {
        public WorkspaceStatusCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public ChangesMergesSearcher GetChangesMergesSeacher(
            Codice.CM.WorkspaceServer.DataStore.Merge.IChangedItemsMergesFinder finder)
        {
            return new ChangesMergesSearcher(finder);
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Time spent by the steps of a getstatus run (milliseconds).</summary>
    public class GetStatusTimer
    {
        public long beforeRecurseTime;
        public long fsNodesTime;
        public long getWorkspaceInfoTime;
        public long getWorkspaceTreeTime;
        public long isSameFileCheck;
        public long pathResolverTime;
        public long pathCombineTime;
        public long checkChangedTime;
        public long checkExcludedTime;
        public long displayObjectsTime;
        public long printMethodTime;
        public long getStatusRecursive;

        public GetStatusTimer()
        {
            mWatch.Start();
        }

        public void Stop()
        {
            mWatch.Stop();
        }

        public long GetTotalTime()
        {
            return mWatch.ElapsedMilliseconds;
        }

        readonly Stopwatch mWatch = new Stopwatch();
    }

    /// <summary>getstatus: the status of items (displayed through the notifier).</summary>
    public partial class GetStatusCmdImpl
    {
        public GetStatusCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public GetStatusTimer GetStatistics()
        {
            return mTimer;
        }

        readonly ICmdNotifier mNotifier;
        readonly GetStatusTimer mTimer = new GetStatusTimer();
    }

    /// <summary>findchanged: displays a ChangedItem for each changed item.</summary>
    public partial class FindChangedCmdImpl
    {
        public FindChangedCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>findcheckouts: displays { RepositoryInfo, RevisionCheckoutInfo } for each checkout.</summary>
    public partial class FindCheckedoutCmdImpl
    {
        public FindCheckedoutCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>findprivate: prints the private items below a directory.</summary>
    public partial class FindPrivateCmdImpl
    {
        public FindPrivateCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>uncounchanged: undoes the checkouts of unchanged items.</summary>
    public partial class UncoUnchangedCmdImpl
    {
        public UncoUnchangedCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>undochange: reverts the changes of the given paths.</summary>
    public partial class UndoChangeCmdImpl
    {
        public UndoChangeCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>undocheckout: undoes the pending changes of paths.</summary>
    public partial class UndoCheckoutCmdImpl
    {
        public UndoCheckoutCmdImpl(WorkspaceInfo wkInfo, ICmdNotifier notifier, IProgressNotifier progressNotifier)
        {
            mWkInfo = wkInfo;
            mNotifier = notifier;
            mProgressNotifier = progressNotifier;
        }

        public static bool IsFlagEnabled(UndoCheckoutModifiers flags, UndoCheckoutModifiers flag)
        {
            return (flags & flag) == flag;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly ICmdNotifier mNotifier;
        readonly IProgressNotifier mProgressNotifier;
    }

    /// <summary>wktreenodestatus: the status of an item of the workspace tree.</summary>
    public partial class WkTreeNodeStatusCmdImpl
    {
        public WkTreeNodeStatusCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.UndoCmdImpl
{
    /// <summary>Options of undo (which paths and which kinds of changes).</summary>
    public class UndoOptions
    {
        public WorkspaceInfo wkInfo;
        public List<string> Items = new List<string>();
        public List<string> Directories = new List<string>();
        public bool IsRecursive;
        public bool DirOnly;
        public bool Symlink;
        public bool GetPaths;
        public bool OnlyCheckedOut;
        public bool OnlyUnchanged;
        public bool IsSilent;
        public bool IsMachineReadable;
        public bool HandleDeletedChangeset;
        public UndoFlags Flags = UndoFlags.All;
        public string StartLineSeparator;
        public string EndLineSeparator;
        public string FieldSeparator;
    }

    /// <summary>undo: reverts pending changes.</summary>
    public partial class UndoCmdImpl
    {
        public UndoCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.Commands.Filter
{
    /// <summary>Cloaked filter of one workspace.</summary>
    public class WkCloakedFilesFilter
    {
        WkCloakedFilesFilter(GlobalConfig globalConfig, string wkPath, bool bIncludeGlobalRules)
        {
            mGlobalConfig = globalConfig;
            mWkPath = wkPath;
            mbIncludeGlobalRules = bIncludeGlobalRules;
        }

        public static WkCloakedFilesFilter CreateForWorkspace(
            GlobalConfig globalConfig, string wkPath, bool bIncludeGlobalRules)
        {
            return new WkCloakedFilesFilter(globalConfig, wkPath, bIncludeGlobalRules);
        }

        /// <summary>
        /// By the workspace's cloaked.conf: a rule starting with "/" cloaks that path and below,
        /// another rule cloaks the items of that name.
        /// </summary>
        public bool IsCloaked(string path)
        {
            string file = System.IO.Path.Combine(mWkPath, "cloaked.conf");
            string cmPath = WorkspacePath.ClientToCM(path, mWkPath);
            if (cmPath == null || !System.IO.File.Exists(file))
                return false;

            return System.IO.File.ReadAllLines(file).Select(l => l.Trim()).Any(rule => rule.Length > 0 &&
                (rule.StartsWith("/") ? PendingWorkspace.IsSameOrUnder(cmPath, rule.TrimEnd('/'))
                    : cmPath.Split('/').Contains(rule)));
        }

        readonly GlobalConfig mGlobalConfig;
        readonly string mWkPath;
        readonly bool mbIncludeGlobalRules;
    }

}
