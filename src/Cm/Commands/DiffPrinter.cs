/*
 * Turns tree differences into one output line each through the notifier. PrintDiffs skips entries
 * without a Diff and statuses not selected in the flags. BuildOutputString takes the --format
 * template or a per-status default and rewrites its named placeholders into positional
 * string.Format indexes. It then fills thirteen values: status letter, path, revision ids, moved
 * paths, type, repository, permissions, date and owner. Paths are rendered by
 * UserDefinedPathFormatter according to the repository-path and full-path flags.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.Cm.Commands
{
    internal static class DiffPrinter
    {
        /// <summary>
        /// The "with status" variants are used unless exactly one change kind was selected, in
        /// which case the status letter is hidden. Moved entries show source and destination
        /// instead of a single path.
        /// </summary>
        const string DEFAULT_FORMAT = "{path}";
        const string DEFAULT_FORMAT_WITH_STATUS = "{status} {path}";

        const string DEFAULT_MOVED_FORMAT = "{srccmpath} {dstcmpath}";
        const string DEFAULT_MOVED_FORMAT_WITH_STATUS = "{status} {srccmpath} {dstcmpath}";

        internal static void PrintDiffs(
            WorkspaceInfo wkInfo,
            RepositoryInfo defaultRepInfo,
            List<ClientDiff> diffs,
            TreeDiffer.Flags flags,
            ICmdNotifier notifier)
        {
            string output;
            foreach (ClientDiff clientDiff in diffs)
            {
                if (clientDiff.Diff == null)
                    continue;

                // The line is built before the status filter is checked, so unselected entries are
                // still formatted.
                output = BuildOutputString(wkInfo, defaultRepInfo, clientDiff, flags);

                // A status outside these four matches no case and prints nothing. Each continue
                // skips the entry when its kind was not selected.
                switch (clientDiff.Diff.Status)
                {
                    case Difference.DiffNodeStatus.Changed:
                        if (!flags.SelectedChanges.bChanged)
                            continue;

                        notifier.NotifyMessage(output);
                        break;

                    case Difference.DiffNodeStatus.Added:
                        if (!flags.SelectedChanges.bAdded)
                            continue;

                        notifier.NotifyMessage(output);
                        break;

                    case Difference.DiffNodeStatus.Deleted:
                        if (!flags.SelectedChanges.bDeleted)
                            continue;

                        notifier.NotifyMessage(output);
                        break;

                    case Difference.DiffNodeStatus.Moved:
                        if (!flags.SelectedChanges.bMoved)
                            continue;

                        notifier.NotifyMessage(output);
                        break;
                }
            }
        }

        static string BuildOutputString(
            WorkspaceInfo wkInfo,
            RepositoryInfo defaultRepInfo,
            ClientDiff clientDiff,
            TreeDiffer.Flags flags)
        {
            // The workspace root's repository is looked up for every diff. It is null when there
            // is no workspace and is only used for path formatting.
            RepositoryInfo wkRootRepInfo = wkInfo == null ? null :
                WorkspaceTreeHandler.Get().GetRepositoryFromPath(wkInfo.ClientPath);

            Difference diff = clientDiff.Diff;

            // A custom --format applies to every status, moved included; without it the default
            // depends on status and on HideDifferenceChar.
            string format = TranslateOutputFormat(flags.IsFormatSpecified ?
                flags.Format :
                GetDefaultFormat(diff.Status, flags.HideDifferenceChar));

            // Every value below must line up with the index TranslateOutputFormat assigns, since
            // string.Format matches by position.
            string diffChar = GetDifferenceChar(diff.Status, flags.HideDifferenceChar);
            string path = GetPath(wkInfo, defaultRepInfo, wkRootRepInfo, flags, diff.Path);
            string revType = GetRevisionType(diff);
            RepositorySpec repository = GetRepository(clientDiff);
            string fsProtection = GetFSProtection(clientDiff.Diff.ItemFSProtection);
            string srcFSProtection = GetFSProtection(clientDiff.Diff.BaseItemFSProtection);

            // Xlink changes print -1 for all three revision ids and empty moved paths, date and
            // owner, while type is "X".
            if (diff is DiffXlinkChanged)
            {
                return string.Format(format,
                     diffChar, path, -1, -1, -1,
                     string.Empty, string.Empty, revType, repository.ToDisplayString(), fsProtection,
                     srcFSProtection, string.Empty, string.Empty);
            }

            // Without --dateformat the configured output format is used. A null RevInfo gives
            // DateTime.MinValue, and its owner is empty.
            string date = GetFormattedDate(GetLocalRevisionDateTime(clientDiff.Diff.RevInfo), flags.DateFormat);
            string owner = GetOwner(GetServer(clientDiff), clientDiff.Diff.RevInfo);

            // Only moved entries fill placeholders 5 and 6; for the others they format as empty
            // quoted strings.
            if (diff.Status == Difference.DiffNodeStatus.Moved)
            {
                DiffMoved DiffMoved = (DiffMoved)diff;

                string srcCmPath = GetPath(wkInfo, defaultRepInfo, wkRootRepInfo, flags, DiffMoved.SrcPath);
                string dstCmPath = GetPath(wkInfo, defaultRepInfo, wkRootRepInfo, flags, DiffMoved.DstPath);

                return string.Format(format,
                    diffChar, path, diff.RevInfo.Id, diff.RevInfo.ParentId,
                    GetBaseRevId(diff.Base), srcCmPath, dstCmPath, GetRevisionType(diff),
                    GetRepository(clientDiff).ToDisplayString(), fsProtection, srcFSProtection, date, owner);
            }

            return string.Format(format,
                    diffChar, path, diff.RevInfo.Id, diff.RevInfo.ParentId,
                    GetBaseRevId(diff.Base), string.Empty, string.Empty,
                    revType, repository.ToDisplayString(), fsProtection,
                    srcFSProtection, date, owner);
        }

        static string GetDefaultFormat(
            Difference.DiffNodeStatus status, bool hideDifferenceChar)
        {
            if (hideDifferenceChar)
                return status == Difference.DiffNodeStatus.Moved ? DEFAULT_MOVED_FORMAT : DEFAULT_FORMAT;

            return status == Difference.DiffNodeStatus.Moved ?
                DEFAULT_MOVED_FORMAT_WITH_STATUS : DEFAULT_FORMAT_WITH_STATUS;
        }

        /// <summary>
        /// Maps each named placeholder to the index BuildOutputString supplies, quoting paths and
        /// text values. For example "{status} {path}" becomes "{0} \"{1}\"", printing C "/src/a.cs"
        /// for a changed file. No placeholder name is a substring of another's braced form, so the
        /// replacement order does not matter.
        /// </summary>
        static string TranslateOutputFormat(string format)
        {
            return format.Replace("{status}", "{0}")
                   .Replace("{path}", "\"{1}\"")
                   .Replace("{revid}", "{2}")
                   .Replace("{parentrevid}", "{3}")
                   .Replace("{baserevid}", "{4}")
                   .Replace("{srccmpath}", "\"{5}\"")
                   .Replace("{dstcmpath}", "\"{6}\"")
                   .Replace("{type}", "{7}")
                   .Replace("{repository}", "\"{8}\"")
                   .Replace("{fsprotection}", "\"{9}\"")
                   .Replace("{srcfsprotection}", "\"{10}\"")
                   .Replace("{date}", "\"{11}\"")
                   .Replace("{owner}", "\"{12}\"")
                   .Replace("{newline}", Environment.NewLine);
        }

        /// <summary>
        /// Returns a single letter per status, or empty when hidden or for any other status.
        /// </summary>
        static string GetDifferenceChar(
            Difference.DiffNodeStatus status, bool hideDifferenceChar)
        {
            if (hideDifferenceChar)
                return string.Empty;

            switch (status)
            {
                case Difference.DiffNodeStatus.Changed:
                    return "C";
                case Difference.DiffNodeStatus.Added:
                    return "A";
                case Difference.DiffNodeStatus.Deleted:
                    return "D";
                case Difference.DiffNodeStatus.Moved:
                    return "M";
            }

            return string.Empty;
        }

        /// <summary>
        /// Both path styles go to UserDefinedPathFormatter, which decides between repository,
        /// absolute and workspace-relative forms from the two flags.
        /// </summary>
        static string GetPath(
            WorkspaceInfo wkInfo,
            RepositoryInfo defaultRepInfo,
            RepositoryInfo wkRootRepInfo,
            TreeDiffer.Flags flags,
            string cmPath)
        {
            return UserDefinedPathFormatter.GetPath(
                    defaultRepInfo, wkRootRepInfo, wkInfo, cmPath,
                    flags.HasToPrintRepositoryPaths, flags.HasToPrintAbsolutePaths);
        }

        /// <summary>
        /// -1 stands for "no base revision" in the output.
        /// </summary>
        static long GetBaseRevId(RevisionInfo baseRevisionInfo)
        {
            if (baseRevisionInfo == null)
                return -1;

            return baseRevisionInfo.Id;
        }

        /// <summary>
        /// Xlink is checked before RevInfo, so xlinks get "X" even without revision data. Unknown
        /// types or a missing RevInfo give an empty string.
        /// </summary>
        static string GetRevisionType(Difference diff)
        {
            if (diff is DiffXlinkChanged)
                return "X";

            if (diff.RevInfo == null)
                return "";

            switch (diff.RevInfo.Type)
            {
                case EnumRevisionType.Dir: return "D";
                case EnumRevisionType.Binary: return "B";
                case EnumRevisionType.Text: return "F";
                case EnumRevisionType.Symlink: return "S";
            }

            return "";
        }

        /// <summary>
        /// A diff without a mount yields RepositorySpec.Empty, so ToDisplayString can still be
        /// called.
        /// </summary>
        static RepositorySpec GetRepository(ClientDiff diff)
        {
            if (diff == null || diff.Mount == null)
                return RepositorySpec.Empty;

            return diff.Mount.RepSpec;
        }

        static string GetServer(ClientDiff diff)
        {
            if (diff == null || diff.Mount == null)
                return "";

            return diff.Mount.RepSpec.Server;
        }

        /// <summary>
        /// The revision's owner id is resolved to a name on the diff's own server, so diffs from
        /// different mounts resolve against their own servers.
        /// </summary>
        static string GetOwner(string server, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return string.Empty;

            return UserInfo.Get().GetNameFromSeidOnServer(server, revInfo.Owner);
        }

        /// <summary>
        /// -1 and -2 print as empty; every other value is shown as a Unix permission string.
        /// </summary>
        static string GetFSProtection(int fsprotection)
        {
            if (fsprotection == -1 || fsprotection == -2)
                return string.Empty;

            return FSProtectionConverter.GetUnixPermissionsString(fsprotection);
        }

        /// <summary>
        /// A format such as "yyyy-MM-dd" is wrapped into "{0:yyyy-MM-dd}" and applied to the date.
        /// An empty format falls back to DateTime.ToString.
        /// </summary>
        static string GetFormattedDate(DateTime date, string dateFormat)
        {
            if (!string.IsNullOrEmpty(dateFormat))
                return string.Format(string.Format("{{0:{0}}}", dateFormat), date);

            return date.ToString();
        }

        static DateTime GetLocalRevisionDateTime(RevisionInfo revisionInfo)
        {
            if (revisionInfo == null)
                return DateTime.MinValue;

            return revisionInfo.LocalTimeStamp;
        }
    }
}
