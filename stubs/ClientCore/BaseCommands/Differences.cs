// Stand-in for the vendor's client library: differences between trees (diff, diff metrics, downloads) and file permission text.
namespace Codice.CM.Client.Differences
{
    /// <summary>Turns the file system protection of an item into text.</summary>
    public static class FSProtectionConverter
    {
        /// <summary>
        /// The Unix permission bits as "rwxr-xr-x" (setuid/setgid/sticky shown as s/S and t/T, as
        /// ls does). A negative value means "no protection known" and gives an empty string.
        /// </summary>
        public static string GetUnixPermissionsString(int fsProtection)
        {
            if (fsProtection < 0)
                return string.Empty;

            char[] result = new char[9];

            for (int i = 0; i < 3; i++)
            {
                int bits = (fsProtection >> (6 - 3 * i)) & 7;
                result[3 * i] = (bits & 4) != 0 ? 'r' : '-';
                result[3 * i + 1] = (bits & 2) != 0 ? 'w' : '-';
                result[3 * i + 2] = (bits & 1) != 0 ? 'x' : '-';
            }

            ApplySpecialBit(result, 2, (fsProtection & SETUID) != 0, 's', 'S');
            ApplySpecialBit(result, 5, (fsProtection & SETGID) != 0, 's', 'S');
            ApplySpecialBit(result, 8, (fsProtection & STICKY) != 0, 't', 'T');

            return new string(result);
        }

        static void ApplySpecialBit(
            char[] text, int index, bool bSet, char withExec, char withoutExec)
        {
            if (!bSet)
                return;

            text[index] = text[index] == 'x' ? withExec : withoutExec;
        }

        const int SETUID = 0x800;  // 04000
        const int SETGID = 0x400;  // 02000
        const int STICKY = 0x200;  // 01000
    }

    /// <summary>Counts of changed, added and deleted lines between two revisions.</summary>
    public class DiffMetricsData
    {
        public DiffMetricsData() { }

        public DiffMetricsData(int changed, int added, int deleted)
        {
            Changed = changed;
            Added = added;
            Deleted = deleted;
        }

        public int Changed { get; set; }
        public int Added { get; set; }
        public int Deleted { get; set; }
    }

    /// <summary>Computes the diff metrics of two revision specs.</summary>
    public class DiffMetricsCmdImpl
    {
        public DiffMetricsCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>Null when the metrics cannot be computed.</summary>
        public DiffMetricsData ObtainDiffMetricsFromSpecs(
            string srcSpec,
            string dstSpec,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding,
            IUnityOrgResolver unityOrgResolver)
        {
            return Revisions.Metrics(ReadLines(srcSpec, unityOrgResolver), ReadLines(dstSpec, unityOrgResolver));
        }

        internal static string[] ReadLines(string spec, IUnityOrgResolver unityOrgResolver)
        {
            BaseRevSpec revSpec = SpecParser.ParseRevSpec(
                false, spec, ClientConfig.Get().GetWorkspaceServer(), unityOrgResolver);
            if (revSpec == null)
                throw new CmException("INCORRECTSPEC", spec);
            RepositoryInfo repInfo;
            RevisionInfo rev = Revisions.Resolve(revSpec, Revisions.CurrentRepository(), out repInfo);
            if (rev == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);
            return Revisions.ReadLines(repInfo, rev);
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.Differences
{
    [Flags]
    public enum DiffModifiers
    {
        None = 0,
        /// <summary>Compute the differences as they would be applied (e.g. for a patch).</summary>
        ForApplying = 1 << 0
    }

    /// <summary>Which kinds of differences the user asked for.</summary>
    public class DiffSelectedUserChanges
    {
        public bool bAdded;
        public bool bChanged;
        public bool bDeleted;
        public bool bMoved;
    }

    /// <summary>The differences between two changesets of a repository.</summary>
    public class DiffChangesetCmdImpl
    {
        public DiffChangesetCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public List<ClientDiff> Diff(
            RepositoryInfo repInfo,
            long srcChangesetId,
            long dstChangesetId,
            DiffModifiers modifiers)
        {
            return Revisions.Diff(repInfo, srcChangesetId, dstChangesetId);
        }

        /// <summary>The differences of a branch without the ones that came from merges.</summary>
        public List<ClientDiff> GetBranchWithoutMergeDifferences(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            List<ClientDiff> diffs,
            ProgressStatus progress)
        {
            return diffs.Where(d => !d.HasRelatedMerges()).ToList();
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Compares two revisions with the diff tool.</summary>
    public class DiffCmdImpl
    {
        public DiffCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        [Obsolete]
        public void DiffBySpec(
            string srcSpec,
            string dstSpec,
            string srcSymbolicName,
            string dstSymbolicName,
            string srcFile,
            string dstFile,
            string comparisonMethod,
            string encoding,
            string diffTool,
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            IToolLauncher toolLauncher,
            bool bWaitForExit)
        {
            string[] dst = dstSpec == null ? new string[0] : DiffMetricsCmdImpl.ReadLines(dstSpec, null);
            string[] src = srcSpec == null ? PreviousLines(dstSpec) : DiffMetricsCmdImpl.ReadLines(srcSpec, null);
            foreach (string line in LineDiff.Unified(src, dst))
                mNotifier.NotifyMessage(line);
        }

        /// <summary>The lines of the revision before the one a spec names; none for a first revision.</summary>
        static string[] PreviousLines(string spec)
        {
            RepositoryInfo repInfo;
            RevisionInfo rev = Revisions.Resolve(
                SpecParser.ParseRevSpec(false, spec, ClientConfig.Get().GetWorkspaceServer(), null),
                Revisions.CurrentRepository(), out repInfo);
            TreeNodePath previous = RepositoryState.Of(repInfo).FindRevision(rev.ParentId);
            return previous == null ? new string[0] : Revisions.ReadLines(repInfo, previous.Node.RevInfo);
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Writes the source and destination contents of the selected differences to a folder.</summary>
    public class DiffDownloader
    {
        public DiffDownloader(string outputDir, DiffSelectedUserChanges selectedChanges)
        {
            OutputDir = outputDir;
            SelectedChanges = selectedChanges;
        }

        public string OutputDir { get; private set; }
        public DiffSelectedUserChanges SelectedChanges { get; private set; }

        /// <summary>
        /// Writes the files of the selected differences under the output folder: the source
        /// revision in "src" and the destination one in "dst", each at its repository path.
        /// </summary>
        public void DownloadDifferences(List<ClientDiff> diffs)
        {
            foreach (ClientDiff clientDiff in diffs)
            {
                Difference diff = clientDiff.Diff;
                if (diff.IsDirectory || !IsSelected(diff.Status))
                    continue;

                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(clientDiff.Mount.RepSpec);
                Write("src", diff.Path, repInfo, diff.Base);
                if (diff.Status != Difference.DiffNodeStatus.Deleted)
                    Write("dst", diff.Path, repInfo, diff.RevInfo);
            }
        }

        bool IsSelected(Difference.DiffNodeStatus status)
        {
            switch (status)
            {
                case Difference.DiffNodeStatus.Added: return SelectedChanges.bAdded;
                case Difference.DiffNodeStatus.Deleted: return SelectedChanges.bDeleted;
                case Difference.DiffNodeStatus.Moved: return SelectedChanges.bMoved;
                default: return SelectedChanges.bChanged;
            }
        }

        void Write(string side, string cmPath, RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            if (revInfo == null || string.IsNullOrEmpty(revInfo.Hash))
                return;

            string path = System.IO.Path.Combine(OutputDir, side, cmPath.TrimStart('/'));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, Codice.Client.Common.Store.Revisions.ReadContent(repInfo, revInfo));
        }
    }
}
