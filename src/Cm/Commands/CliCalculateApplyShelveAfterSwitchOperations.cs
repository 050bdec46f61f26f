using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Works out, after a switch, how the shelve that carries the pending changes applies to the
    /// new workspace contents.
    /// </summary>
    internal sealed class CliCalculateApplyShelveAfterSwitchOperations :
        ICalculateApplyShelveAfterSwitchOperations
    {
        internal CliCalculateApplyShelveAfterSwitchOperations(
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier,
            IConsoleReader reader)
        {
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
            mReader = reader;
        }

        IApplyShelveAfterSwitchOperations ICalculateApplyShelveAfterSwitchOperations.CalculateApplyShelve(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, long shelvesetId)
        {
            throw new NotImplementedException();
        }

        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mNotifier;
        readonly IConsoleReader mReader;
    }
}
