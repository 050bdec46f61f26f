/*
 * Maps revision and item ids in a repository tree to their GUIDs. Init walks the tree from the
 * given repository path and records the revision id and item id of every node, grouped under the
 * RepositoryInfo its path belongs to. It then asks each repository's server once for all recorded
 * ids. GetGuid only reads that table afterwards and returns Guid.Empty for any repository or id
 * not recorded.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class TreeContentGuidRetriever
    {
        internal void Init(TreeContent tree, string cmPath)
        {
            mTreeContent = tree;
            // The walk must finish before ResolveGuids, which sends one batch per repository.
            AddNode(cmPath, tree.Tree);

            ResolveGuids();
        }

        internal System.Guid GetGuid(RepositoryInfo repInfo, long objId)
        {
            Dictionary<long, System.Guid> table;

            if (!mTable.TryGetValue(repInfo, out table))
                return System.Guid.Empty;

            System.Guid result;

            if (!table.TryGetValue(objId, out result))
                return System.Guid.Empty;

            return result;
        }

        void AddNode(
            string cmPath,
            TreeNode node)
        {
            Add(cmPath, node);

            if (!node.HasChildren)
                return;

            foreach (TreeNode child in node.Children)
            {
                // Child paths are built from the parent path, so GetRepositoryInfo can place each
                // node in its repository.
                string childCmPath = PathHelper.GetPathWithSlash(cmPath) + child.Name;
                AddNode(childCmPath, child);
            }
        }

        void Add(string cmPath, TreeNode node)
        {
            RepositoryInfo repInfo = mTreeContent.GetRepositoryInfo(cmPath);

            // Nodes without a repository or a revision contribute no ids.
            if (repInfo == null)
                return;

            if (node.RevInfo == null)
                return;

            Dictionary<long, System.Guid> table;

            if (mTable.TryGetValue(repInfo, out table))
            {
                AddIds(node, table);
                return;
            }

            table = new Dictionary<long, System.Guid>();
            AddIds(node, table);

            mTable.Add(repInfo, table);
        }

        void AddIds(
            TreeNode node,
            Dictionary<long, System.Guid> ids)
        {
            // Both ids go into the same table with Guid.Empty as a placeholder. Assigning through
            // the indexer makes repeated ids harmless.
            ids[node.RevInfo.Id] = System.Guid.Empty;
            ids[node.RevInfo.ItemId] = System.Guid.Empty;
        }

        void ResolveGuids()
        {
            foreach (RepositoryInfo repInfo in mTable.Keys)
            {
                IItemHandler itemHandler = Codice.Client.Common.CmConnection.Get().GetItemHandler(repInfo.Server);

                // Keys are copied to an array first because the loop below rewrites the table's
                // values. The array also fixes the order that pairs each id with guids[i].
                long[] objUids = new long[mTable[repInfo].Keys.Count];
                mTable[repInfo].Keys.CopyTo(objUids, 0);

                System.Guid[] guids = itemHandler.GetObjectGuids(repInfo.Id, new Codice.CM.Common.Serialization.LongArray(objUids));

                for (int i = 0; i < objUids.Length; i++)
                {
                    mTable[repInfo][objUids[i]] = guids[i];
                }
            }
        }

        TreeContent mTreeContent;

        Dictionary<RepositoryInfo, Dictionary<long, System.Guid>> mTable =
            new Dictionary<RepositoryInfo, Dictionary<long, System.Guid>>();
    }
}
