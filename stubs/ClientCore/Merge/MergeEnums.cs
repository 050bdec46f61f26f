// Stand-in for the vendor's client library: enums that describe merges (contributors, strategies, statuses, options).
namespace Codice.Client.Commands
{
    /// <summary>
    /// One enum for several related ideas the callers use: what to merge (ChangesetToMerge,
    /// ContributorToMerge, DestinationChangeset), which side wins a conflict (None, Source,
    /// Destination: fixed values, stored as short), and the kind of apply (Merge, Shelve,
    /// OnlyFromSource).
    /// </summary>
    public enum MergeContributorType
    {
        None = 0,
        Source = 1,
        Destination = 2,
        ChangesetToMerge = 3,
        ContributorToMerge = 4,
        DestinationChangeset = 5,
        Merge = 6,
        Shelve = 7,
        OnlyFromSource = 8
    }

    public enum MergeStrategy
    {
        Three = 0,
        Two = 1,
        Merge = 2
    }
}

namespace Codice.CM.Common
{
    public enum MergeResultStatus
    {
        MERGE_DETERMINED = 0,
        SUCCEED = 1,
        UP_TO_DATE = 2,
        NOTHING_TO_SHELVE = 3,
        ALREADY_CONNECTED = 4,
        ALREADY_CONNECTED_BUT_IN_PENDING = 5,
        NO_SOURCE_TO_MERGE = 6,
        NOT_YET_CONNECTED = 7,
        INVALID_INTERVAL = 8,
        FAILED = 9
    }

}

namespace Codice.Client.BaseCommands.Merge
{
    [Flags]
    public enum MergeOptions
    {
        None = 0,
        Merge = 1 << 0,
        ProcessAllMerges = 1 << 1,
        IncomingChanges = 1 << 2,
        ResolveXlinks = 1 << 3,
        StartingMergeOperation = 1 << 4,
        SkipMergedCheck = 1 << 5,
        CherryPicking = 1 << 6,
        Subtractive = 1 << 7,
        Interval = 1 << 8,
        Forced = 1 << 9,
        CreateShelve = 1 << 10,
        EnsureNoDstChanges = 1 << 11
    }
}
