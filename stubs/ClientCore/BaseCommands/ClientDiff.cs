// Stand-in for the vendor's client library: one difference between two trees, with its mount and related merges.
namespace Codice.Client.Commands
{
    /// <summary>A difference of a diff between two changesets.</summary>
    public class ClientDiff
    {
        public ClientDiff() { }

        public ClientDiff(Difference diff, MountPointWithPath mount)
        {
            Diff = diff;
            Mount = mount;
        }

        public Difference Diff { get; set; }

        /// <summary>The mount the item belongs to ("/" for the root repository).</summary>
        public MountPointWithPath Mount { get; set; }

        /// <summary>The merges that brought this change, if any.</summary>
        public ItemMerge ItemMerge { get; set; }

        public bool HasRelatedMerges()
        {
            return ItemMerge != null
                && ItemMerge.Merges != null
                && ItemMerge.Merges.Count > 0;
        }
    }

    /// <summary>The merges related to one item of a diff.</summary>
    public class ItemMerge
    {
        public List<RevisionMerge> Merges { get; set; } = new List<RevisionMerge>();
    }
}
