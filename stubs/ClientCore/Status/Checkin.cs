// Stand-in for the vendor's client library: checkin parameters, results and progress, partial checkin, and applying local changes.
namespace Codice.Client.Commands.CheckIn
{
    /// <summary>Input of a checkin (or shelve) run.</summary>
    public class CheckinParams
    {
        public string[] paths;
        public CheckinFlags flags;
        public string comment;
        public DateTime time;
    }

    /// <summary>Progress snapshot of a running checkin.</summary>
    public class CheckinStatus
    {
        public string StatusString { get; set; }
        public long TotalSize { get; set; }
        public long TransferredSize { get; set; }
    }

    /// <summary>A checkin that runs in the background and reports its progress.</summary>
    public interface ICheckinOperation
    {
        void Run(CheckinParams ciParams);
        CheckinStatus GetCheckinStatus();
    }


    /// <summary>What a partial checkin (or shelve) created.</summary>
    public class CheckinTree
    {
        public TreeChangedNode HeadChgTree { get; set; }
        public RepositoryInfo RepInfo { get; set; }
        public long CreatedChangesetId { get; set; } = -1;
    }
}

namespace Codice.Client.GameUI.Checkin
{
    /// <summary>Counters a partial checkin fills while it runs.</summary>
    public class CheckinProgress
    {
        public enum Stage
        {
            None,
            Calculating,
            Uploading,
            Confirming,
            Finished,
        }

        public Stage CurrentStage { get; set; }
        public long SizeToUpload { get; set; }
        public long UploadedSize { get; set; }
        public long FilesToUpload { get; set; }
        public long UploadedFiles { get; set; }
        public string CurrentFile { get; set; }
        public bool IsCanceled { get; set; }

        public string GetStatusStringForCheckin()
        {
            switch (CurrentStage)
            {
                case Stage.Calculating:
                    return "Calculating";
                case Stage.Uploading:
                    return string.Format("Uploading {0}/{1} files ({2}/{3} bytes)",
                        UploadedFiles, FilesToUpload, UploadedSize, SizeToUpload);
                case Stage.Confirming:
                    return "Confirming checkin";
                case Stage.Finished:
                    return "Finished";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>Draws a line of checkin progress.</summary>
    public class CheckinUploadProgressRender
    {
        public string Render(CheckinProgress progress)
        {
            if (progress == null)
                return string.Empty;

            string status = progress.GetStatusStringForCheckin();
            if (progress.CurrentStage != CheckinProgress.Stage.Uploading || progress.SizeToUpload <= 0)
                return status;

            long percent = Math.Min(100, progress.UploadedSize * 100 / progress.SizeToUpload);
            return string.Format("{0} - {1}%", status, percent);
        }
    }

    public static class CheckinUploadProgressRenderBuilder
    {
        public static CheckinUploadProgressRender BuildCheckinUploadProgressRender()
        {
            return new CheckinUploadProgressRender();
        }
    }

    /// <summary>Prints the progress of a partial checkin every second until stopped.</summary>
    public class PrintCheckinProgress
    {
        public void Start(
            CheckinUploadProgressRender render,
            PartialCheckinCmdImpl checkinCmdImpl,
            ICmdNotifier notifier,
            bool bIsOutputRedirected,
            string wkPath)
        {
            Stop();

            mRender = render;
            mProgress = checkinCmdImpl == null ? null : checkinCmdImpl.Progress;
            mNotifier = notifier;
            mbIsOutputRedirected = bIsOutputRedirected;
            mTimer = new System.Threading.Timer(_ => Print(), null, 1000, 1000);
        }

        public void Stop()
        {
            System.Threading.Timer timer = mTimer;
            mTimer = null;
            if (timer == null)
                return;

            timer.Dispose();

            // Ends the progress line so later output starts on a fresh line.
            if (!mbIsOutputRedirected && mNotifier != null && mbPrinted)
                mNotifier.NotifyMessage(string.Empty);
        }

        void Print()
        {
            if (mNotifier == null || mRender == null || mProgress == null)
                return;

            string text = mRender.Render(mProgress);
            if (string.IsNullOrEmpty(text))
                return;

            mbPrinted = true;
            if (mbIsOutputRedirected)
                mNotifier.NotifyMessage(text);
            else
                mNotifier.NotifyMessageWrite("\r" + text);
        }

        System.Threading.Timer mTimer;
        CheckinUploadProgressRender mRender;
        CheckinProgress mProgress;
        ICmdNotifier mNotifier;
        bool mbIsOutputRedirected;
        bool mbPrinted;
    }
}

namespace Codice.Client.BaseCommands
{
    using Codice.Client.Commands.CheckIn;
    using Codice.Client.GameUI.Checkin;

    /// <summary>Options of applying local changes (locally deleted, moved, changed) to the workspace metadata.</summary>
    public class ApplyLocalChangesOptions
    {
        public ChangeTypes TypesToApply;
        public MovedMatchingOptions MatchingOptions;
        public bool bIncludeDependencies;
        public bool bTmpChangesToUndo;
        public bool bSymlinks;
        public bool bSuggestConflictResolution;
        public DependenciesOperation Operation;
    }

    /// <summary>What applying local changes did, or the dependencies that stopped it.</summary>
    public class ApplyLocalChangesResult
    {
        public IList AppliedChanges = new ArrayList();
        public IList Dependencies = new ArrayList();
    }

    /// <summary>Applies the local changes of some paths.</summary>
    public partial class ApplyLocalChangesCmdImpl
    {
        public ApplyLocalChangesCmdImpl(WorkspaceInfo wkInfo, ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mNotifier = notifier;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Applies local changes inside the current workspace transaction.</summary>
    public static partial class ApplyChanges
    {
    }

    /// <summary>Builds the apply-local options used by a partial checkin or shelve.</summary>
    public static class ApplyLocalChangesOptionsFromArguments
    {
        /// <summary>What a partial checkin applies: locally deleted, locally moved and changed items.</summary>
        public const ChangeTypes DEFAULT_TYPES_TO_APPLY =
            ChangeTypes.LocalDeleted | ChangeTypes.LocalMoved | ChangeTypes.Changed;

        public static ApplyLocalChangesOptions Get(
            bool bSuggestConflictResolution, bool bSymlinks, CommandLineArguments cla)
        {
            ApplyLocalChangesOptions result = new ApplyLocalChangesOptions();
            result.TypesToApply = DEFAULT_TYPES_TO_APPLY;
            result.bSymlinks = bSymlinks;
            result.bSuggestConflictResolution = bSuggestConflictResolution;
            result.bIncludeDependencies = cla != null && cla["--dependencies"] != null;
            result.MatchingOptions = DefaultMovedMatchingOptions.Build();
            result.Operation = DependenciesOperation.None;
            return result;
        }
    }

    /// <summary>Checks in (or shelves) a set of paths of a partial workspace.</summary>
    public partial class PartialCheckinCmdImpl
    {
        public PartialCheckinCmdImpl(ICmdNotifier notifier, WorkspaceInfo wkInfo)
        {
            mNotifier = notifier;
            mWkInfo = wkInfo;
        }

        public CheckinProgress Progress { get; } = new CheckinProgress();

        readonly ICmdNotifier mNotifier;
        readonly WorkspaceInfo mWkInfo;
    }

    /// <summary>Prints the errors a checkin skipped.</summary>
    public static class PrintCheckinIgnoredErrors
    {
        public static void Print(ICmdNotifier notifier, List<ItemError> errors, WorkspaceInfo wkInfo)
        {
            if (notifier == null || errors == null || errors.Count == 0)
                return;

            foreach (ItemError error in errors)
            {
                notifier.NotifyRawError(
                    string.Format("{0}: {1}", error.Path, error.Error), "ERROR", error.Path, error.Error);
            }
        }
    }
}

namespace Codice.CM.Common.Checkin.Partial
{
    /// <summary>Reads the paths of a partial checkin from the command line.</summary>
    public static class PartialCheckinArguments
    {
        /// <summary>
        /// Every remaining argument is a path (made full). Without arguments the current directory
        /// is used, and then conflicts are to be suggested for the whole tree below it.
        /// </summary>
        public static List<string> ReadPathsFromArguments(
            CommandLineArguments cla, bool bSymlinks, out bool bSuggestConflictResolution)
        {
            List<string> result = new List<string>();
            string argument;
            while ((argument = cla.ReadArgument()) != null)
                result.Add(System.IO.Path.GetFullPath(argument));

            bSuggestConflictResolution = result.Count == 0;
            if (result.Count == 0)
                result.Add(System.IO.Directory.GetCurrentDirectory());

            return result;
        }
    }

}

namespace Codice.Client.BaseCommands.CheckIn.Progress
{
    /// <summary>What a (full) checkin or shelve created.</summary>
    public class CheckinResult
    {
        public TreeChangedNode ChangedTree;
        public WorkspaceInfo wkInfo;
        public RepositorySpec RepSpec;
        public List<string> CreatedChangesets = new List<string>();
        public long LastCreatedChangesetId = -1;
    }
}
