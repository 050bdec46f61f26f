// Stand-in for the vendor's client library: update runs (launcher, results, progress counters, notifier) and workspace path helpers.
namespace Codice.Client.Commands
{
    /// <summary>Snapshot of the progress of an update.</summary>
    public class UpdateOperationStatus
    {
        public long TotalSize { get; set; }
        public long UpdatedSize { get; set; }
        public long TotalFiles { get; set; }
        public long UpdatedFiles { get; set; }
        public bool IsCalculating { get; set; }
        public bool IsFinished { get; set; }

        public UpdateOperationStatus Clone()
        {
            return (UpdateOperationStatus)MemberwiseClone();
        }
    }
}

namespace Codice.Client.BaseCommands
{
    using Codice.CM.Common.Selectors;

    /// <summary>
    /// Notifier an update reports to: it keeps the last message and the progress counters so
    /// that another thread can draw the progress.
    /// </summary>
    public class UpdateNotifier : ICmdNotifier
    {
        public UpdateOperationStatus GetUpdateStatus()
        {
            lock (mLock)
                return mStatus.Clone();
        }

        /// <summary>Called by the update while it runs.</summary>
        public void SetUpdateStatus(UpdateOperationStatus status)
        {
            lock (mLock)
                mStatus = status == null ? new UpdateOperationStatus() : status.Clone();
        }

        public string GetNotificationMessage()
        {
            lock (mLock)
                return mLastMessage;
        }

        public void NotifyMessage(string message)
        {
            lock (mLock)
                mLastMessage = message;
        }

        public void NotifyError(string message)
        {
            lock (mLock)
                mErrors.Add(message);
        }

        public void NotifyMessageWrite(string message)
        {
            NotifyMessage(message);
        }

        public void NotifyRawMessage(string message, params object[] rawFields)
        {
            NotifyMessage(message);
        }

        public void NotifyRawError(string message, params object[] rawFields)
        {
            NotifyError(message);
        }

        public void NotifyException(Exception exception, object obj)
        {
            NotifyError(exception == null ? string.Empty : exception.Message);
        }

        public void DisplayObject(object obj)
        {
        }

        public void SetEncoding(Encoding encoding)
        {
        }

        readonly object mLock = new object();
        UpdateOperationStatus mStatus = new UpdateOperationStatus();
        string mLastMessage = string.Empty;
        readonly List<string> mErrors = new List<string>();
    }

    /// <summary>Counters and item lists a partial update fills while it runs.</summary>
    public class UpdateProgress
    {
        public class UpdatedItem
        {
            public UpdatedItem() { }

            public UpdatedItem(string path)
            {
                Path = path;
            }

            public string Path { get; set; }
        }

        public class UpdatedMovedItem
        {
            public UpdatedMovedItem() { }

            public UpdatedMovedItem(string srcPath, string dstPath)
            {
                SrcPath = srcPath;
                DstPath = dstPath;
            }

            public string SrcPath { get; set; }
            public string DstPath { get; set; }
        }

        public long SizeToDownload { get; set; }
        public long DownloadedSize { get; set; }
        public long FilesToDownload { get; set; }
        public long DownloadedFiles { get; set; }
        public long OperationsToApply { get; set; }
        public long AppliedOperations { get; set; }

        public bool IsCanceled { get; set; }
        public bool IsCalculating { get; set; }

        public string CurrentFile { get; set; }

        public List<ErrorMessage> ErrorMessages { get; } = new List<ErrorMessage>();

        public List<UpdatedItem> AddedItems { get; } = new List<UpdatedItem>();
        public List<UpdatedItem> ChangedItems { get; } = new List<UpdatedItem>();
        public List<UpdatedItem> DeletedItems { get; } = new List<UpdatedItem>();
        public List<UpdatedMovedItem> MovedItems { get; } = new List<UpdatedMovedItem>();

        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    /// <summary>Result of an update: the report lines (errors and warnings).</summary>
    public interface IUpdateResult
    {
        bool HasErrors();
        IList<ReportLine> GetMessages();
    }

    /// <summary>The report of one update run.</summary>
    public class UpdateResult : IUpdateResult
    {
        public UpdateResult()
        {
        }

        public UpdateResult(IEnumerable<ReportLine> lines)
        {
            if (lines != null)
                mLines.AddRange(lines);
        }

        public void Add(ReportLine line)
        {
            mLines.Add(line);
        }

        public bool HasErrors()
        {
            return mLines.Any(l => l.Severity == ReportSeverity.Error);
        }

        public IList<ReportLine> GetMessages()
        {
            return mLines;
        }

        readonly List<ReportLine> mLines = new List<ReportLine>();
    }

    /// <summary>Runs an update of a workspace (or of a path in it).</summary>
    public class UpdateLauncher
    {
        public UpdateLauncher(WorkspaceInfo wkInfo, UpdateFlags flags, ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mFlags = flags;
            mNotifier = notifier;
        }

        public UpdateResult Launch(string path)
        {
            return Launch(path, null, null, null, null);
        }

        public UpdateResult Launch(
            string path,
            string formatString,
            XmlOutputConfig xmlConfig,
            IRunMergeDuringUpdate mergeController,
            WorkspaceSelector selector)
        {
            if (mWkInfo != null)
            {
                return WorkspaceLoader.Update(mWkInfo, selector, new PendingWorkspace(mWkInfo).ToCmPath(path),
                    true, formatString, xmlConfig, mFlags, mNotifier, null, mergeController);
            }

            // Without a workspace, every workspace below the folder is updated.
            UpdateResult result = new UpdateResult();
            foreach (WorkspaceInfo wkInfo in WorkspaceStore.GetAll().Where(
                wk => wk.ClientPath.StartsWith(path.TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar)))
                WorkspaceLoader.Update(wkInfo, null, null, true, formatString, xmlConfig, mFlags, mNotifier, null, mergeController);
            return result;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly UpdateFlags mFlags;
        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Queries over UpdateFlags.</summary>
    public static class CheckUpdateFlags
    {
        public static bool IsSet(UpdateFlags flags, UpdateFlags flag)
        {
            return (flags & flag) == flag;
        }

        public static bool IsSilent(UpdateFlags flags)
        {
            return IsSet(flags, UpdateFlags.Silent);
        }

        public static bool IsVerbose(UpdateFlags flags)
        {
            return IsSet(flags, UpdateFlags.Verbose);
        }

        public static bool IsMachineReadable(UpdateFlags flags)
        {
            return IsSet(flags, UpdateFlags.MachineReadable);
        }

        /// <summary>
        /// One workspace is updated unless the update walks the workspace tree (RecurseWktree),
        /// which updates every workspace found below the path.
        /// </summary>
        public static bool IsSingleWorkspaceUpdate(UpdateFlags flags)
        {
            return !IsSet(flags, UpdateFlags.RecurseWktree);
        }
    }
}

namespace Codice.Client.BaseCommands.Update
{
    /// <summary>Text of the current stage of a partial update.</summary>
    public static class UpdateProgressRender
    {
        public static string GetProgressString(UpdateProgress progress)
        {
            if (progress == null)
                return string.Empty;

            if (progress.IsCanceled)
                return "Canceled";

            if (progress.IsCalculating)
                return "Calculating";

            if (progress.FilesToDownload > 0 && progress.DownloadedFiles < progress.FilesToDownload)
            {
                return string.Format("Downloading {0}/{1} files ({2}%)",
                    progress.DownloadedFiles, progress.FilesToDownload,
                    Percent(progress.DownloadedSize, progress.SizeToDownload));
            }

            if (progress.OperationsToApply > 0)
            {
                return string.Format("Applying {0}/{1} operations",
                    progress.AppliedOperations, progress.OperationsToApply);
            }

            return "Updating";
        }

        static long Percent(long done, long total)
        {
            if (total <= 0)
                return 100;

            return Math.Min(100, done * 100 / total);
        }
    }

}

namespace Codice.Client.GameUI.Update
{
    /// <summary>One item updated by a partial update (XML output).</summary>
    [Serializable]
    public class UpdatedItem
    {
        public enum Type
        {
            ADDED,
            CHANGED,
            DELETED,
            MOVED,
        }

        public UpdatedItem()
        {
        }

        public UpdatedItem(string path, RevisionInfo revInfo, Type type)
            : this(path, null, revInfo, type)
        {
        }

        public UpdatedItem(string path, string srcPath, RevisionInfo revInfo, Type type)
        {
            Path = path;
            SrcPath = srcPath;
            Action = type;
            if (revInfo != null)
            {
                RevisionId = revInfo.Id;
                ChangesetId = revInfo.Changeset;
            }
        }

        public string Path;
        public string SrcPath;
        public Type Action;
        public long RevisionId = -1;
        public long ChangesetId = -1;
    }

    /// <summary>The items updated by a partial update (XML output).</summary>
    [Serializable]
    public class UpdatedItems
    {
        public List<UpdatedItem> List = new List<UpdatedItem>();
    }
}

namespace Codice.Client.Common
{
    /// <summary>
    /// Conversions between workspace paths (on disk) and repository paths ("/dir/file", always
    /// with '/').
    /// </summary>
    public static class WorkspacePath
    {
        public const char CM_SEPARATOR = '/';

        /// <summary>
        /// A repository path starts with '/'. Where '/' also starts local paths, an existing local
        /// file or directory inside a workspace is taken as a local path.
        /// </summary>
        public static bool IsServerPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != CM_SEPARATOR)
                return false;

            if (System.IO.Path.DirectorySeparatorChar != CM_SEPARATOR)
                return true;

            return !System.IO.Directory.Exists(path) && !System.IO.File.Exists(path)
                || Store.WorkspaceStore.FindByPath(path) == null;
        }

        public static char GetDirectorySeparator(string path)
        {
            if (!string.IsNullOrEmpty(path) && path.IndexOf('\\') >= 0 && path.IndexOf('/') < 0)
                return '\\';

            if (!string.IsNullOrEmpty(path) && path.IndexOf('/') >= 0)
                return '/';

            return System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>"/a/b" inside wkPath → wkPath + sep + "a" + sep + "b".</summary>
        public static string GetWorkspacePathFromCmPath(string wkPath, string cmPath, char separator)
        {
            string relative = GetWorkspaceRelativePathFromCmPath(cmPath, separator);
            if (string.IsNullOrEmpty(wkPath))
                return relative;

            string root = wkPath.TrimEnd('/', '\\');
            if (relative == separator.ToString())
                return root;

            return root + relative;
        }

        /// <summary>"/a/b" → sep + "a" + sep + "b".</summary>
        public static string GetWorkspaceRelativePathFromCmPath(string cmPath, char separator)
        {
            if (string.IsNullOrEmpty(cmPath))
                return separator.ToString();

            string path = cmPath.Replace(CM_SEPARATOR, separator);
            if (path[0] != separator)
                path = separator + path;

            return path;
        }

        /// <summary>A path under wkPath → its repository path ("/a/b"); throws if outside.</summary>
        public static string CmPathFromWorkspacePath(string path, string wkPath)
        {
            string result = ClientToCM(path, wkPath);
            if (result == null)
                throw new CmException("NOT_VALID_CM_PATH", path);

            return result;
        }

        /// <summary>A path under wkPath → its repository path ("/a/b"); null if outside.</summary>
        public static string ClientToCM(string path, string wkPath)
        {
            if (path == null || wkPath == null)
                return null;

            string fullPath = System.IO.Path.IsPathRooted(path)
                ? path
                : System.IO.Path.GetFullPath(System.IO.Path.Combine(wkPath, path));

            string root = wkPath.TrimEnd('/', '\\');
            StringComparison comparison = PathComparison();

            if (string.Equals(fullPath.TrimEnd('/', '\\'), root, comparison))
                return CM_SEPARATOR.ToString();

            if (!fullPath.StartsWith(root, comparison))
                return null;

            string rest = fullPath.Substring(root.Length);
            if (rest.Length == 0 || (rest[0] != '/' && rest[0] != '\\'))
                return null;

            return rest.Replace('\\', CM_SEPARATOR).TrimEnd(CM_SEPARATOR);
        }

        static StringComparison PathComparison()
        {
            return OperatingSystem.IsWindows() || OperatingSystem.IsMacOS()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
        }
    }
}
