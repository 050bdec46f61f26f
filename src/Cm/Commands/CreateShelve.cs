/*
 * Runs a shelve operation from check-in parameters, reports the outcome through an optional
 * notifier and returns the id of the last changeset it created. The output is either a single
 * shelve spec line, or the full per-node check-in tree followed by the list of created changesets.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.BaseCommands.Shelveset;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.Mount;

using PlasticGui;

namespace Codice.Client.Cm.Commands
{
    internal static class CreateShelve
    {
        internal static long Create(
            CheckinParams ciParams,
            ICmdNotifier notifier,
            bool bPrintJustRootSpecCreated)
        {
            // When only the spec is wanted, the notifier is withheld from the operation, so no
            // per-node progress reaches the console.
            CheckinResult result = ShelvesetCommon.RunShelveOperation(
                ciParams, bPrintJustRootSpecCreated ? null : notifier);

            if (notifier == null)
            {
                return result.LastCreatedChangesetId;
            }

            if (bPrintJustRootSpecCreated)
            {
                // Math.Abs drops a negative sign from the id, so an id of -42 yields sh:42@
                // followed by the repository's display string.
                string tag = string.Format("{0}{1}@{2}",
                    "sh:",
                    Math.Abs(result.LastCreatedChangesetId),
                    result.RepSpec.ToDisplayString());

                notifier.NotifyRawMessage(tag, new object[] { "SHELVE", tag });

                return result.LastCreatedChangesetId;
            }

            CheckinNodePrinter printer = new CheckinNodePrinter(notifier);
            printer.PrintResults(
                result.ChangedTree, result.wkInfo);

            string resultStr = string.Join(
                Environment.NewLine,
                result.CreatedChangesets.ToArray());

            notifier.NotifyRawMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MSG_CHECKIN_RESULTS),
                    resultStr),
                new object[] { "SHELVE", resultStr });

            return result.LastCreatedChangesetId;
        }
    }
}
