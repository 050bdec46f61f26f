// Stand-in for the vendor's client library: changelists (named groups of pending changes) and their storage.
namespace Codice.Client.BaseCommands.Changelist
{
    using Codice.CM.WorkspaceServer.DataStore.Merge;
    using Codice.CM.WorkspaceServer.DataStore.ChangeList;

    /// <summary>Name and description of a changelist.</summary>
    public class ChangeListInfo
    {
        public ChangeListInfo()
        {
        }

        public ChangeListInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>True for the list that gathers the changes not in any user list.</summary>
        public bool IsDefault { get; set; }
    }

    /// <summary>A changelist with the pending changes that belong to it.</summary>
    public class ChangeList
    {
        public ChangeList(ChangeListInfo info)
        {
            ChangeListInfo = info;
            Changes = new List<ChangeInfo>();
        }

        public ChangeListInfo ChangeListInfo { get; set; }

        public IList<ChangeInfo> Changes { get; set; }
    }

    /// <summary>Distributes pending changes among the stored changelists.</summary>
    public class ChangeListBuilder
    {
        public const string DEFAULT_CHANGELIST_NAME = "Default";

        public ChangeListBuilder(IChangedItemsMergesFinder finder)
        {
            mFinder = finder;
        }

        /// <summary>
        /// One ChangeList per stored list (in stored order) plus the default list first; a change
        /// goes to the stored list that holds its path, or to the default list.
        /// </summary>
        public List<ChangeList> BuildChangeLists(IList<ChangeInfo> changes, ChangeListStorage storage)
        {
            ChangeList defaultList = new ChangeList(new ChangeListInfo(
                DEFAULT_CHANGELIST_NAME, "Default changelist") { IsDefault = true });

            List<ChangeList> result = new List<ChangeList> { defaultList };
            Dictionary<string, ChangeList> byPath = new Dictionary<string, ChangeList>(
                StringComparer.Ordinal);

            if (storage != null)
            {
                foreach (StoredChangeList stored in storage.ChangeLists)
                {
                    if (stored.Info == null || stored.Info.Name == DEFAULT_CHANGELIST_NAME)
                        continue;

                    ChangeList list = new ChangeList(stored.Info);
                    result.Add(list);

                    foreach (string path in stored.Paths)
                        byPath[path] = list;
                }
            }

            if (changes == null)
                return result;

            foreach (ChangeInfo change in changes)
            {
                ChangeList target;
                string path = change.GetFullPath();
                if (path == null || !byPath.TryGetValue(path, out target))
                    target = defaultList;

                target.Changes.Add(change);
            }

            return result;
        }

        readonly IChangedItemsMergesFinder mFinder;
    }

    /// <summary>Writes the changelists back to the workspace storage.</summary>
    public static class UpdateChangeListsStorage
    {
        public static void ReplaceAll(List<ChangeList> changeLists, ChangeListStorage storage)
        {
            if (storage == null)
                return;

            List<StoredChangeList> stored = new List<StoredChangeList>();
            if (changeLists != null)
            {
                foreach (ChangeList list in changeLists)
                {
                    if (list == null || list.ChangeListInfo == null)
                        continue;

                    stored.Add(new StoredChangeList
                    {
                        Info = list.ChangeListInfo,
                        Paths = list.Changes.Select(c => c.GetFullPath()).Where(p => p != null).ToList(),
                    });
                }
            }

            storage.ReplaceAll(stored);
        }
    }
}

namespace Codice.CM.WorkspaceServer.DataStore.ChangeList
{
    using Codice.Client.BaseCommands.Changelist;

    /// <summary>A changelist as kept in the workspace metadata: its info and the item paths in it.</summary>
    public class StoredChangeList
    {
        public ChangeListInfo Info { get; set; }

        public List<string> Paths { get; set; } = new List<string>();
    }

    /// <summary>The changelists stored in a workspace's metadata.</summary>
    public partial class ChangeListStorage
    {
        public ChangeListStorage(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public List<StoredChangeList> ChangeLists { get; } = new List<StoredChangeList>();

        readonly WorkspaceInfo mWkInfo;
    }
}
