using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal partial class DiffCmd
    {
        /// <summary>
        /// Finds the difference of one path among those of a changeset, label, shelve or branch
        /// diff, and compares its two revisions.
        /// </summary>
        static int FindAndDiffRevisions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            string path,
            WorkspaceInfo wkInfo,
            TreeDiffer.Result result,
            TreeDiffer.Flags flags)
        {
            // A workspace path is matched by its repository path; a bare name by the end of the
            // diff path, so "a.txt" may match several items.
            string cmPath = path;
            if (wkInfo != null && !WorkspacePath.IsServerPath(path))
                cmPath = WorkspacePath.ClientToCM(path, wkInfo.ClientPath) ?? path;

            List<Difference> matchingDiffs = new List<Difference>();
            foreach (ClientDiff clientDiff in result.Diffs)
            {
                Difference diff = clientDiff.Diff;
                if (!IsValidStatus(diff.Status, flags))
                    continue;
                if (PathHelper.DoPathsMatch(cmPath, diff.Path) ||
                    diff.Path.EndsWith("/" + cmPath.TrimStart('/'), StringComparison.Ordinal))
                    matchingDiffs.Add(diff);
            }

            Difference found = GetUniqueDifference(cmPath, matchingDiffs);
            if (found == null)
            {
                PrintNonUniquePathMessage(notifier, path, matchingDiffs);
                return 1;
            }

            string repSuffix = "@" + result.RepInfo.GetRepSpec().ToString();
            string srcSpec = found.Base == null ? null : "revid:" + found.Base.Id + repSuffix;
            string dstSpec = found.Status == Difference.DiffNodeStatus.Deleted ?
                null : "revid:" + found.RevInfo.Id + repSuffix;

#pragma warning disable 612
            new DiffCmdImpl(notifier).DiffBySpec(
                srcSpec, dstSpec, null, null, null, null,
                cla["--comparisonmethod"] ?? cla["--ignore"], cla["--encoding"],
                null, result.RepInfo, wkInfo, (IToolLauncher)null, true);
#pragma warning restore 612

            return 0;
        }
    }
}
