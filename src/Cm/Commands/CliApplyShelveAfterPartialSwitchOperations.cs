using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Applies, after a partial switch, the shelve that carries the pending changes of the
    /// partial workspace.
    /// </summary>
    internal sealed class CliApplyShelveAfterPartialSwitchOperations :
        IApplyShelveAfterPartialSwitchOperations
    {
        internal CliApplyShelveAfterPartialSwitchOperations(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        bool IApplyShelveAfterPartialSwitchOperations.ApplyShelve(
            WorkspaceInfo wkInfo, long shelvesetId)
        {
            throw new NotImplementedException();
        }

        readonly ICmdNotifier mNotifier;
    }
}
