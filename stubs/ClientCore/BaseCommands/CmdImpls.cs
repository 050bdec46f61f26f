// Stand-in for the vendor's client library: the per-command implementations (add, annotate, branch, code review, patch, query, repository, revert, undelete, xlink...).
namespace Codice.Client.BaseCommands
{
    /// <summary>Base of the command implementations: keeps the notifier they report to.</summary>
    public abstract class NotifierCmdImpl
    {
        protected NotifierCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>The notifier given to the constructor; may be null.</summary>
        public ICmdNotifier Notifier
        {
            get { return mNotifier; }
        }

        protected readonly ICmdNotifier mNotifier;
    }

    /// <summary>Adds private items to version control.</summary>
    public partial class AddCmdImpl : NotifierCmdImpl
    {
        public AddCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Per-item output format ({0} = path) and error format; null prints nothing.</summary>
        public void SetFormatStrings(string infoFormat, string errorFormat)
        {
            InfoFormat = infoFormat;
            ErrorFormat = errorFormat;
        }

        public string InfoFormat { get; private set; }
        public string ErrorFormat { get; private set; }

    }

    /// <summary>Annotates (blames) the lines of a file revision.</summary>
    public class AnnotateCmdImpl : NotifierCmdImpl
    {
        public AnnotateCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Resolves a path or revision spec to the revision and its repository.</summary>
        public void SolveAnnotateSpec(
            string spec,
            string path,
            IUnityOrgResolver unityOrgResolver,
            out RevisionInfo revInfo,
            out RepositorySpec repSpec)
        {
            revInfo = null;
            repSpec = null;
            throw new NotImplementedException();
        }

        public List<AnnotateInfo> Annotate(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            bool bEnableStats,
            string comparisonMethod,
            string encoding)
        {
            throw new NotImplementedException();
        }

        public List<AnnotateInfo> AnnotateOnServer(
            string remoteRepSpec,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            bool bEnableStats,
            string comparisonMethod,
            string encoding,
            IUnityOrgResolver unityOrgResolver)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Applies a patch file to a workspace.</summary>
    public class ApplyPatchCmdImpl : NotifierCmdImpl
    {
        public ApplyPatchCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Returns the exit code of the patch tool.</summary>
        public int ApplyPatch(string patchFile, string patchExecutable, string wkPath)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Creates a patch file from the differences between two changesets.</summary>
    public class CreatePatchCmdImpl : NotifierCmdImpl
    {
        public CreatePatchCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void CreatePatch(
            IBaseCommands baseCommands,
            string diffExecutable,
            long srcChangesetId,
            long dstChangesetId,
            RepositoryInfo repInfo,
            string outputFile)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Runs "find" queries, on the workspace's repository unless the query names one.</summary>
    public partial class FindQueryCmdImpl
    {
        public FindQueryCmdImpl(WorkspaceInfo wkInfo, ICmdNotifier notifier, string dateFormat)
        {
            WkInfo = wkInfo;
            Notifier = notifier;
            DateFormat = dateFormat;
        }

        public WorkspaceInfo WkInfo { get; private set; }
        public ICmdNotifier Notifier { get; private set; }
        public string DateFormat { get; private set; }

    }

    /// <summary>Repository operations: create and rename.</summary>
    public class RepositoryCmdImpl : NotifierCmdImpl
    {
        public RepositoryCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public RepositoryInfo CreateRepository(RepositorySpec repSpec, RepositoryType type)
        {
            return TriggerRunner.Around(repSpec.Server, EnumTriggerType.mkrep,
                () => ServerStore.For(repSpec.Server).CreateRepository(repSpec.Name, type), mNotifier,
                "CM_REPOSITORY_NAME", repSpec.Name);
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.rnrep,
                () => ServerStore.For(repInfo.Server).RenameRepository(repInfo, newName), mNotifier,
                "CM_REPOSITORY_NAME", repInfo.Name, "CM_REPOSITORY_NEW_NAME", newName);
        }

        public List<RepositoryInfo> GetRepositories(string server)
        {
            return ServerStore.For(server).GetRepositories();
        }

        /// <summary>Plugs in a repository database of the server (one deleted before) under a name.</summary>
        public RepositoryInfo AddRepository(string database, string repName, string server)
        {
            return ServerStore.For(server).AddRepository(database, repName);
        }
    }


    /// <summary>Brings back a deleted item into the workspace.</summary>
    public class UndeleteCmdImpl : NotifierCmdImpl
    {
        public UndeleteCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void Undelete(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            RevSpec revSpec,
            string destinationPath)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>Downloads the content of revisions to files (cat / getfile).</summary>
    public class GetFileCmdImpl : NotifierCmdImpl
    {
        public GetFileCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public bool IsOnDebugMode { get; private set; }
        public bool SaveSymlinkContentToFile { get; private set; }

        public void SetIsOnDebugMode(bool bDebug)
        {
            IsOnDebugMode = bDebug;
        }

        /// <summary>For a symlink, write its target as the file content.</summary>
        public void SetSaveSymlinkContentToFile(bool bSave)
        {
            SaveSymlinkContentToFile = bSave;
        }

        /// <summary>
        /// Downloads revInfos[i] of repSpecs[i] into outputFiles[i]; one result per entry, with an
        /// error text when that download failed.
        /// </summary>
        public IList<DownloadFileInfo> DownloadRevisionDatas(
            RepositorySpec[] repSpecs,
            RevisionInfo[] revInfos,
            string[] outputFiles)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Codice.CM.Common.FileSystem
{
    /// <summary>Reverts a workspace item to the content of another revision.</summary>
    public class RevertCmdImpl : NotifierCmdImpl
    {
        RevertCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public static RevertCmdImpl Build(ICmdNotifier notifier)
        {
            return new RevertCmdImpl(notifier);
        }

        public void Revert(
            string path,
            WorkspaceInfo wkInfo,
            RevisionInfo workspaceRevision,
            RevisionInfo targetRevision,
            RevSpec targetRevSpec,
            string spec)
        {
            throw new NotImplementedException();
        }
    }
}
