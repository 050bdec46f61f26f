// Stand-in for the vendor's client library: revisions found in the changeset trees (by id, path, item and selector), their contents, history, tree differences and annotation.
using System.IO;

namespace Codice.Client.Common.Store
{
    public partial class RepositoryState
    {
        /// <summary>The changeset a selector names (branch head, label or number); the head of /main when none.</summary>
        public ChangesetState ResolveChangeset(string brName, string lbName, string csNumber)
        {
            if (!string.IsNullOrEmpty(csNumber))
            {
                long number;
                return long.TryParse(csNumber, out number) ? FindChangeset(number) : null;
            }
            if (!string.IsNullOrEmpty(lbName))
            {
                MarkerInfo label = FindLabel(lbName);
                return label == null ? null : FindChangeset(label.Changeset);
            }
            BranchInfo branch = FindBranch(string.IsNullOrEmpty(brName) ? "/main" : brName);
            return branch == null ? null : FindChangeset(branch.Changeset);
        }

        public static TreeNode FindNode(TreeNode tree, string cmPath)
        {
            TreeNode result = tree;
            foreach (string part in cmPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                result = result == null ? null : result.GetChild(part);
            }
            return result;
        }

        /// <summary>Path and node of an item in a tree; null when the tree does not hold it.</summary>
        public static TreeNodePath FindItem(TreeNode tree, long itemId)
        {
            return AllNodes(tree, "/").FirstOrDefault(n => n.Node.RevInfo.ItemId == itemId);
        }

        public static IEnumerable<TreeNodePath> AllNodes(TreeNode node, string path)
        {
            yield return new TreeNodePath(path, node);

            foreach (TreeNode child in node.GetChildrenCopy())
                foreach (TreeNodePath result in AllNodes(child, PendingWorkspace.Join(path, child.Name)))
                    yield return result;
        }

        /// <summary>A revision by its id, with its path in the first changeset that loads it.</summary>
        public TreeNodePath FindRevision(long revId)
        {
            foreach (ChangesetState cset in Changesets.OrderBy(c => c.ChangesetId))
            {
                TreeNodePath result = AllNodes(cset.Tree, "/").FirstOrDefault(n => n.Node.RevInfo.Id == revId);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>The revisions of an item, oldest first: each one the previous revision of the next.</summary>
        public List<RevisionInfo> GetItemRevisions(RevisionInfo last)
        {
            Dictionary<long, RevisionInfo> all = new Dictionary<long, RevisionInfo>();
            foreach (ChangesetState cset in Changesets)
            {
                TreeNodePath found = FindItem(cset.Tree, last.ItemId);
                if (found != null)
                    all[found.Node.RevInfo.Id] = found.Node.RevInfo;
            }
            List<RevisionInfo> result = new List<RevisionInfo>();
            for (RevisionInfo rev = last; rev != null; rev = all.GetValueOrDefault(rev.ParentId))
                result.Insert(0, rev);
            return result;
        }

        /// <summary>Every item of the tree by item id, with its path.</summary>
        public static Dictionary<long, TreeNodePath> IndexItems(TreeNode tree)
        {
            return AllNodes(tree, "/").Skip(1).ToDictionary(n => n.Node.RevInfo.ItemId);
        }
    }

    /// <summary>Reads revision contents and finds the revisions that specs name.</summary>
    public static partial class Revisions
    {
        public static byte[] ReadContent(RepositoryInfo repInfo, RevisionInfo rev)
        {
            string blob = ServerStore.For(repInfo.Server).GetBlobPath(rev.Hash ?? string.Empty);
            if (rev.Type == EnumRevisionType.Directory)
                throw new CmException("GET_REVISION_DIRECTORY_NOT_SUPPORTED");
            RepositoryState state = RepositoryState.Of(repInfo);
            // A blob that another revision or repository still uses stays after a purge or archive of this one.
            if (state.ArchivedRevisions.Contains(rev.Id))
                throw new CmException("REVISION_DATA_ARCHIVED", rev.Id);
            if (state.PurgedRevisions.Contains(rev.Id))
                throw new CmException("REVISION_DATA_PURGED", rev.Id);
            if (!File.Exists(blob))
                throw new CmException("REVISION_NOT_FOUND", rev.Id);
            return File.ReadAllBytes(blob);
        }

        public static string[] ReadLines(RepositoryInfo repInfo, RevisionInfo rev)
        {
            string text = System.Text.Encoding.UTF8.GetString(ReadContent(repInfo, rev));
            if (text.Length == 0)
                return new string[0];
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            return text.EndsWith("\n") ? lines.Take(lines.Length - 1).ToArray() : lines;
        }

        /// <summary>The repository and revision a spec names; the revision is null when it does not exist.</summary>
        public static RevisionInfo Resolve(BaseRevSpec spec, RepositoryInfo defaultRep, out RepositoryInfo repInfo)
        {
            PathUserRevSpec pathSpec = spec as PathUserRevSpec;
            if (pathSpec != null && spec.repSpec == null)
                return ResolveWorkspacePath(pathSpec, out repInfo);

            repInfo = RepositoryState.Resolve(spec.repSpec, defaultRep, spec.ToString());
            RepositoryState state = RepositoryState.Of(repInfo);

            RevIdUserRevSpec revIdSpec = spec as RevIdUserRevSpec;
            if (revIdSpec != null)
            {
                TreeNodePath found = state.FindRevision(revIdSpec.revId);
                return found == null ? null : found.Node.RevInfo;
            }

            RevSpec itemSpec = spec as RevSpec;
            if (itemSpec != null)
            {
                ChangesetState cset = state.ResolveChangeset(itemSpec.brName, itemSpec.lbName,
                    itemSpec.changesetNumber < 0 ? null : itemSpec.changesetNumber.ToString());
                TreeNodePath found = cset == null ? null : RepositoryState.FindItem(cset.Tree, itemSpec.itemId);
                return found == null ? null : found.Node.RevInfo;
            }

            PathBasedRevSpec serverSpec = (PathBasedRevSpec)spec;
            ChangesetState selected = state.ResolveChangeset(serverSpec.brName, serverSpec.lbName, serverSpec.csNumber);
            TreeNode node = selected == null ? null : RepositoryState.FindNode(selected.Tree, serverSpec.path);
            return node == null ? null : node.RevInfo;
        }

        /// <summary>A workspace path: its loaded revision, or with a selector the revision of the same item there.</summary>
        static RevisionInfo ResolveWorkspacePath(PathUserRevSpec spec, out RepositoryInfo repInfo)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(spec.path);
            repInfo = WorkspaceStore.GetRepository(wk.State);
            string cmPath = wk.ToCmPath(spec.path);
            WkItem item = wk.GetView().GetValueOrDefault(cmPath);

            if (spec.brName == null && spec.lbName == null && spec.csNumber == null)
                return item == null || item.Node == null ? null : item.Node.RevInfo;

            ChangesetState cset = RepositoryState.Of(repInfo).ResolveChangeset(spec.brName, spec.lbName, spec.csNumber);
            if (cset == null)
                return null;
            if (item != null && item.Node != null)
            {
                TreeNodePath found = RepositoryState.FindItem(cset.Tree, item.Node.RevInfo.ItemId);
                return found == null ? null : found.Node.RevInfo;
            }
            TreeNode node = RepositoryState.FindNode(cset.Tree, cmPath);
            return node == null ? null : node.RevInfo;
        }
    }
}
