// Stand-in for the vendor's client library: server administration (read-only mode, database checks, disk figures) on the stand-in server's folder.
using System.Diagnostics;
using System.IO;

namespace Codice.Client.Common.Store
{
    public partial class ServerStore
    {
        /// <summary>A server in read-only mode refuses every change to its repositories.</summary>
        public bool IsReadOnly()
        {
            return File.Exists(Path.Combine(mFolder, "readonly"));
        }

        public void SetReadOnly(bool bReadOnly)
        {
            string flag = Path.Combine(mFolder, "readonly");
            Directory.CreateDirectory(mFolder);

            if (bReadOnly)
                File.WriteAllText(flag, DateTime.UtcNow.ToString("o"));
            else
                File.Delete(flag);
        }

        void CheckWritable()
        {
            if (IsReadOnly())
                throw new CmException("SERVER_READONLY", Server);
        }

        /// <summary>
        /// The faults found in a repository: changesets whose branch or parent is missing, branch
        /// heads that are not changesets, and file revisions whose data is gone without a purge or an archive.
        /// </summary>
        public List<string> CheckRepository(RepositoryInfo repInfo, out int changesets, out int revisions)
        {
            RepositoryState state = LoadRepository(repInfo);
            List<string> result = new List<string>();

            foreach (ChangesetState cset in state.Changesets)
            {
                if (!state.Branches.Any(b => b.Id == cset.BranchId))
                    result.Add(string.Format("cs:{0} is on a branch that does not exist ({1})", cset.ChangesetId, cset.BranchId));
                if (cset.ChangesetId > 0 && state.FindChangeset(cset.ParentId) == null)
                    result.Add(string.Format("cs:{0} has a parent that does not exist (cs:{1})", cset.ChangesetId, cset.ParentId));
            }

            foreach (BranchInfo branch in state.Branches.Where(b => state.FindChangeset(b.Changeset) == null))
                result.Add(string.Format("br:{0} has a head that does not exist (cs:{1})", branch.Name, branch.Changeset));

            List<RevisionInfo> files = state.Changesets.SelectMany(c => Replicator.AllNodes(c.Tree))
                .Select(n => n.RevInfo).Where(r => r.Type != EnumRevisionType.Directory)
                .GroupBy(r => r.Id).Select(g => g.First()).ToList();

            foreach (RevisionInfo rev in files.Where(r => r.Hash != null && !state.PurgedRevisions.Contains(r.Id)
                && !state.ArchivedRevisions.Contains(r.Id) && !File.Exists(GetBlobPath(r.Hash))))
                result.Add(string.Format("revision {0} (cs:{1}) has no data ({2})", rev.Id, rev.Changeset, rev.Hash));

            changesets = state.Changesets.Count;
            revisions = files.Count;
            return result;
        }

        /// <summary>Writes and reads back a file of the given size in the server's folder; the times taken.</summary>
        public void MeasureDisk(int sizeInBytes, out TimeSpan write, out TimeSpan read)
        {
            string file = Path.Combine(mFolder, "iostats.tmp");
            byte[] data = new byte[sizeInBytes];
            new Random().NextBytes(data);
            Directory.CreateDirectory(mFolder);

            Stopwatch watch = Stopwatch.StartNew();
            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                stream.Write(data, 0, data.Length);
            write = watch.Elapsed;

            watch.Restart();
            File.ReadAllBytes(file);
            read = watch.Elapsed;
            File.Delete(file);
        }
    }
}
