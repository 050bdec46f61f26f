/*
 * Exposes a running check-in to operation watching as OperationType.Checkin, building a new status
 * from the check-in operation on each GetStatus call.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.Api.Operations
{
    internal class CheckinWatcher : IOperationWatcher
    {
        internal CheckinWatcher(ICheckinOperation checkinOperation)
        {
            mCheckinOperation = checkinOperation;
        }

        public OperationType GetOperationType() {
            return OperationType.Checkin;
        }

        public OperationStatus GetStatus() {
            // Without an operation, reports an empty status with null sizes.
            if (mCheckinOperation == null)
                return new ApiCheckinStatus();

            return new ApiCheckinStatus(
                mCheckinOperation.GetCheckinStatus());
        }

        public ICmdNotifier GetCmdNotifier() {
            return null;
        }

        ICheckinOperation mCheckinOperation;
    }
}
