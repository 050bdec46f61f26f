/*
 * Implements the diff console command, choosing a strategy by how many positional arguments are
 * given. Specs that resolve as changesets, branches, labels or shelves go through TreeDiffer. Its
 * Result is either printed by DiffPrinter and optionally downloaded, or narrowed to one path by
 * FindAndDiffRevisions. When the arguments are not specs of those kinds, DiffRevisions falls back
 * to an object-level diff through DiffCmdImpl. The TreeDiffer.Flags parsed once from the command
 * line drive filtering, formatting and downloading on every path.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Cm.Commands
{
    internal partial class DiffCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_DIFF");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString(
                "CMD_USAGE_DIFF");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_DIFF");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside this list makes Execute report the offending option and return 1
            // before any positional argument is read.
            string[] validOptions =
            {
                "--comparisonmethod", "--ignore", "--encoding",
                "--added", "--changed", "--moved", "--deleted",
                "--repositorypaths", "--format", "--clean", "--forapplying",
                "--download", "--dateformat", "--fullpaths", "--fullpath", "--fp",
                "--integration"
            };

            string errorOption;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorOption))
            {
                notifier.NotifyError(errorOption);
                return 1;
            }

            // All three arguments are read up front; ArgumentReadCount afterwards tells how many
            // were actually supplied, and that count selects the branch below.
            string param0 = cla.ReadArgument();
            string param1 = cla.ReadArgument();
            string param2 = cla.ReadArgument();

            int argumentCount = cla.ArgumentReadCount();
            if (argumentCount < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The current repository becomes TreeDiffer's default, from which its spec generator
            // and resolver are built.
            RepositoryInfo repInfo = GetCurrentRepository();

            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

            TreeDiffer.Flags flags = new TreeDiffer.Flags(cla);

            TreeDiffer differ = new TreeDiffer(repInfo, wkInfo, flags, this);

            TreeDiffer.Result result;

            // Two specs plus a path. Both specs must resolve through DiffTwoSpecs, so a null
            // result is an error here rather than a reason to fall back.
            if (argumentCount == 3)
            {
                result = differ.DiffTwoSpecs(param0, param1, UnityOrgResolver);

                if (result == null)
                    throw new CmClientException("ERROR_TWO_CSET_WITH_PATH_DIFF", param0, param1);

                return FindAndDiffRevisions(notifier, cla, param2, wkInfo, result, flags);
            }

            // Two arguments are tried in order. First as two changeset-like specs, printing the
            // whole tree diff, e.g. "cs:10 cs:12". Then as one spec followed by a path. Finally as
            // two plain object specs for DiffRevisions.
            if (argumentCount == 2)
            {
                result = differ.DiffTwoSpecs(param0, param1, UnityOrgResolver);

                if (result != null)
                {
                    DiffPrinter.PrintDiffs(wkInfo, result.RepInfo, result.Diffs, flags, notifier);
                    DownloadDiffs(result.Diffs, flags.SelectedChanges, flags.DownloadDir);
                    return 0;
                }

                result = differ.DiffOneSpec(param0, UnityOrgResolver);

                if (result != null)
                {
                    return FindAndDiffRevisions(notifier, cla, param1, wkInfo, result, flags);
                }

                return DiffRevisions(notifier, cla, param0, param1, repInfo, wkInfo);
            }

            // Only the single-argument case remains at this point.
            CmAssert.AssertAreEqual(1, argumentCount, "Invalid arg count");

            result = differ.DiffOneSpec(param0, UnityOrgResolver);

            // Not a branch, changeset, label or shelve spec, so it is diffed as a single object
            // with no second spec.
            if (result == null)
                return DiffRevisions(notifier, cla, param0, null, repInfo, wkInfo);

            DiffPrinter.PrintDiffs(wkInfo, result.RepInfo, result.Diffs, flags, this);
            DownloadDiffs(result.Diffs, flags.SelectedChanges, flags.DownloadDir);
            return 0;
        }

        /// <summary>
        /// True only when the status is one of the four kinds and that kind is selected; any other
        /// status gives false. When none of the kind options is given, Flags selects all four.
        /// </summary>
        static bool IsValidStatus(Difference.DiffNodeStatus status, TreeDiffer.Flags flags)
        {
            if (status == Difference.DiffNodeStatus.Added && flags.SelectedChanges.bAdded)
                return true;
            if (status == Difference.DiffNodeStatus.Changed && flags.SelectedChanges.bChanged)
                return true;
            if (status == Difference.DiffNodeStatus.Deleted && flags.SelectedChanges.bDeleted)
                return true;
            if (status == Difference.DiffNodeStatus.Moved && flags.SelectedChanges.bMoved)
                return true;
            return false;
        }

        /// <summary>
        /// Null means zero or ambiguous matches. With several matches, an exact match by
        /// DoPathsMatch is looked for only when the path starts with its directory separator;
        /// otherwise the ambiguity stands.
        /// </summary>
        static Difference GetUniqueDifference(string path, IList<Difference> matchingDiffs)
        {
            if (matchingDiffs.Count == 0)
                return null;

            if (matchingDiffs.Count == 1)
                return matchingDiffs[0];

            char steadyChar = PathHelper.GetDirectorySeparatorChar(path);

            if (matchingDiffs.Count > 1 && path.IndexOf(steadyChar) == 0)
            {
                foreach (Difference diff in matchingDiffs)
                {
                    if (PathHelper.DoPathsMatch(path, diff.Path))
                        return diff;
                }
            }

            return null;
        }

        /// <summary>
        /// Zero matches give a single "no changes or not found" error. Otherwise the ambiguity
        /// error is followed by each candidate path as its own error line.
        /// </summary>
        static void PrintNonUniquePathMessage(
            ICmdNotifier notifier, string path, IList<Difference> matchingDiffs)
        {
            if (matchingDiffs.Count == 0)
            {
                notifier.NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.NoChangesOrNotFound),
                    path));
                return;
            }

            notifier.NotifyError(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.NotUniqueDiffs),
                path));

            foreach (Difference diff in matchingDiffs)
            {
                notifier.NotifyError(diff.Path);
            }
        }

        /// <summary>
        /// Does nothing unless --download supplied a directory. The path is converted through
        /// Platform.GetPath, and the selected-change filter is passed on so only the chosen kinds
        /// are downloaded.
        /// </summary>
        static void DownloadDiffs(
            List<ClientDiff> diffs,
            DiffSelectedUserChanges changes,
            string downloadOutputDir)
        {
            if (string.IsNullOrEmpty(downloadOutputDir))
                return;

            DiffDownloader downloader = new DiffDownloader(
                Codice.Client.Common.Platform.GetPath(downloadOutputDir),
                changes);

            downloader.DownloadDifferences(diffs);
        }

        static int DiffRevisions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            string param0, string param1,
            RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo)
        {
#pragma warning disable 612
            // With one spec, it moves to the second slot and the first becomes null, e.g.
            // "file.txt" gives objSpec1 null, objSpec2 "file.txt".
            string objSpec1 = param0;
            string objSpec2 = param1;
            if (objSpec2 == null)
            {
                objSpec2 = objSpec1;
                objSpec1 = null;
            }

            // --comparisonmethod takes precedence; --ignore is read only when it is absent.
            string comparisonMethod = cla["--comparisonmethod"];
            if (comparisonMethod == null)
                comparisonMethod = cla["--ignore"];

            DiffCmdImpl diffCmdImpl = new DiffCmdImpl(notifier);

            diffCmdImpl.DiffBySpec(objSpec1, objSpec2,
                null, null, null, null,
                comparisonMethod, cla["--encoding"],
                null, currentRepInfo, currentWkInfo,
                (IToolLauncher)null, true);

#pragma warning restore 612

            // The value from DiffBySpec is not inspected; this path always returns 0.
            return 0;
        }
    }
}
