// Stand-in for the vendor's client library: archiving revision data to an outside folder and restoring it.
using System.IO;

namespace Codice.Client.Common.Store
{
    public partial class RepositoryState
    {
        /// <summary>Revisions whose data was moved to an archive folder.</summary>
        public List<long> ArchivedRevisions = new List<long>();
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Moves the data of a file revision (path#cs:N of a workspace, or serverpath:/p#cs:N@rep) to a folder, or back.</summary>
    public class ArchiveCmdImpl : NotifierCmdImpl
    {
        public ArchiveCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void Archive(string spec, string folder, bool bRestore)
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(Environment.CurrentDirectory);
            PathBasedRevSpec revSpec = SpecParser.ParseRevSpec(false, spec,
                wkInfo == null ? null : WorkspaceStore.Load(wkInfo).Server, null) as PathBasedRevSpec;
            if (revSpec == null)
                throw new CmClientException("INCORRECTSPEC", spec);

            string cmPath = revSpec.path;
            if (revSpec is PathUserRevSpec)
            {
                PendingWorkspace wk = PendingWorkspace.ForPath(revSpec.path);
                wkInfo = wk.WkInfo;
                cmPath = wk.ToCmPath(revSpec.path);
            }
            RepositoryInfo repInfo = RepositoryState.Resolve(revSpec.repSpec,
                wkInfo == null ? null : WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo)), spec);
            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState state = store.LoadRepository(repInfo);

            long csNumber = revSpec.csNumber != null ? long.Parse(revSpec.csNumber)
                : revSpec.brName != null ? state.GetBranch(revSpec.brName).Changeset
                : WorkspaceStore.Load(wkInfo).ChangesetId;
            TreeNodePath node = state.Walk(state.GetChangeset(csNumber).Tree, "/").FirstOrDefault(n => n.Path == cmPath);
            if (node == null || node.Node.IsDirectory())
                throw new CmException("CMD_ITEM_DOES_NOT_EXIST", spec);

            RevisionInfo rev = node.Node.RevInfo;
            string blob = store.GetBlobPath(rev.Hash), archived = Path.Combine(folder, rev.Hash);
            if (bRestore != state.ArchivedRevisions.Contains(rev.Id))
                throw new CmException(bRestore ? "REVISION_NOT_ARCHIVED" : "REVISION_ALREADY_ARCHIVED", spec);

            if (bRestore)
            {
                File.Copy(archived, blob, true);
                state.ArchivedRevisions.Remove(rev.Id);
            }
            else
            {
                Directory.CreateDirectory(folder);
                File.Copy(blob, archived, true);
                state.ArchivedRevisions.Add(rev.Id);
                // Data another revision still loads, here or in another repository of the server, stays too.
                if (!state.Changesets.SelectMany(c => state.Walk(c.Tree, "/"))
                    .Any(n => n.Node.RevInfo.Hash == rev.Hash && !state.ArchivedRevisions.Contains(n.Node.RevInfo.Id))
                    && !store.IsBlobUsedElsewhere(repInfo, rev.Hash))
                    File.Delete(blob);
            }
            store.SaveRepository(repInfo, state);

            mNotifier.NotifyMessage(BaseCommandsLocalization.GetString(
                bRestore ? "REVISION_RESTORED" : "REVISION_ARCHIVED", "revid:" + rev.Id, spec, archived));
        }
    }
}
