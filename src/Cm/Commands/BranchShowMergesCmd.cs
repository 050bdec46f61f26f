/*
 * For each path argument, prints the branch that BranchCmdImpl.GetMergeNeededBranches reports for
 * the current workspace, one formatted line per path. Named placeholders in --format, such as
 * {name} or {repserver}, are rewritten into numbered items 0 to 10. The result goes with
 * DEFAULT_FORMAT and a sample row to GetInfoFormatString, and --dateformat can then be added to
 * item 2. PrintResults fills the items in that same order. Output follows the argument order, and
 * paths without a result are skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    class BranchShowMergesCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Shows item 3 (name), 9 (repository name) and 10 (server), e.g.
        /// "br:/main/task1@rep:codice@localhost:8084".
        /// </summary>
        const string DEFAULT_FORMAT = "br:{3}@rep:{9}@{10}";

        protected override string DoGetDescription()
        {
            return CommonCmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_SHOWMERGES");
        }

        protected override string DoGetUsage()
        {
            return CommonCmHelpLocalization.GetString("CMD_USAGE_BRANCH_SHOWMERGES");
        }

        protected override string DoGetHelp()
        {
            return CommonCmHelpLocalization.GetString("CMD_HELP_BRANCH_SHOWMERGES");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] optionsList = new string[] { "--format", "--dateformat" };

            string errorMsg;
            if (!CheckCommandOptions.Check(cla, optionsList, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            List<string> paths = new List<string>();

            string path;
            while ((path = cla.ReadArgument()) != null)
            {
                paths.Add(path);
            }

            if (paths.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The sample array has eleven values, one for each item 0 to 10, in the same order
            // PrintResults uses.
            string format = FormatString.GetInfoFormatString(
                ReplaceUserFormat(cla["--format"]),
                DEFAULT_FORMAT,
                new object[] { 4, "Main branch",
                    DateTime.Now, "/main", "T", -1, "br:/main/FixBL187", "user", 1, "codice", "localhost:8084" });

            string dateFormat = cla["--dateformat"];
            // Only a bare "{2}" is rewritten, e.g. with "yyyy-MM-dd" it becomes "{2:yyyy-MM-dd}";
            // a user-written "{date:...}" has already become "{2:...}" and is left unchanged.
            if (dateFormat != null && format.IndexOf("{2}") > -1)
                format = format.Replace("{2}",
                    string.Format("{{2:{0}}}", dateFormat));

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);

            BranchCmdImpl cmd = new BranchCmdImpl(notifier);

            Dictionary<string, MergeNeededBranchResult> results =
                cmd.GetMergeNeededBranches(wkInfo, paths);

            PrintResults(notifier, results, paths, format);
            return 0;
        }

        /// <summary>
        /// Null or empty input returns null. The replacements are ordered: "{parentid" must go
        /// before "{parent", or "{parentid}" would turn into "{6id}". Both "{repname" and
        /// "{repository" map to item 9.
        /// </summary>
        static string ReplaceUserFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
                return null;

            return format.Replace("{tab}", "\t")
                         .Replace("{newline}", Environment.NewLine)
                         .Replace("{id", "{0")
                         .Replace("{comment", "{1")
                         .Replace("{date", "{2")
                         .Replace("{name", "{3")
                         .Replace("{type", "{4")
                         .Replace("{parentid", "{5")
                         .Replace("{parent", "{6")
                         .Replace("{owner", "{7")
                         .Replace("{repid", "{8")
                         .Replace("{repname", "{9")
                         .Replace("{repository", "{9")
                         .Replace("{repserver", "{10");
        }

        void PrintResults(
            ICmdNotifier notifier,
            Dictionary<string, MergeNeededBranchResult> results,
            List<string> paths,
            string format)
        {
            // Nothing is printed when there are no results.
            if (results == null || results.Count == 0)
                return;

            foreach (string path in paths)
            {
                MergeNeededBranchResult result;
                if (!results.TryGetValue(path, out result))
                    continue;

                // Item 4 is always the literal "T" and item 5 the numeric parent branch id,
                // matching the sample row.
                string brInfoOutput = string.Format(format,
                                result.Branch.Id,
                                result.Branch.Comment,
                                result.Branch.LocalTimeStamp,
                                result.Branch.Name,
                                "T",
                                result.Branch.ParentBranch,
                                GetParentBranchName(result.Branch),
                                GetBranchOwner(result.Branch),
                                result.RepId,
                                result.RepName,
                                ResolveServer.ToDisplayString(result.RepServer));

                notifier.NotifyMessage(brInfoOutput);
            }
        }

        /// <summary>
        /// Cuts the branch's own name at its last slash, e.g. "/main/task1" gives "br:/main". A
        /// branch with parent -1 gives just "br:".
        /// </summary>
        static string GetParentBranchName(BranchInfo brInfo)
        {
            string brName = string.Empty;
            if (brInfo.ParentBranch != -1)
            {
                int iPos = brInfo.Name.LastIndexOf("/");
                brName = brInfo.Name.Substring(0, iPos);
            }

            return string.Format("br:{0}", brName);
        }

        /// <summary>
        /// Any lookup failure falls back to the raw SEID data; this lookup uses the default server
        /// rather than the result's server.
        /// </summary>
        static string GetBranchOwner(BranchInfo brInfo)
        {
            try
            {
                return UserInfo.Get().GetNameFromSeidOnDefaultServer(brInfo.Owner);
            }
            catch
            {
                return brInfo.Owner.Data;
            }
        }
    }
}
