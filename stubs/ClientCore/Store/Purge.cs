// Stand-in for the vendor's client library: purge requests of a server, what they would remove, and their execution.
using System.IO;
using Codice.CM.Common.Purge;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// A purge request names file extensions and dates. It covers the file revisions with that
    /// extension created before the date, except those that a branch head loads; running it drops
    /// their data (the revisions stay, listed as purged, and a blob no other revision of the server uses is deleted).
    /// </summary>
    public partial class ItemHandler
    {
        public Guid RegisterPurgeRequest(long repId, List<PurgeFileTypeRequest> requests)
        {
            RepositoryInfo repInfo = mStore.GetRepositories().First(r => r.Id.id == repId);
            List<StoredPurge> purges = mStore.LoadPurges();
            StoredPurge purge = new StoredPurge
            {
                Id = Guid.NewGuid(),
                RepositoryId = repId,
                RepositoryName = repInfo.Name,
                Owner = UserInfo.Get().GetCurrentSEID(),
                Status = PurgeStatus.Ready,
                RegisteredUtcTimeStamp = DateTime.UtcNow,
                Requests = requests,
            };
            purges.Add(purge);
            mStore.SavePurges(purges);
            return purge.Id;
        }

        public PurgeReport GetPurgeReport(Guid purgeId, PurgeReportOptions options)
        {
            StoredPurge purge = mStore.LoadPurges().FirstOrDefault(p => p.Id == purgeId);
            if (purge == null)
                return null;

            List<PurgeReport.FileType> fileTypes = purge.FileTypes ?? CalculateFileTypes(purge);

            foreach (PurgeReport.FileType fileType in fileTypes)
            {
                if ((options & PurgeReportOptions.IncludeFileDetails) == 0)
                    fileType.Items = null;
                else if ((options & PurgeReportOptions.IncludeRevisionDetails) == 0)
                    fileType.Items.ForEach(item => item.Revisions = null);
            }

            return new PurgeReport
            {
                Id = purge.Id,
                RepositoryName = purge.RepositoryName,
                Owner = purge.Owner,
                Status = purge.Status,
                RegisteredUtcTimeStamp = purge.RegisteredUtcTimeStamp,
                FinishedUtcTimeStamp = purge.FinishedUtcTimeStamp,
                FileTypes = fileTypes,
            };
        }

        public PurgeHistoryResult GetPurgeHistory(int start, int limit, OrderType sortType, PurgeHistoryOptions options)
        {
            IEnumerable<StoredPurge> run = mStore.LoadPurges().Where(p => p.Status >= PurgeStatus.Running);
            run = sortType == OrderType.Asc ?
                run.OrderBy(p => p.StartUtcTimeStamp) : run.OrderByDescending(p => p.StartUtcTimeStamp);
            if (limit > 0)
                run = run.Skip(start).Take(limit);
            else
                run = run.Skip(start);

            PurgeHistoryResult result = new PurgeHistoryResult();
            foreach (StoredPurge purge in run)
            {
                result.History.Add(new PurgeHistoryEntry
                {
                    Id = purge.Id,
                    Status = purge.Status,
                    RepositoryName = purge.RepositoryName,
                    Owner = purge.Owner,
                    StartUtcTimeStamp = purge.StartUtcTimeStamp,
                    EndUtcTimeStamp = purge.FinishedUtcTimeStamp,
                    FileTypes = (options & PurgeHistoryOptions.OnlySummary) != 0 ? null :
                        purge.FileTypes.Select(f => new PurgeHistoryEntry.FileType
                        {
                            Extension = f.Extension,
                            NumRevisions = f.NumRevisions,
                            StorageSizeInBytes = f.StorageSizeInBytes,
                        }).ToList(),
                });
            }

            return result;
        }

        public bool TryExecutePurge(Guid purgeId)
        {
            List<StoredPurge> purges = mStore.LoadPurges();
            StoredPurge purge = purges.FirstOrDefault(p => p.Id == purgeId);
            if (purge == null || purge.Status != PurgeStatus.Ready)
                return false;

            purge.StartUtcTimeStamp = DateTime.UtcNow;
            purge.FileTypes = CalculateFileTypes(purge);

            RepositoryInfo repInfo = mStore.GetRepositories().First(r => r.Id.id == purge.RepositoryId);
            RepositoryState state = mStore.LoadRepository(repInfo);
            HashSet<long> purged = new HashSet<long>(purge.FileTypes
                .SelectMany(f => f.Items).SelectMany(i => i.Revisions).Cast<StoredRevision>().Select(r => r.RevisionId));
            state.PurgedRevisions.AddRange(purged);
            mStore.SaveRepository(repInfo, state);

            HashSet<string> kept = new HashSet<string>(AllFileRevisions(state)
                .Where(r => !state.PurgedRevisions.Contains(r.Node.RevInfo.Id)).Select(r => r.Node.RevInfo.Hash));
            foreach (string hash in AllFileRevisions(state)
                .Where(r => purged.Contains(r.Node.RevInfo.Id)).Select(r => r.Node.RevInfo.Hash).Distinct())
            {
                if (hash != null && !kept.Contains(hash) && !mStore.IsBlobUsedElsewhere(repInfo, hash))
                    File.Delete(mStore.GetBlobPath(hash));
            }

            purge.Status = PurgeStatus.Completed;
            purge.FinishedUtcTimeStamp = DateTime.UtcNow;
            mStore.SavePurges(purges);
            return true;
        }

        public bool TryUnregisterPurgeRequest(Guid purgeId)
        {
            List<StoredPurge> purges = mStore.LoadPurges();
            StoredPurge purge = purges.FirstOrDefault(p => p.Id == purgeId);
            if (purge == null || purge.Status >= PurgeStatus.Running)
                return false;

            if (!purge.Owner.Equals(UserInfo.Get().GetCurrentSEID()))
                throw new CmException("PURGE_CAN_ONLY_BE_DELETED_BY_ITS_OWNER");

            purges.Remove(purge);
            mStore.SavePurges(purges);
            return true;
        }

        List<PurgeReport.FileType> CalculateFileTypes(StoredPurge purge)
        {
            RepositoryInfo repInfo = mStore.GetRepositories().First(r => r.Id.id == purge.RepositoryId);
            RepositoryState state = mStore.LoadRepository(repInfo);
            HashSet<long> heads = new HashSet<long>(state.Branches
                .Select(b => state.FindChangeset(b.Changeset)).Where(c => c != null)
                .SelectMany(c => FileRevisions(c.Tree, string.Empty)).Select(r => r.Node.RevInfo.Id));

            List<FileRevision> candidates = AllFileRevisions(state)
                .Where(r => !heads.Contains(r.Node.RevInfo.Id) && !state.PurgedRevisions.Contains(r.Node.RevInfo.Id))
                .GroupBy(r => r.Node.RevInfo.Id).Select(g => g.First()).ToList();

            List<PurgeReport.FileType> result = new List<PurgeReport.FileType>();
            foreach (PurgeFileTypeRequest request in purge.Requests)
            {
                List<PurgeReport.Item> items = candidates
                    .Where(r => r.Path.EndsWith(request.Extension, StringComparison.OrdinalIgnoreCase)
                        && r.Node.RevInfo.UtcTimeStamp < request.BeforeDateUtc)
                    .GroupBy(r => r.Path)
                    .Select(g => new PurgeReport.Item
                    {
                        Path = g.Key,
                        NumRevisions = g.Count(),
                        StorageSizeInBytes = g.Sum(r => r.Node.RevInfo.Size),
                        Revisions = g.Select(r => new StoredRevision
                        {
                            RevisionId = r.Node.RevInfo.Id,
                            ChangesetId = r.Node.RevInfo.Changeset,
                            StorageSizeInBytes = r.Node.RevInfo.Size,
                            BranchName = state.Branches.FirstOrDefault(b => b.Id == r.Node.RevInfo.BranchId)?.Name,
                            Owner = r.Node.RevInfo.Owner,
                            CreationUtcTimeStamp = r.Node.RevInfo.UtcTimeStamp,
                        }).Cast<PurgeReport.Revision>().ToList(),
                    }).ToList();

                result.Add(new PurgeReport.FileType
                {
                    Extension = request.Extension,
                    BeforeDateUtc = request.BeforeDateUtc,
                    NumRevisions = items.Sum(i => i.NumRevisions),
                    StorageSizeInBytes = items.Sum(i => i.StorageSizeInBytes),
                    Items = items,
                });
            }

            return result;
        }

        static IEnumerable<FileRevision> AllFileRevisions(RepositoryState state)
        {
            return state.Changesets.SelectMany(c => FileRevisions(c.Tree, string.Empty));
        }

        static IEnumerable<FileRevision> FileRevisions(TreeNode node, string path)
        {
            if (!node.IsDirectory())
                return new[] { new FileRevision { Path = path, Node = node } };

            return node.GetChildrenCopy().SelectMany(child => FileRevisions(child, path + "/" + child.Name));
        }

        class FileRevision
        {
            internal string Path;
            internal TreeNode Node;
        }
    }

    public partial class RepositoryState
    {
        /// <summary>Revisions whose data a purge removed.</summary>
        public List<long> PurgedRevisions = new List<long>();
    }

    public partial class ServerStore
    {
        internal List<StoredPurge> LoadPurges()
        {
            return JsonStore.Read<List<StoredPurge>>(Path.Combine(mFolder, "purges.json")) ?? new List<StoredPurge>();
        }

        internal void SavePurges(List<StoredPurge> purges)
        {
            JsonStore.Write(Path.Combine(mFolder, "purges.json"), purges);
        }

        /// <summary>Whether a repository of the server other than repInfo loads the blob (blobs are per server, named by content).</summary>
        internal bool IsBlobUsedElsewhere(RepositoryInfo repInfo, string hash)
        {
            return GetRepositories().Where(r => r.Id.id != repInfo.Id.id).Select(LoadRepository).Any(state =>
                state.Changesets.SelectMany(c => Replicator.AllNodes(c.Tree)).Any(n => n.RevInfo.Hash == hash
                    && !state.PurgedRevisions.Contains(n.RevInfo.Id) && !state.ArchivedRevisions.Contains(n.RevInfo.Id)));
        }
    }

    class StoredPurge
    {
        public Guid Id;
        public long RepositoryId;
        public string RepositoryName;
        public SEID Owner;
        public PurgeStatus Status;
        public DateTime RegisteredUtcTimeStamp;
        public DateTime StartUtcTimeStamp;
        public DateTime FinishedUtcTimeStamp;
        public List<PurgeFileTypeRequest> Requests;
        /// <summary>What the purge removed, kept once it has run.</summary>
        public List<PurgeReport.FileType> FileTypes;
    }

    class StoredRevision : PurgeReport.Revision
    {
        public long RevisionId;
    }
}
