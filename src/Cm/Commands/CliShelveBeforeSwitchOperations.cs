using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// What the console does to a workspace whose pending changes are shelved before a switch:
    /// the local changes become pending changes, they are shelved, and then undone.
    /// </summary>
    internal sealed class CliShelveBeforeSwitchOperations : IShelveBeforeSwitchOperations
    {
        internal CliShelveBeforeSwitchOperations(
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
        }

        void IShelveBeforeSwitchOperations.ApplyLocalChanges(WorkspaceInfo wkInfo)
        {
            ApplyLocalChangesOptions options = new ApplyLocalChangesOptions();
            options.TypesToApply = APPLY_LOCAL_CHANGE_TYPES;
            options.Operation = DependenciesOperation.None;

            new ApplyLocalChangesCmdImpl(wkInfo, mNotifier).ApplyLocalChanges(
                new List<string> { wkInfo.ClientPath }, options);
        }

        long IShelveBeforeSwitchOperations.ShelvePendingChanges(WorkspaceInfo wkInfo)
        {
            CheckinParams ciParams = new CheckinParams
            {
                paths = new string[] { wkInfo.ClientPath },
                flags = CheckinFlags.Recursive,
                comment = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ShelveBeforeSwitchComment),
                time = DateTime.Now
            };

            // Without a notifier the shelve is created silently and only its id comes back.
            return CreateShelve.Create(ciParams, null, false);
        }

        void IShelveBeforeSwitchOperations.UndoPendingChanges(WorkspaceInfo wkInfo)
        {
            new BaseCommandsImpl().UndoCheckout(
                wkInfo,
                new List<string> { wkInfo.ClientPath },
                new List<string>(),
                UndoCheckoutModifiers.Recurse | UndoCheckoutModifiers.Silent,
                mProgressNotifier);
        }

        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mNotifier;

        // The change types applylocal applies by default.
        const ChangeTypes APPLY_LOCAL_CHANGE_TYPES = (ChangeTypes)280;
    }
}
