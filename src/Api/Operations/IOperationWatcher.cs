/*
 * Common contract for a watched background operation: its kind, its current status and its command
 * notifier.
 */
using Codice.Client.Commands;

namespace Codice.Client.Api.Operations
{
    public interface IOperationWatcher
    {
        OperationType GetOperationType();
        OperationStatus GetStatus();
        ICmdNotifier GetCmdNotifier();
    }
}
