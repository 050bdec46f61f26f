// Stand-in for the vendor's client library: the content jobs (cat, annotate, revert, undelete, history, the workspace tree) answered from the changeset trees and blobs.
using System.IO;
using Codice.Client.Common.Store;
using Codice.CM.Common.Info;

namespace Codice.Client.Common
{
    public partial class SpecResolver
    {
        /// <summary>One revision per spec, null where the spec names none.</summary>
        public List<RevisionInfo> GetRevisionInfosFromSpec(RepositorySpec repSpec, IList<BaseRevSpec> specs)
        {
            return specs.Select(s => ResolveRevision(s, repSpec)).ToList();
        }

        RevisionInfo ResolveRevision(BaseRevSpec spec, RepositorySpec repSpec)
        {
            if (spec.repSpec == null && repSpec != null)
                spec.repSpec = repSpec;
            RepositoryInfo repInfo;
            RevisionInfo result = Revisions.Resolve(spec, mDefaultRep ?? Revisions.CurrentRepository(), out repInfo);
            // The spec now names the repository it was found in, for the caller's next lookups.
            if (spec.repSpec == null && !(spec is PathUserRevSpec))
                spec.repSpec = repInfo.GetRepSpec();
            return result;
        }
    }
}

namespace Codice.Client.Common.Store
{
    public static partial class Revisions
    {
        /// <summary>The repository of the workspace at the current directory; null outside one.</summary>
        public static RepositoryInfo CurrentRepository()
        {
            WorkspaceInfo wkInfo = WorkspaceStore.FindByPath(Environment.CurrentDirectory);
            return wkInfo == null ? null : WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo));
        }

        public static RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            return RepositoryState.Resolve(repSpec, CurrentRepository(), repSpec == null ? string.Empty : repSpec.ToString());
        }

        /// <summary>
        /// For each line of the revision, then of the local file when there is one, the revision that last
        /// changed it (a local line has changeset -1). Lines compare as the comparison method says
        /// (ignoring end of lines and/or white space), read in the given encoding (UTF-8 without one).
        /// </summary>
        public static List<AnnotateInfo> Annotate(
            RepositoryInfo repInfo, RevisionInfo rev, string localFile, string comparisonMethod, string encoding)
        {
            Codice.CM.Client.Differences.ComparisonMethodTypes method;
            Codice.CM.Client.Differences.ComparisonMethod.TryGetTypeFromString(comparisonMethod, out method);
            Encoding textEncoding = EncodingManager.GetEncodingFromType(encoding) ?? Encoding.UTF8;

            List<KeyValuePair<RevisionInfo, byte[]>> versions = RepositoryState.Of(repInfo).GetItemRevisions(rev)
                .Select(each => new KeyValuePair<RevisionInfo, byte[]>(each, ReadContent(repInfo, each))).ToList();
            if (localFile != null)
                versions.Add(new KeyValuePair<RevisionInfo, byte[]>(new RevisionInfo
                {
                    Id = -1, ItemId = rev.ItemId, ParentId = rev.Id, BranchId = -1, Changeset = -1, Type = rev.Type,
                    Owner = UserInfo.Get().GetCurrentSEID(), UtcTimeStamp = File.GetLastWriteTimeUtc(localFile),
                    Comment = string.Empty, RepId = rev.RepId,
                }, File.ReadAllBytes(localFile)));

            List<AnnotateInfo> result = new List<AnnotateInfo>();
            string[] previous = new string[0];
            foreach (KeyValuePair<RevisionInfo, byte[]> each in versions)
            {
                string text = textEncoding.GetString(each.Value);
                List<string> lines = text.Split('\n').Select(line => line + "\n").ToList();
                lines[lines.Count - 1] = lines[lines.Count - 1].TrimEnd('\n');
                if (lines[lines.Count - 1].Length == 0)
                    lines.RemoveAt(lines.Count - 1);
                string[] keys = lines.Select(line => CompareKey(line, method)).ToArray();
                int[] match = LineDiff.Match(previous, keys);
                result = lines.Select((line, i) => match[i] >= 0
                    ? new AnnotateInfo(result[match[i]].Rev, line, false)
                    : new AnnotateInfo(each.Key, line, false)).ToList();
                previous = keys;
            }
            return result;
        }

        /// <summary>What of a line (with its end of line) is compared: without the end of line and/or without white space.</summary>
        static string CompareKey(string line, Codice.CM.Client.Differences.ComparisonMethodTypes method)
        {
            if ((method & Codice.CM.Client.Differences.ComparisonMethodTypes.IgnoreEol) != 0)
                line = line.TrimEnd('\r', '\n');
            if ((method & Codice.CM.Client.Differences.ComparisonMethodTypes.IgnoreWhitespaces) != 0)
                line = new string(line.Where(c => c == '\r' || c == '\n' || !char.IsWhiteSpace(c)).ToArray());
            return line;
        }

        /// <summary>Writes the content of a revision where the workspace has the item, as a checkout.</summary>
        public static void LoadIntoWorkspace(string path, RepositoryInfo repInfo, RevisionInfo rev)
        {
            if (rev.Type == EnumRevisionType.Directory)
                throw new CmException("GET_REVISION_DIRECTORY_NOT_SUPPORTED");
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            wk.Checkout(path);
            File.WriteAllBytes(Path.GetFullPath(path), ReadContent(repInfo, rev));
            wk.Save();
        }
    }

    /// <summary>Which lines two texts share, by their longest common subsequence.</summary>
    public static class LineDiff
    {
        /// <summary>For each line of b, the index of the same line in a; -1 for a line a does not have.</summary>
        public static int[] Match(string[] a, string[] b)
        {
            int[,] common = new int[a.Length + 1, b.Length + 1];
            for (int i = a.Length - 1; i >= 0; i--)
                for (int j = b.Length - 1; j >= 0; j--)
                    common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);

            int[] result = Enumerable.Repeat(-1, b.Length).ToArray();
            for (int i = 0, j = 0; i < a.Length && j < b.Length;)
            {
                if (a[i] == b[j])
                    result[j++] = i++;
                else if (common[i + 1, j] >= common[i, j + 1])
                    i++;
                else
                    j++;
            }
            return result;
        }

        /// <summary>The lines of a not in b ("-") and of b not in a ("+"), in order.</summary>
        public static List<string> Unified(string[] a, string[] b)
        {
            int[] match = Match(a, b);
            List<string> result = new List<string>();
            int nextA = 0;
            for (int j = 0; j <= b.Length; j++)
            {
                int nextMatch = match.Skip(j).Where(i => i >= 0).DefaultIfEmpty(a.Length).First();
                for (; nextA < nextMatch; nextA++)
                    result.Add("- " + a[nextA]);
                if (j == b.Length)
                    break;
                if (match[j] < 0)
                    result.Add("+ " + b[j]);
                else
                    nextA = match[j] + 1;
            }
            return result;
        }
    }
}

namespace Codice.Client.BaseCommands
{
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
            BaseRevSpec revSpec = SpecParser.ParseRevSpec(
                false, spec, ClientConfig.Get().GetWorkspaceServer(), unityOrgResolver);
            if (revSpec == null)
                throw new CmException("INCORRECTSPEC", spec);
            RepositoryInfo repInfo;
            revInfo = Revisions.Resolve(revSpec, Revisions.CurrentRepository(), out repInfo);
            if (revInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);
            repSpec = repInfo.GetRepSpec();
        }

        public List<AnnotateInfo> Annotate(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            bool bEnableStats,
            string comparisonMethod,
            string encoding)
        {
            // A workspace path without a selector annotates the file as it is on disk.
            PathUserRevSpec pathSpec = SpecParser.ParseRevSpec(
                false, path, ClientConfig.Get().GetWorkspaceServer(), null) as PathUserRevSpec;
            string localFile = pathSpec == null || pathSpec.repSpec != null || pathSpec.brName != null
                || pathSpec.lbName != null || pathSpec.csNumber != null || !File.Exists(pathSpec.path) ? null : pathSpec.path;
            return Revisions.Annotate(Revisions.GetRepInfo(repSpec), revInfo, localFile, comparisonMethod, encoding);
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
            return Revisions.Annotate(Revisions.GetRepInfo(repSpec), revInfo, null, comparisonMethod, encoding);
        }
    }

    /// <summary>Brings back a deleted item into the workspace, as an added item with its old content.</summary>
    public class UndeleteCmdImpl : NotifierCmdImpl
    {
        public UndeleteCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void Undelete(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            RevSpec revSpec,
            string destinationPath)
        {
            RepositoryInfo repInfo;
            RevisionInfo rev = Revisions.Resolve(revSpec, Revisions.GetRepInfo(repSpec), out repInfo);
            if (rev == null)
                throw new CmException("REVISION_CANT_BE_FOUND", revSpec.ToString());

            PendingWorkspace wk = new PendingWorkspace(wkInfo);
            if (File.Exists(destinationPath) || Directory.Exists(destinationPath))
                throw new CmException("WK_PATH_ALREADY_EXISTS", destinationPath);
            // Refuses a destination outside the workspace.
            wk.ToCmPath(destinationPath);
            wk.Restore(RepositoryState.Of(repInfo).FindRevision(rev.Id).Node, destinationPath);
            wk.Add(destinationPath, true);
            wk.Save();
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
            List<DownloadFileInfo> result = new List<DownloadFileInfo>();
            for (int i = 0; i < revInfos.Length; i++)
            {
                DownloadFileInfo info = new DownloadFileInfo
                {
                    repSpec = repSpecs[i], revInfo = revInfos[i], outputFile = outputFiles[i],
                };
                result.Add(info);
                if (revInfos[i] == null)
                    continue;
                try
                {
                    RepositoryInfo repInfo = Revisions.GetRepInfo(repSpecs[i]);
                    File.WriteAllBytes(outputFiles[i], Revisions.ReadContent(repInfo, revInfos[i]));
                }
                catch (Exception ex) when (ex is CmException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    info.error = ex.Message;
                }
            }
            return result;
        }
    }
}

namespace Codice.CM.Common.FileSystem
{
    /// <summary>Reverts a workspace item to the content of another revision: a checkout with that content.</summary>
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
            Revisions.LoadIntoWorkspace(path, Revisions.GetRepInfo(targetRevSpec.repSpec), targetRevision);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public partial class BaseCommandsImpl
    {
        public WorkspaceTreeNode GetWorkspaceTreeNodeFromPath(string path)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().WkGetWorkspaceTreeNode(path);
        }

        public List<ClientDiff> DiffChangeset(RepositoryInfo repInfo, long srcChangesetId, long dstChangesetId)
        {
            return Revisions.Diff(repInfo, srcChangesetId, dstChangesetId);
        }

        /// <summary>Null when the repository has no such revision.</summary>
        public RevisionInfo GetRevision(RepositoryInfo repInfo, long revisionId)
        {
            TreeNodePath found = RepositoryState.Of(repInfo).FindRevision(revisionId);
            return found == null ? null : found.Node.RevInfo;
        }

        public void GetRevision(RepositorySpec repSpec, string destFile, RevisionInfo revInfo)
        {
            File.WriteAllBytes(destFile, Revisions.ReadContent(Revisions.GetRepInfo(repSpec), revInfo));
        }

        public TreeContent GetSelectorContent(string selector, string path, bool bRecursive)
        {
            return Revisions.GetSelectorContent(selector, path, bRecursive);
        }

        public ItemHistory GetRevisionHistory(RepositoryInfo repInfo, long itemId)
        {
            return Revisions.GetHistory(repInfo, itemId);
        }

        public ItemHistory GetRevisionHistory(string wkPath, bool bProcessSymlinks)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(wkPath);
            WkItem item = wk.GetItem(wkPath);
            if (item.Node == null)
                throw new CmException("ITEM_NOT_FOUND", wkPath);
            return Revisions.GetHistory(WorkspaceStore.GetRepository(wk.State), item.Node.RevInfo.ItemId);
        }

        public void Revert(string path, WorkspaceInfo wkInfo, RevisionInfo currentRevision, RevisionInfo targetRevision, string repSpec)
        {
            Revisions.LoadIntoWorkspace(path, WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo)), targetRevision);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Sets the revision type (binary or text) of a controlled file, in every changeset and in its workspace.</summary>
    public class ChangeRevisionTypeCmdImpl : NotifierCmdImpl
    {
        public ChangeRevisionTypeCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void ChangeRevisionType(string path, EnumRevisionType type)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            WkItem item = wk.GetItem(path);
            if (item.Node == null || item.IsDir)
                throw new CmException("ITEM_NOT_FOUND", path);

            long itemId = item.Node.RevInfo.ItemId;
            RepositoryState.Edit(WorkspaceStore.GetRepository(wk.State), state =>
            {
                foreach (ChangesetState cset in state.Changesets)
                    SetType(cset.Tree, itemId, type);
                return state;
            });
            SetType(wk.State.Tree, itemId, type);
            wk.Save();
        }

        static void SetType(TreeNode tree, long itemId, EnumRevisionType type)
        {
            TreeNodePath found = RepositoryState.FindItem(tree, itemId);
            if (found != null)
                found.Node.RevInfo.Type = type;
        }
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Applies a patch file to a workspace.</summary>
    public class ApplyPatchCmdImpl : NotifierCmdImpl
    {
        public ApplyPatchCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Returns the exit code of the patch tool (run in the workspace, paths "a/..." and "b/...").</summary>
        public int ApplyPatch(string patchFile, string patchExecutable, string wkPath)
        {
            string output;
            int result = Patches.Run(patchExecutable, wkPath, out output, "-p1", "-i", Path.GetFullPath(patchFile));
            if (mNotifier != null && output.Length > 0)
                mNotifier.NotifyMessageWrite(output);
            return result;
        }
    }

    /// <summary>Creates a unified patch of the files that differ between two changesets.</summary>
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
            string tmpDir = Directory.CreateTempSubdirectory("cmpatch").FullName;
            try
            {
                StringBuilder patch = new StringBuilder();
                // A moved file is a Git-style rename (which patch applies), followed by its changes from the old path.
                Dictionary<long, string> movedFrom = new Dictionary<long, string>();
                foreach (ClientDiff clientDiff in Revisions.Diff(repInfo, srcChangesetId, dstChangesetId))
                {
                    Difference diff = clientDiff.Diff;
                    if (diff.IsDirectory)
                        continue;
                    DiffMoved moved = diff as DiffMoved;
                    if (moved != null)
                    {
                        movedFrom[moved.ItemId] = moved.SrcPath;
                        patch.AppendFormat("diff --git a{0} b{1}\nrename from {2}\nrename to {3}\n",
                            moved.SrcPath, moved.DstPath, moved.SrcPath.Substring(1), moved.DstPath.Substring(1));
                        continue;
                    }
                    string oldFile = Write(tmpDir, "old", repInfo, diff.Status == Difference.DiffNodeStatus.Added ? null : diff.Base);
                    string newFile = Write(tmpDir, "new", repInfo, diff.Status == Difference.DiffNodeStatus.Deleted ? null : diff.RevInfo);
                    string output;
                    // A deleted file goes to /dev/null, so that patch removes it.
                    Patches.Run(diffExecutable, tmpDir, out output, "-u",
                        "--label", "a" + movedFrom.GetValueOrDefault(diff.RevInfo.ItemId, diff.Path),
                        "--label", diff.Status == Difference.DiffNodeStatus.Deleted ? "/dev/null" : "b" + diff.Path, oldFile, newFile);
                    patch.Append(output);
                }
                File.WriteAllText(outputFile, patch.ToString());
            }
            finally
            {
                Directory.Delete(tmpDir, true);
            }
        }

        static string Write(string dir, string name, RepositoryInfo repInfo, RevisionInfo rev)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, rev == null ? new byte[0] : Revisions.ReadContent(repInfo, rev));
            return path;
        }
    }

    static class Patches
    {
        internal static int Run(string executable, string workingDir, out string output, params string[] args)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(executable)
            {
                WorkingDirectory = workingDir,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
