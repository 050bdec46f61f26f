// Stand-in for the vendor's client library: the replication log a repository keeps of the replications into it.
namespace Codice.Client.Common.Store
{
    /// <summary>
    /// One replication into the repository: GUID, Repository and Server name its source. Package
    /// stays false: replication here always reads the source repository, never a package file.
    /// </summary>
    public class ReplicationLogState : ObjectInfo
    {
        public string Server;
        public string Repository;
        public bool Package;
    }

    public partial class RepositoryState
    {
        public List<ReplicationLogState> ReplicationLogs = new List<ReplicationLogState>();

        internal void AddReplicationLog(RepositoryInfo srcRep)
        {
            ReplicationLogs.Add(new ReplicationLogState
            {
                Id = NewObjectId(),
                GUID = srcRep.GUID,
                Server = srcRep.Server,
                Repository = srcRep.Name,
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
            });
        }
    }
}
