/*
 * Check-in progress as reported by the API: an OperationStatus plus optional total and transferred
 * sizes, which stay null unless copied from a CheckinStatus.
 */
using Codice.CM.Common;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.Api.Operations
{
    public class ApiCheckinStatus : OperationStatus
    {
        public long? TotalSize { get; set; }

        public long? TransferredSize { get; set; }

        public ApiCheckinStatus() {
            TotalSize = null;
            TransferredSize = null;
        }

        public ApiCheckinStatus(string errorMessage) : base(errorMessage) {
            TotalSize = null;
            TransferredSize = null;
        }

        /// <summary>
        /// Copies the status text and both sizes from the command-layer status.
        /// </summary>
        public ApiCheckinStatus(CheckinStatus checkinStatus) {
            Status = checkinStatus.StatusString;
            TotalSize = checkinStatus.TotalSize;
            TransferredSize = checkinStatus.TransferredSize;
        }
    }
}
