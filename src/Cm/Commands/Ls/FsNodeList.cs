/*
 * Holds the file system entries read for one path and lets callers look them up by name, remove
 * them or enumerate the rest. A null node list from the reader behaves as empty in every method.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class FsNodeList
    {
        internal static FsNodeList Get(string path)
        {
            FsNodeList result = new FsNodeList();

            FsReader reader = new FsReader();

            result.mFsNodes = reader.GetNodes(path);

            return result;
        }

        internal void RemoveNode(string name)
        {
            if (mFsNodes == null)
                return;

            for (int i = 0; i < mFsNodes.Count; i++)
            {
                // Names are compared through PathHelper.IsSameCleanPath, and only the first match
                // is removed.
                if (PathHelper.IsSameCleanPath(mFsNodes[i].Name, name))
                {
                    mFsNodes.RemoveAt(i);

                    return;
                }
            }
        }

        internal FsNode FindNode(string entry)
        {
            if (mFsNodes == null)
                return FsNode.Missing;

            for (int i = 0; i < mFsNodes.Count; i++)
            {
                FsNode fsNode = mFsNodes[i];

                // Unlike RemoveNode, this uses plain string equality. When nothing matches it
                // returns FsNode.Missing rather than null.
                if (entry == fsNode.Name)
                    return fsNode;
            }

            return FsNode.Missing;
        }

        internal IEnumerable<FsNode> Get()
        {
            if (mFsNodes == null)
                return new List<FsNode>();

            return mFsNodes;
        }

        private IList<FsNode> mFsNodes;
    }
}
