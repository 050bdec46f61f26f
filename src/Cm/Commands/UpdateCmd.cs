/*
 * Two static helpers for the update command. NotifyUpdate prints an update result's report lines
 * through a notifier. UpdateFlagsReader first rejects switch combinations that cannot be used
 * together, then turns the command-line switches into an UpdateFlags bit set.
 */
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    internal static class NotifyUpdate
    {
        /// <summary>
        /// Every report line goes to NotifyError, warnings included, ordered by descending Severity
        /// value. OrderByDescending is stable, so lines of equal severity keep the order
        /// GetMessages returned.
        /// </summary>
        internal static void Result(
            ICmdNotifier notifier,
            IUpdateResult result)
        {
            foreach (ReportLine line in result.GetMessages().
                OrderByDescending(line => line.Severity))
            {
                string severityTag = BaseCommandsLocalization.GetString(
                    GetSeverityLocalizationName(line.Severity));

                string message = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateReportCsv,
                    severityTag,
                    line.ItemPath,
                    line.Message);

                notifier.NotifyError(message);
            }
        }

        /// <summary>
        /// Any severity other than Error is labeled as a warning.
        /// </summary>
        static BaseCommandsLocalization.Name GetSeverityLocalizationName(
            ReportSeverity severity)
        {
            if (severity == ReportSeverity.Error)
                return BaseCommandsLocalization.Name.SeverityError;

            return BaseCommandsLocalization.Name.SeverityWarning;
        }
    }

    static class UpdateFlagsReader
    {
        /// <summary>
        /// Restrictions are checked first, so a conflicting combination throws before any flag is
        /// read. --xml sets the same Silent bit as --silent, and --last and --changeset take part
        /// only in those checks.
        /// </summary>
        internal static UpdateFlags GetUpdateFlagsFromArguments(
            CommandLineArguments cla)
        {
            CheckUpdateModeRestrictions(cla);

            UpdateFlags updateFlags = UpdateFlags.None;

            if (cla["--verbose"] != null)
                updateFlags |= UpdateFlags.Verbose;

            if (cla["--silent"] != null)
                updateFlags |= UpdateFlags.Silent;

            if (cla["--xml"] != null)
                updateFlags |= UpdateFlags.Silent;

            if (cla["--stats"] != null)
                updateFlags |= UpdateFlags.Stats;

            if (cla["--recursewk"] != null)
                updateFlags |= UpdateFlags.RecurseWktree;

            if (cla["--machinereadable"] != null)
                updateFlags |= UpdateFlags.MachineReadable;

            if (cla["--override"] != null)
                updateFlags |= UpdateFlags.OverrideFiles;

            if (cla["--cloaked"] != null)
                updateFlags |= UpdateFlags.UpdateCloaked;

            if (cla["--fast"] != null)
                updateFlags |= UpdateFlags.MinimalCheckProcessing;

            if (cla["--skipchangedcheck"] != null)
                updateFlags |= UpdateFlags.DoNotCheckChangedOnServer;

            return updateFlags;
        }

        /// <summary>
        /// Checks run in order and the first conflict throws, e.g. --fast --last --recursewk
        /// reports only "--fast, --recursewk".
        /// </summary>
        static void CheckUpdateModeRestrictions(CommandLineArguments cla)
        {
            if (cla["--fast"] != null && cla["--recursewk"] != null)
                throw new CmClientException(
                    "INCOMPATIBLE_CMD_OPTIONS", new object[] { "--fast, --recursewk" });

            if (cla["--last"] != null && cla["--recursewk"] != null)
                throw new CmClientException(
                    "INCOMPATIBLE_CMD_OPTIONS", new object[] { "--last, --recursewk" });

            if (cla["--changeset"] != null && cla["--recursewk"] != null)
                throw new CmClientException(
                    "INCOMPATIBLE_CMD_OPTIONS", new object[] { "--changeset, --recursewk" });
        }
    }
}
