// Stand-in for the vendor's client library: the enums and flag sets of status, update, switch, undo and checkin.
namespace Codice.Client.Commands
{
    /// <summary>
    /// Status codes: OK / GENERAL_ERROR are command results (used as exit codes); the others are the
    /// states an item can have in a workspace (printed as numbers by findchanged/getstatus).
    /// </summary>
    public enum Status
    {
        OK = 0,
        GENERAL_ERROR = 1,

        NONE = -1,
        Private = 2,
        Added = 3,
        CheckedOut = 4,
        Changed = 5,
        Controlled = 6,
        Ignored = 7,
        PrivateAdded = 8,
        PrivateChanged = 9,
        PrivateHijacked = 10,
        PrivateLocked = 11,
        PrivateUnmovable = 12,
        PrivateNotBackedUpLink = 13,
        LocalChanged = 14,
        RemoteChanged = 15,
        ExcludedRule = 16,
        ExcludedRuleKept = 17,
    }

    /// <summary>
    /// What a workspace status search looks for. Three naming sets share the same bits: the
    /// Find* names (status command), the short names (API) and the HasToCheck* names (merge).
    /// </summary>
    [Flags]
    public enum WorkspaceStatusOptions
    {
        None = 0,

        FindCheckouts = 1 << 0,
        FindAdded = 1 << 1,
        FindChanged = 1 << 2,
        FindCopied = 1 << 3,
        FindReplaced = 1 << 4,
        FindDeleted = 1 << 5,
        FindLocallyDeleted = 1 << 6,
        FindMoved = 1 << 7,
        FindLocallyMoved = 1 << 8,
        FindPrivates = 1 << 9,
        FindIgnored = 1 << 10,
        FindHiddenChanged = 1 << 11,
        FindCloaked = 1 << 12,
        FindDirsWithChanges = 1 << 13,
        FindCutIgnored = 1 << 14,
        FindMissingSymlinks = 1 << 15,
        SkipCheckoutChangedCheck = 1 << 16,
        CheckSubtreeChanges = 1 << 17,

        // API names.
        CheckedOut = FindCheckouts,
        Added = FindAdded,
        Changed = FindChanged,
        Copied = FindCopied,
        Replaced = FindReplaced,
        Deleted = FindDeleted,
        LocallyDeleted = FindLocallyDeleted,
        Moved = FindMoved,
        LocallyMoved = FindLocallyMoved,
        Private = FindPrivates,
        Ignored = FindIgnored,
        HiddenChanged = FindHiddenChanged,

        /// <summary>Every change to controlled items (no privates, ignored or cloaked).</summary>
        Controlled = FindCheckouts | FindAdded | FindChanged | FindCopied | FindReplaced |
            FindDeleted | FindLocallyDeleted | FindMoved | FindLocallyMoved,
        All = Controlled | FindPrivates | FindIgnored | FindHiddenChanged,

        // Merge names.
        HasToCheckLocalChanges = FindCheckouts | FindAdded | FindChanged | FindCopied |
            FindReplaced | FindDeleted | FindLocallyDeleted | FindMoved,
        HasToCheckLocalMoved = FindLocallyMoved,
        HasToCheckLocalChangesInSubtree = CheckSubtreeChanges,
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Kinds of a pending change; a change may carry several.</summary>
    [Flags]
    public enum ChangeTypes
    {
        // (ChangeTypes)280 is what applylocal applies by default: LocalDeleted | LocalMoved | Changed.
        None = 0,
        Added = 1 << 0,
        CheckedOut = 1 << 1,
        Deleted = 1 << 2,
        LocalDeleted = 1 << 3,
        LocalMoved = 1 << 4,
        Moved = 1 << 5,
        Private = 1 << 6,
        PrivateDeleted = 1 << 7,
        Changed = 1 << 8,
        Ignored = 1 << 9,
        Copied = 1 << 10,
        Replaced = 1 << 11,
        HiddenChanged = 1 << 12,
        Cloaked = 1 << 13,
        DeletedChangeset = 1 << 14,
        ChangedInSubtree = 1 << 15,
        MissingSymlink = 1 << 16,
    }

    /// <summary>Options of an update run.</summary>
    [Flags]
    public enum UpdateFlags
    {
        None = 0,
        Verbose = 1 << 0,
        Silent = 1 << 1,
        Stats = 1 << 2,
        RecurseWktree = 1 << 3,
        MachineReadable = 1 << 4,
        OverrideFiles = 1 << 5,
        UpdateCloaked = 1 << 6,
        MinimalCheckProcessing = 1 << 7,
        DoNotCheckChangedOnServer = 1 << 8,
        CloakedPath = 1 << 9,
        AllowsWovenUpdateFailure = 1 << 10,
        ProcessMergeResult = 1 << 11,
    }

    /// <summary>Options of a selector change.</summary>
    [Flags]
    public enum SetSelectorFlags
    {
        None = 0,
        Default = None,
        SkipUpdate = 1 << 0,
    }

    /// <summary>Options of findchanged.</summary>
    [Flags]
    public enum FindChangedModifiers
    {
        None = 0,
        Recursive = 1 << 0,
        CheckContent = 1 << 1,
        OnlyChanged = 1 << 2,
    }

    /// <summary>Options of getstatus: what information to report for each item.</summary>
    [Flags]
    public enum GetStatusModifiers
    {
        None = 0,
        BaseInfo = 1 << 0,
        Recursive = 1 << 1,
        AddInfo = 1 << 2,
        ChangedInfo = 1 << 3,
        IgnoredInfo = 1 << 4,
        WithRevInfo = 1 << 5,
        FullInfo = AddInfo | ChangedInfo | IgnoredInfo,
    }

    /// <summary>Options of uncounchanged.</summary>
    [Flags]
    public enum UncoUnchangedModifiers
    {
        None = 0,
        EnableRecursive = 1 << 0,
        Silent = 1 << 1,
    }

    /// <summary>Options of undo checkout.</summary>
    [Flags]
    public enum UndoCheckoutModifiers
    {
        None = 0,
        Recurse = 1 << 0,
        MetaData = 1 << 1,
        Symlinks = 1 << 2,
        Silent = 1 << 3,
        KeepChanges = 1 << 4,
        DeleteChangeset = 1 << 5,
        Update = 1 << 6,
    }
}

namespace Codice.Client.BaseCommands.SearchChanges
{
    /// <summary>How deep a change search goes below the given path.</summary>
    public enum RecursionDepth
    {
        None = 0,
        OneLevel = 1,
        Recursive = 2,
    }
}

namespace Codice.Client.BaseCommands.UndoCmdImpl
{
    /// <summary>Which kinds of changes undo reverts.</summary>
    [Flags]
    public enum UndoFlags
    {
        None = 0,
        Changed = 1 << 0,
        Deleted = 1 << 1,
        Moved = 1 << 2,
        Added = 1 << 3,
        All = Changed | Deleted | Moved | Added,
    }
}

namespace Codice.Client.Commands.CheckIn
{
    /// <summary>Options of a checkin (or shelve) run.</summary>
    [Flags]
    public enum CheckinFlags
    {
        None = 0,
        Recursive = 1 << 0,
        KeepItems = 1 << 1,
        Checkin = 1 << 2,
        HandlePcFileConflicts = 1 << 3,
    }
}

namespace Codice.Client.Common
{
    /// <summary>What to do with pending changes when switching (client configuration).</summary>
    public enum UserAction
    {
        None = 0,
        Warn = 1,
        Fail = 2,
        Shelve = 3,
    }
}

namespace Codice.CM.WorkspaceServer
{
    /// <summary>Operation that holds the workspace lock.</summary>
    public enum LockingOperationType
    {
        None = 0,
        Update = 1,
        Checkin = 2,
        Undo = 3,
        Merge = 4,
    }
}
