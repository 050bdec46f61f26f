/*
 * Status objects for background operations as returned by the API. OperationStatus holds a status
 * string and a message, defaulting either to not running or to failed with an error. UpdateStatus
 * adds file and byte counters and maps an UpdateOperationStatus to a state. MergeStatus maps a
 * merge result to completed or failed. OperationType tells the kinds of watcher apart.
 */
using Codice.Client.Commands;
using Codice.CM.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Codice.Client.Api.Operations
{
    public class OperationStatus
    {
        protected const string FAILED_STATUS = "Failed";

        // Operation not started
        protected const string NOT_RUNNING_STATUS = "Not running";

        public string Status { get; set; }
        public string Message { get; set; }

        public OperationStatus()
        {
            Status = NOT_RUNNING_STATUS;
        }

        public OperationStatus(string errorMessage)
        {
            Status = FAILED_STATUS;
            Message = errorMessage;
        }
    }

    /// <summary>
    /// The status strings are internal so watchers in this assembly can set them. FAILED_STATUS
    /// hides the base constant, which has the same text.
    /// </summary>
    public class UpdateStatus : OperationStatus
    {
        internal const string FINISHED_STATUS = "Finished";
        internal const string CALCULATING_STATUS = "Calculating";
        internal const string RUNNING_STATUS = "Running";
        internal const string CANCELED_STATUS = "Canceled";
        internal const string FAILED_STATUS = "Failed";

        public long? TotalFiles { get; set; }
        public long? TotalBytes { get; set; }
        public long? UpdatedFiles { get; set; }
        public long? UpdatedBytes { get; set; }

        public UpdateStatus()
        {
            TotalFiles = null;
            TotalBytes = null;
            UpdatedFiles = null;
            UpdatedBytes = null;
        }

        public UpdateStatus(string errorMessage)
            : base(errorMessage)
        {
            TotalFiles = null;
            TotalBytes = null;
            UpdatedFiles = null;
            UpdatedBytes = null;
        }

        /// <summary>
        /// Copies counters from the running operation, with TotalSize and UpdatedSize becoming the
        /// byte counts.
        /// </summary>
        public UpdateStatus(UpdateOperationStatus status)
        {
            Status = GetUpdateStatus(status);
            TotalBytes = status.TotalSize;
            TotalFiles = status.TotalFiles;
            UpdatedBytes = status.UpdatedSize;
            UpdatedFiles = status.UpdatedFiles;
        }

        /// <summary>
        /// Finished takes precedence over calculating, and anything else reports running. Canceled
        /// and failed are never returned here.
        /// </summary>
        private string GetUpdateStatus(UpdateOperationStatus status)
        {
            if (status.IsFinished)
                return FINISHED_STATUS;

            if (status.IsCalculating)
                return CALCULATING_STATUS;

            return RUNNING_STATUS;
        }
    }

    public class MergeStatus: OperationStatus
    {
        private const string COMPLETED_STATUS = "Completed";

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("resultStatus")]
        public MergeResultStatus ResultStatus { get; }

        /// <summary>
        /// Success is derived rather than stored. It is true exactly when Message is null or empty,
        /// which the constructor below arranges for successful results.
        /// </summary>
        [JsonProperty("success")]
        public bool Success
        {
            get { return string.IsNullOrEmpty(Message); }
        }

        public MergeStatus(MergeResultStatus status)
        {
            ResultStatus = status;
            // SUCCEED, UP_TO_DATE and NOTHING_TO_SHELVE count as completed with an empty message.
            // Any other result is failed, with its enum name as the message, so Success turns
            // false.
            switch (status)
            {
                case MergeResultStatus.SUCCEED:
                case MergeResultStatus.UP_TO_DATE:
                case MergeResultStatus.NOTHING_TO_SHELVE:
                    Status = COMPLETED_STATUS;
                    Message = string.Empty;
                    break;
                default:
                    Status = FAILED_STATUS;
                    Message = status.ToString();
                    break;
            }
        }

        /// <summary>
        /// Leaves ResultStatus at the enum's default value, while Status is failed and Message
        /// holds the error.
        /// </summary>
        public MergeStatus(string errorMessage)
            : base(errorMessage)
        {
        }
    }

    /// <summary>
    /// Kind of background operation a watcher follows, so a status query for one kind ignores a
    /// watcher of the other.
    /// </summary>
    public enum OperationType
    {
        Update,
        Checkin
    }
}
