using System;

using Codice.Client.Api.Operations;
using Codice.CM.Common;

namespace Codice.Client.Api
{
    /// <summary>
    /// Runs workspace operations in the background and keeps, per workspace, the watcher of the
    /// last operation launched and the exception it ended with.
    /// </summary>
    public interface IActionExecutor
    {
        void LaunchNotifierAction(
            WorkspaceInfo wkInfo, IOperationWatcher notifier, Action action);

        IOperationWatcher GetOperationWatcher(Guid wkId);

        Exception GetException(Guid wkId);
    }
}
