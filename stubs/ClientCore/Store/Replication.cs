// Stand-in for the vendor's client library: replication of branches and their changesets between repositories of the stand-in servers.
using System.IO;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// Copies the changesets of a branch, with the changesets they come from, into another
    /// repository. Changesets keep their GUID, so a copied changeset is not copied again;
    /// branches are matched by name and changeset 0 of every repository counts as the same one.
    /// Revisions keep their GUID too (one derived from the source when they have none), and file
    /// data goes along as blobs.
    /// </summary>
    public static class Replicator
    {
        public class Result
        {
            public int Branches;
            public int Changesets;
        }

        public static Result ReplicateBranch(RepositoryInfo srcRep, string branchName, RepositoryInfo dstRep)
        {
            return Replicate(srcRep, new[] { branchName }, dstRep);
        }

        public static Result ReplicateAll(RepositoryInfo srcRep, RepositoryInfo dstRep)
        {
            RepositoryState src = Load(srcRep);
            return Replicate(srcRep, src.Branches.Select(b => b.Name).ToArray(), dstRep);
        }

        static Result Replicate(RepositoryInfo srcRep, string[] branchNames, RepositoryInfo dstRep)
        {
            RepositoryState src = Load(srcRep);
            RepositoryState dst = Load(dstRep);
            Result result = new Result();

            List<ChangesetState> toCopy = new List<ChangesetState>();
            foreach (string name in branchNames)
            {
                BranchInfo branch = src.FindBranch(name);
                if (branch == null)
                    throw new CmException("BRANCH_DOESNOTEXIST", name);

                CollectHistory(src, src.FindChangeset(branch.Changeset), toCopy);
                if (dst.FindBranch(name) == null)
                    CopyBranch(src, dst, branch, result);
            }

            Dictionary<Guid, RevisionInfo> dstRevisions = new Dictionary<Guid, RevisionInfo>();
            foreach (RevisionInfo rev in dst.Changesets.SelectMany(c => AllNodes(c.Tree)).Select(n => n.RevInfo))
                dstRevisions[rev.GUID] = rev;

            RevisionInfo srcRoot = src.FindChangeset(0).Tree.RevInfo;
            RevisionInfo dstRoot = dst.FindChangeset(0).Tree.RevInfo;
            dstRevisions[GetGuid(srcRep, srcRoot)] = dstRoot;
            Dictionary<long, long> itemIds = new Dictionary<long, long> { { srcRoot.ItemId, dstRoot.ItemId } };
            foreach (RevisionInfo rev in src.Changesets.SelectMany(c => AllNodes(c.Tree)).Select(n => n.RevInfo))
            {
                if (dstRevisions.TryGetValue(GetGuid(srcRep, rev), out RevisionInfo copied))
                    itemIds[rev.ItemId] = copied.ItemId;
            }

            foreach (ChangesetState cset in toCopy.Where(c => FindCopy(dst, c) == null).OrderBy(c => c.ChangesetId))
            {
                BranchInfo srcBranch = src.Branches.First(b => b.Id == cset.BranchId);
                BranchInfo dstBranch = dst.FindBranch(srcBranch.Name) ?? CopyBranch(src, dst, srcBranch, result);
                ChangesetState dstParent = FindCopy(dst, src.FindChangeset(cset.ParentId));

                ChangesetState head = dst.FindChangeset(dstBranch.Changeset);
                if (head != null && head.BranchId == dstBranch.Id && head.ChangesetId != dstParent.ChangesetId)
                    throw new CmException("REPLICATION_BRANCH_DIVERGED", srcBranch.Name, dstRep.Name);

                ChangesetState copy = JsonConvert.DeserializeObject<ChangesetState>(JsonConvert.SerializeObject(cset));
                copy.Id = dst.NewObjectId();
                copy.ChangesetId = dst.Changesets.Max(c => c.ChangesetId) + 1;
                copy.BranchId = dstBranch.Id;
                copy.ParentId = dstParent.ChangesetId;
                copy.RepId = dstRep.Id;

                foreach (TreeNode node in AllNodes(copy.Tree))
                    CopyRevision(srcRep, dstRep, src, dst, node.RevInfo, copy, dstRevisions, itemIds);
                copy.RootRevisionId = copy.Tree.RevInfo.Id;

                dst.Changesets.Add(copy);
                dstBranch.Changeset = copy.ChangesetId;
                result.Changesets++;
            }

            dst.AddReplicationLog(srcRep);
            ServerStore.For(dstRep.Server).SaveRepository(dstRep, dst);
            return result;
        }

        static void CollectHistory(RepositoryState src, ChangesetState cset, List<ChangesetState> result)
        {
            while (cset != null && cset.ChangesetId > 0 && !result.Contains(cset))
            {
                result.Add(cset);
                cset = src.FindChangeset(cset.ParentId);
            }
        }

        static ChangesetState FindCopy(RepositoryState dst, ChangesetState cset)
        {
            if (cset.ChangesetId == 0)
                return dst.FindChangeset(0);

            return dst.Changesets.FirstOrDefault(c => c.GUID == cset.GUID);
        }

        static BranchInfo CopyBranch(RepositoryState src, RepositoryState dst, BranchInfo branch, Result result)
        {
            BranchInfo parent = src.Branches.FirstOrDefault(b => b.Id == branch.ParentBranch);
            BranchInfo dstParent = parent == null ? null : dst.FindBranch(parent.Name) ?? CopyBranch(src, dst, parent, result);
            ChangesetState baseCset = src.FindChangeset(branch.BaseChangeset);
            ChangesetState dstBase = baseCset == null ? null : FindCopy(dst, baseCset);

            BranchInfo copy = new BranchInfo
            {
                Id = dst.NewObjectId(),
                Name = branch.Name,
                ParentBranch = dstParent == null ? -1 : dstParent.Id,
                BaseChangeset = dstBase == null ? -1 : dstBase.ChangesetId,
                Changeset = dstBase == null ? -1 : dstBase.ChangesetId,
                RepId = dst.Branches[0].RepId,
                GUID = branch.GUID,
                Owner = branch.Owner,
                Comment = branch.Comment,
                UtcTimeStamp = branch.UtcTimeStamp,
                IsHidden = branch.IsHidden,
            };
            dst.Branches.Add(copy);
            result.Branches++;
            return copy;
        }

        static void CopyRevision(RepositoryInfo srcRep, RepositoryInfo dstRep, RepositoryState src, RepositoryState dst, RevisionInfo rev,
            ChangesetState copy, Dictionary<Guid, RevisionInfo> dstRevisions, Dictionary<long, long> itemIds)
        {
            Guid guid = GetGuid(srcRep, rev);

            if (dstRevisions.TryGetValue(guid, out RevisionInfo existing))
            {
                rev.Id = existing.Id;
                rev.ItemId = existing.ItemId;
                rev.BranchId = existing.BranchId;
                rev.Changeset = existing.Changeset;
                rev.ParentId = existing.ParentId;
                rev.RepId = dstRep.Id;
                rev.GUID = guid;
                return;
            }

            if (!itemIds.TryGetValue(rev.ItemId, out long itemId))
                itemIds[rev.ItemId] = itemId = dst.NewObjectId();

            // The previous revision was copied before (an older changeset), or is not in the copy.
            TreeNodePath parent = rev.ParentId < 0 ? null : src.FindRevision(rev.ParentId);
            RevisionInfo dstParent = null;
            bool bPurged = src.PurgedRevisions.Contains(rev.Id), bArchived = src.ArchivedRevisions.Contains(rev.Id);

            rev.Id = dst.NewObjectId();
            rev.ItemId = itemId;
            rev.BranchId = copy.BranchId;
            rev.Changeset = copy.ChangesetId;
            rev.ParentId = parent != null && dstRevisions.TryGetValue(GetGuid(srcRep, parent.Node.RevInfo), out dstParent)
                ? dstParent.Id : -1;
            rev.RepId = dstRep.Id;
            rev.GUID = guid;
            dstRevisions[guid] = rev;
            // Data that a purge dropped or an archive moved out stays so in the copy.
            if (bPurged)
                dst.PurgedRevisions.Add(rev.Id);
            if (bArchived)
                dst.ArchivedRevisions.Add(rev.Id);

            CopyBlob(srcRep.Server, dstRep.Server, rev.Hash);
        }

        static void CopyBlob(string srcServer, string dstServer, string hash)
        {
            if (hash == null)
                return;

            string srcBlob = ServerStore.For(srcServer).GetBlobPath(hash);
            string dstBlob = ServerStore.For(dstServer).GetBlobPath(hash);
            if (!File.Exists(srcBlob) || File.Exists(dstBlob))
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(dstBlob));
            File.Copy(srcBlob, dstBlob);
        }

        /// <summary>The revision's GUID; one derived from its repository and id when it has none.</summary>
        static Guid GetGuid(RepositoryInfo repInfo, RevisionInfo rev)
        {
            if (rev.GUID != Guid.Empty)
                return rev.GUID;

            return new Guid(System.Security.Cryptography.MD5.HashData(
                Encoding.UTF8.GetBytes(repInfo.GUID + "/" + rev.Id)));
        }

        internal static IEnumerable<TreeNode> AllNodes(TreeNode node)
        {
            yield return node;
            foreach (TreeNode child in node.GetChildrenCopy())
                foreach (TreeNode descendant in AllNodes(child))
                    yield return descendant;
        }

        static RepositoryState Load(RepositoryInfo repInfo)
        {
            return ServerStore.For(repInfo.Server).LoadRepository(repInfo);
        }
    }
}
