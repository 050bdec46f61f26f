/*
 * Adapts three progress sources to IOperationWatcher. UpdateWatcher reads an UpdateNotifier and
 * exposes it as the command notifier. PartialUpdateWatcher derives update status from
 * UpdateProgress counters, and PartialCheckinWatcher reports checkin size progress. A null source
 * yields a default status, and the partial watchers expose no notifier.
 */
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using System.Linq;
using Codice.Client.GameUI.Checkin;

namespace Codice.Client.Api.Operations
{
    internal class UpdateWatcher : IOperationWatcher
    {
        UpdateNotifier mNotifier;

        internal UpdateWatcher(UpdateNotifier notifier)
        {
            mNotifier = notifier;
        }

        public OperationType GetOperationType()
        {
            return OperationType.Update;
        }

        public ICmdNotifier GetCmdNotifier()
        {
            return mNotifier;
        }

        public OperationStatus GetStatus()
        {
            // Without a notifier, the status is the default not-running one with null counters.
            if (mNotifier == null)
                return new UpdateStatus();

            return new UpdateStatus(mNotifier.GetUpdateStatus());
        }
    }

    internal class PartialUpdateWatcher : IOperationWatcher
    {
        UpdateProgress mUpdateProgress;

        internal PartialUpdateWatcher(UpdateProgress updateProgress)
        {
            mUpdateProgress = updateProgress;
        }

        public OperationType GetOperationType()
        {
            return OperationType.Update;
        }

        public OperationStatus GetStatus()
        {
            if (mUpdateProgress == null)
                return new UpdateStatus();

            // Message carries only the first recorded error, or null when there are none.
            return new UpdateStatus
            {
                Status = GetStatusString(),
                TotalBytes = mUpdateProgress.SizeToDownload,
                UpdatedBytes = mUpdateProgress.DownloadedSize,
                UpdatedFiles = mUpdateProgress.DownloadedFiles,
                TotalFiles = mUpdateProgress.FilesToDownload,
                Message = mUpdateProgress.ErrorMessages.FirstOrDefault()?.Error
            };
        }

        /// <summary>
        /// Checks run in order: canceled, calculating, then finished when bytes, files and
        /// operations are all fully counted. For example, 500/500 bytes, 10/10 files and 3/3
        /// operations give Finished, or Failed if any error was recorded, while 9/10 files gives
        /// Running.
        /// </summary>
        private string GetStatusString()
        {
            if (mUpdateProgress.IsCanceled)
                return UpdateStatus.CANCELED_STATUS;

            if (mUpdateProgress.IsCalculating)
                return UpdateStatus.CALCULATING_STATUS;

            bool bHasFinished = mUpdateProgress.SizeToDownload == mUpdateProgress.DownloadedSize &&
                                mUpdateProgress.FilesToDownload == mUpdateProgress.DownloadedFiles &&
                                mUpdateProgress.OperationsToApply == mUpdateProgress.AppliedOperations;

            if (bHasFinished)
            {
                if (mUpdateProgress.ErrorMessages.Any())
                    return UpdateStatus.FAILED_STATUS;

                return UpdateStatus.FINISHED_STATUS;
            }

            return UpdateStatus.RUNNING_STATUS;
        }

        public ICmdNotifier GetCmdNotifier()
        {
            return null;
        }
    }

    internal class PartialCheckinWatcher : IOperationWatcher
    {
        CheckinProgress mCheckinProgress;

        internal PartialCheckinWatcher(CheckinProgress checkinProgress)
        {
            mCheckinProgress = checkinProgress;
        }

        public OperationType GetOperationType()
        {
            return OperationType.Checkin;
        }

        /// <summary>
        /// The status text comes from the checkin progress, and the total and transferred sizes
        /// come from SizeToUpload and UploadedSize.
        /// </summary>
        public OperationStatus GetStatus()
        {
            if (mCheckinProgress == null)
                return new ApiCheckinStatus();

            return new ApiCheckinStatus()
            {
                Status = mCheckinProgress.GetStatusStringForCheckin(),
                TotalSize = mCheckinProgress.SizeToUpload,
                TransferredSize = mCheckinProgress.UploadedSize
            };
        }

        public ICmdNotifier GetCmdNotifier()
        {
            return null;
        }
    }
}
