using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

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

        /// <summary>False when an item of the shelve could not be applied; each one is reported.</summary>
        bool IApplyShelveAfterPartialSwitchOperations.ApplyShelve(
            WorkspaceInfo wkInfo, long shelvesetId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo.FromPath(wkInfo.ClientPath);

            List<ErrorMessage> errors = new PartialShelvesetApplyCmdImpl(mNotifier).Apply(
                wkInfo,
                GetShelveInfoFromShelvesetId.Get(repInfo, shelvesetId),
                new MergeResolutionOptions("forced", MergeContributorType.Shelve, false, false),
                null,
                new UpdateProgress());

            foreach (ErrorMessage error in errors)
                mNotifier.NotifyRawError(error.Error, "ERROR", error.Error);

            return errors.Count == 0;
        }

        readonly ICmdNotifier mNotifier;
    }
}
