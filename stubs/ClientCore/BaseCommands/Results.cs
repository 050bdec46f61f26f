// Stand-in for the vendor's client library: options, modifiers and results of the workspace operations.
namespace Codice.Client.Commands
{
    /// <summary>An item an operation skipped, with the reason.</summary>
    public class ItemError
    {
        public ItemError() { }

        public ItemError(string path, Exception error)
        {
            Path = path;
            Error = error;
        }

        public string Path { get; set; }
        public Exception Error { get; set; }

        public override string ToString()
        {
            return Error == null ? Path : string.Format("{0}: {1}", Path, Error.Message);
        }
    }

    /// <summary>What an operation that runs before/after triggers did.</summary>
    public class WkTriggerResult
    {
        /// <summary>True when an after-trigger failed; AfterTriggerException holds its error.</summary>
        public bool HasTriggerFailed
        {
            get { return AfterTriggerException != null; }
        }

        public Exception AfterTriggerException { get; set; }

        /// <summary>The workspace nodes the operation touched.</summary>
        public List<WorkspaceTreeNode> WkNodes { get; set; } = new List<WorkspaceTreeNode>();
    }

    /// <summary>What a checkout did: the checked-out nodes and the items it skipped.</summary>
    public class WkCheckoutResult : WkTriggerResult
    {
        public List<ItemError> SkippedErrors { get; set; } = new List<ItemError>();
    }

    /// <summary>What an add did: the added trees and the items it skipped.</summary>
    public class WkAddResult
    {
        public bool HasTriggerFailed
        {
            get { return AfterTriggerException != null; }
        }

        public Exception AfterTriggerException { get; set; }

        /// <summary>One entry per added subtree, with the path of its root.</summary>
        public List<AddWorkspaceTreeNode> AddWkTreeNode { get; set; } = new List<AddWorkspaceTreeNode>();

        public List<ItemError> SkippedErrors { get; set; } = new List<ItemError>();
    }

    [Flags]
    public enum CheckoutModifiers
    {
        None = 0,
        SymLink = 1 << 0,
        IgnoreFailed = 1 << 1
    }

    [Flags]
    public enum MoveModifiers
    {
        None = 0,
        /// <summary>The source must be a controlled item.</summary>
        Controlled = 1 << 0,
        /// <summary>Check out the parents that the move changes when they are not checked out.</summary>
        TryAutoCheckout = 1 << 1,
        /// <summary>Move even when the destination exists.</summary>
        Force = 1 << 2
    }

    [Flags]
    public enum DeleteModifiers
    {
        None = 0,
        /// <summary>Delete even when the item or its parent is not checked out.</summary>
        Force = 1 << 0,
        /// <summary>Leave the item on disk (as a private item).</summary>
        KeepOnDisk = 1 << 1
    }
}

namespace Codice.CM.Common
{
    /// <summary>How an add runs.</summary>
    public class AddOptions
    {
        public bool Recurse { get; set; }
        public bool AddPrivateParents { get; set; }
        public bool CheckoutParent { get; set; }
        public bool NeedCheckPlatformPath { get; set; }
        public bool IgnoreFailed { get; set; }
        public bool SkipFileTypeContentCheck { get; set; }
        public bool SearchForPrivatePaths { get; set; }
        public bool SkipIgnored { get; set; }
        /// <summary>A file of "extension type" lines that overrides the file type detection.</summary>
        public string FileTypesFile { get; set; }
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>An error message an update or a partial operation collected.</summary>
    public class ErrorMessage
    {
        public ErrorMessage() { }

        public ErrorMessage(string path, string error)
        {
            Path = path;
            Error = error;
        }

        public string Path { get; set; }
        public string Error { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Path) ? Error : string.Format("{0}: {1}", Path, Error);
        }
    }

    /// <summary>A branch linked to an issue-tracker task, with its repository.</summary>
    public class TaskBranchResult
    {
        public TaskBranchResult() { }

        public TaskBranchResult(BranchInfo branch, RepositoryInfo repository)
        {
            Branch = branch;
            Repository = repository;
        }

        public BranchInfo Branch { get; set; }
        public RepositoryInfo Repository { get; set; }
    }
}
