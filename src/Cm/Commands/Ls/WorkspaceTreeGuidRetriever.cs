/*
 * Resolves GUIDs for a workspace tree. Init walks every node and collects the server ids of its
 * revision and item under the node's RepositorySpec. It then resolves each spec to a repository
 * and fetches all of that repository's GUIDs in one call. Negative ids are treated as local and
 * are never sent or looked up. GetGuid reads the resulting table and returns Guid.Empty for local
 * ids, unresolved repositories and unknown ids.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class WorkspaceTreeGuidRetriever
    {
        internal void Init(WorkspaceTreeNode root)
        {
            // A null root leaves the table empty, so every GetGuid call returns Guid.Empty.
            if (root == null)
                return;

            AddNode(root);

            ResolveGuids();
        }

        internal System.Guid GetGuid(RepositorySpec spec, long objId)
        {
            if (IsLocalId(objId))
                return System.Guid.Empty;

            Dictionary<long, System.Guid> table;

            if (!mTable.TryGetValue(spec, out table))
                return System.Guid.Empty;

            System.Guid result;

            if (!table.TryGetValue(objId, out result))
                return System.Guid.Empty;

            return result;
        }

        void AddNode(WorkspaceTreeNode node)
        {
            Add(node);

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                AddNode(child);
            }
        }

        void Add(WorkspaceTreeNode node)
        {
            List<long> objects;

            // Every node creates an entry for its spec, even without a revision, and the list may
            // repeat ids; duplicates are dropped when the table is built.
            if (!mObjects.TryGetValue(node.RepSpec, out objects))
            {
                objects = new List<long>();
                mObjects.Add(node.RepSpec, objects);
            }

            AddRevisionInfoIds(node.RevInfo, objects);
        }

        void AddRevisionInfoIds(RevisionInfo revInfo, List<long> list)
        {
            if (revInfo == null)
                return;

            // For example, with Id = -5 and ItemId = 42, only 42 is queued.
            if (!IsLocalId(revInfo.Id))
                list.Add(revInfo.Id);

            if (IsLocalId(revInfo.ItemId))
                return;

            list.Add(revInfo.ItemId);
        }

        void ResolveGuids()
        {
            foreach (RepositorySpec repSpec in mObjects.Keys)
            {
                SpecResolver resolver = new SpecResolver();
                RepositoryInfo repInfo = resolver.GetRepInfo(repSpec);

                // An unresolved spec gets no table, so its ids stay unresolved.
                if (repInfo == null)
                    continue;

                IItemHandler itemHandler = Codice.Client.Common.CmConnection.Get().GetItemHandler(repInfo.Server);

                long[] objUids = mObjects[repSpec].ToArray();

                System.Guid[] guids = itemHandler.GetObjectGuids(repInfo.Id, new Codice.CM.Common.Serialization.LongArray(objUids));

                Dictionary<long, System.Guid> table = new Dictionary<long, System.Guid>();
                mTable.Add(repSpec, table);

                for (int i = 0; i < objUids.Length; i++)
                {
                    // The list can hold the same id twice. The first answer is kept, and skipping
                    // later copies avoids the exception that Add throws on a duplicate key.
                    if (!table.ContainsKey(objUids[i]))
                        table.Add(objUids[i], guids[i]);
                }
            }

            // The pending ids are no longer needed once the GUID table holds the answers.
            mObjects.Clear();
        }

        bool IsLocalId(long id)
        {
            return id < 0;
        }

        Dictionary<RepositorySpec, List<long>> mObjects = new Dictionary<RepositorySpec,List<long>>();
        Dictionary<RepositorySpec, Dictionary<long, System.Guid>> mTable =
            new Dictionary<RepositorySpec, Dictionary<long, System.Guid>>();
    }
}
