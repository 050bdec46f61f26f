/*
 * Builds the single console line shown while an update runs: a spinner, a status label, a 20-cell
 * bar, a percentage, sizes and file counts, and the current notification with the workspace path
 * cut out. All state is static and carried between calls: the spinner position, the shared bar
 * builder and the length of the last line. That length is used to pad the next line so leftovers
 * of a longer line are blanked. While the total size is zero, the notifier's plain message is
 * returned instead.
 */
using System;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal static class UpdateProgressBuilder
    {
        /// <summary>
        /// The notification is dropped when the full line is wider than the console or the update
        /// is finished. The result is then padded to cover the previous line and cut to the console
        /// width, and that final length is remembered for the next call.
        /// </summary>
        internal static string GetProgress(string wkPath, UpdateNotifier updateNotifier)
        {
            UpdateOperationStatus status = updateNotifier.GetUpdateStatus();

            if (status.TotalSize == 0)
                return GetNonProgressMessage(updateNotifier);

            string notification = RemoveWkPathFromMessage(wkPath, updateNotifier.GetNotificationMessage());
            string totalProgress = GetTotalProgresMessage(status);
            double totalProgresPercentage = CalculateTotalProgressRatio(status.UpdatedSize, status.TotalSize);
            char spinner = GetSpinner();

            int maxConsoleWidth = Utils.ConsoleUtils.GetMaxConsoleWidth(2);

            string rawLine = string.Format("{0} {1} {2} {3}  {4} - {5}",
                spinner,
                GetFormattedStatusString(status),
                BuildProgressBar(totalProgresPercentage),
                GetPercentageString(totalProgresPercentage),
                totalProgress,
                notification);

            if (rawLine.Length > maxConsoleWidth || IsFinished(status))
            {
                rawLine = string.Format("{0} {1} {2} {3}  {4}",
                    spinner,
                    GetFormattedStatusString(status),
                    BuildProgressBar(totalProgresPercentage),
                    GetPercentageString(totalProgresPercentage),
                    totalProgress);
            }

            rawLine = AddPaddingToCoverPreviousLine(maxConsoleWidth, rawLine);

            if (rawLine.Length > maxConsoleWidth)
                rawLine = rawLine.Substring(0, maxConsoleWidth);

            mLastLineLength = rawLine.Length;
            return rawLine;
        }

        /// <summary>
        /// Adds a line break only to non-empty text; the message is read before the notifier is
        /// given an empty message, so the returned text is the one captured before that reset.
        /// </summary>
        static string GetNonProgressMessage(UpdateNotifier updateNotifier)
        {
            string notification = updateNotifier.GetNotificationMessage();
            if (!string.IsNullOrEmpty(notification))
                notification += Environment.NewLine;

            updateNotifier.NotifyMessage(string.Empty);

            return notification;
        }

        /// <summary>
        /// Uses &gt;= so an UpdatedSize that reaches or passes TotalSize counts as finished.
        /// </summary>
        static bool IsFinished(UpdateOperationStatus status)
        {
            return status.UpdatedSize >= status.TotalSize;
        }

        static string GetFormattedStatusString(UpdateOperationStatus status)
        {
            // Left-aligns the label in 14 columns so the bar starts at the same column in every
            // state; longer labels are not cut.
            return string.Format("{0,-14}",
                GetStatusString(status));
        }

        static string GetStatusString(UpdateOperationStatus status)
        {
            if (status.IsCalculating)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CalculatingTotalSize);

            if (IsFinished(status))
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateFinished);

            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.UpdateProcessing);
        }

        static string GetPercentageString(double progress)
        {
            // Truncates rather than rounds and right-aligns in three columns: 0.999 gives " 99%",
            // 1.0 gives "100%" and the 0.01 floor gives "  1%".
            return string.Format("{0,3}%", (int)(progress * 100));
        }

        static string RemoveWkPathFromMessage(string wkPath, string notification)
        {
            if (notification == null)
                return string.Empty;

            // Only the first occurrence is removed, e.g. wkPath /wk turns "Downloading
            // /wk/src/a.cs" into "Downloading /src/a.cs".
            int index = notification.IndexOf(wkPath, PathHelper.GetPathComparison());

            if (index < 0)
                return notification;

            return notification.Substring(0, index) +
                notification.Substring(index + wkPath.Length);
        }

        static string GetTotalProgresMessage(UpdateOperationStatus status)
        {
            if (status.IsCalculating)
                return string.Empty;

            // One unit, chosen from the total, is used for both sizes so the two numbers are
            // comparable.
            SizeConverter.EnumUnitSize converterUnit = SizeConverter.GetSuitableUnit(status.TotalSize);

            string updated = SizeConverter.ConvertToSizeString_NoUnit(status.UpdatedSize, converterUnit);
            string totalSize = SizeConverter.ConvertToSizeString_NoUnit(status.TotalSize, converterUnit);
            string unitString = SizeConverter.GetUnitString(converterUnit);

            int totalsDigits = status.TotalFiles.ToString().Length;

            string filesMessage = BaseCommandsLocalization.GetString(
                status.TotalFiles > 1 ?
                    BaseCommandsLocalization.Name.MultipleFiles : BaseCommandsLocalization.Name.SingleFile);

            // The format string right-aligns the updated size to the width of the total text and
            // the updated file count to the digits of TotalFiles. With a 4-character total and 120
            // files it is "{0,4}/{1} {2} - {3,3}/{4} {5}". A TotalFiles of 0 or 1 picks the
            // singular label.
            StringBuilder text = new StringBuilder();

            text.Append("{0,");
            text.Append(totalSize.Length);
            text.Append("}/{1} {2} - {3,");
            text.Append(totalsDigits);
            text.Append("}/{4} {5}");

            return string.Format(text.ToString(),
                updated,
                totalSize, unitString,
                status.UpdatedFiles, status.TotalFiles, filesMessage);
        }

        /// <summary>
        /// Only the lower bound is clamped: 5 of 1000 gives 0.005, raised to 0.01, which fills
        /// floor(20*0.01)=0 cells but prints "  1%". A zero total also yields 0.01.
        /// </summary>
        static double CalculateTotalProgressRatio(long upload, long totalSize)
        {
            if (totalSize == 0)
                return 0.01;

            double percentage = (double)upload / (double)totalSize;
            return percentage < 0.01 ? 0.01 : percentage;
        }

        static string BuildProgressBar(double progress)
        {
            CmAssert.AssertTrue(progress >= 0 && progress <= 1);

            // Two characters are the brackets, leaving 20 cells; 0.55 fills floor(20*0.55)=11. The
            // shared builder is emptied first, so a new operation starts from an empty bar.
            int progressLength = (int)Math.Floor((mProgressBar.Length - 2) * progress);
            mProgressBar.Replace('#', '.');
            // Starting at index 1 skips '['; at 1.0 the count 20 covers indexes 1 to 20 and leaves
            // ']' at index 21.
            mProgressBar.Replace('.', '#', 1, progressLength);
            return mProgressBar.ToString();
        }

        static char GetSpinner()
        {
            // Post-increments the shared counter, so each call steps to the next of the four
            // characters.
            return mProgressChars[mProgressRule++ % mProgressChars.Length];
        }

        static string AddPaddingToCoverPreviousLine(int consoleWidth, string message)
        {
            if (message.Length >= mLastLineLength)
                return message;

            int extraSpaces = Math.Min(mLastLineLength, consoleWidth) - message.Length;
            if (extraSpaces <= 0)
                return message;

            return message + new string(' ', extraSpaces);
        }

        /// <summary>
        /// Zero at start, so the first line gets no padding; GetProgress sets it after truncation.
        /// </summary>
        static int mLastLineLength = 0;

        static readonly char[] mProgressChars =
        {
            '-',
            '\\',
            '|',
            '/',
        };
        static int mProgressRule = 0;

        /// <summary>
        /// Brackets plus 20 cells, rewritten in place by BuildProgressBar on every call.
        /// </summary>
        static StringBuilder mProgressBar = new StringBuilder("[....................]");
    }
}
