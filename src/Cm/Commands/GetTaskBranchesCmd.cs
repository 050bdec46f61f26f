using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetTaskBranchesCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETTASKBRANCHES");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETTASKBRANCHES");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETTASKBRANCHES");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string[] options = new string[]
            {"--format","--dateformat"};
            string message;
            if (!CheckCommandOptions.Check(cla, options, out message))
            {
                cmdNotifier.NotifyError(message);
                return 1;
            }

            String taskId = cla.ReadArgument();
            if (taskId == null)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The user format is translated from names to indexes and then checked against eleven
            // sample values, {0} to {10}; without --format, DEFAULT_FORMAT prints e.g.
            // "br:/main@rep:codice@localhost:8084".
            String defaultFormat = FormatString.GetInfoFormatString
            (ReplaceUserFormat(cla["--format"]), DEFAULT_FORMAT, new object[] {
                        //{0} Branch ID will be used in the verbose command.
                       4,
                       //{1} Branch comment will be used in the verbose command.
                       "Main branch",
                       //{2} Branch timestamp will be used in the verbose command.
                       DateTime.Now,
                       //{3} Branch name will be used in the verbose command.
                       "/main",
                      //{4} Branch parent id will be used in the verbose command.
                       -1,
                       //{5} Branch parent name will be used in the verbose command.
                       "br:/main/FixBL187",
                       //{6} Branch owner will be used in the verbose command.
                       "user",
                       //{7} Branch repository id
                       1,
                       //{8} Branch repository name
                       "codice",
                       //{9} Branch repository server
                       "localhost:8084",
                       //{10} Branch head changeset
                       "7"         //changeset of the changeset linked to the branch head
                      });

            String dateFormat = cla["--dateformat"];
            // --dateformat only applies to a plain "{2}"; a "{2}" that already has a format or
            // alignment is left as it is.
            if (dateFormat != null)
            {
                //{2} is the positionnal argument of a DateTime object  
                if (defaultFormat.IndexOf("{2}") > -1)
                    defaultFormat = defaultFormat.Replace("{2}", String.Format("{{2:{0}}}" , dateFormat));
            }

            // Passing true makes the workspace lookup fail early when the command is run outside a
            // workspace.
            WorkspaceInfo wkInfo = BaseConsoleCmd.GetCurrentWorkspace(true);

            GetTaskBranchesCmdImpl wrapper = new GetTaskBranchesCmdImpl(cmdNotifier);

            List<TaskBranchResult> results = wrapper.GetTaskBranches(wkInfo, taskId);

            // Having no linked branches is not an error; nothing is printed and the exit code is
            // 0.
            if (results == null ||
                results.Count == 0)
            {
                return 0;
            }

            PrintResults(
                (ICmdNotifier)this,
                results,
                defaultFormat);

            return 0;
        }

        /// <summary>
        /// Order matters: "{parentid" must be replaced before "{parent", and
        /// "{repid"/"{repname"/"{repository"/"{repserver" before anything shorter. With "{parent"
        /// first, "{parentid}" would turn into "{5id}".
        /// </summary>
        string ReplaceUserFormat(string format)
        {
            if (format == null || format == String.Empty)
                return null;

            return format.Replace("{tab}", "\t")
                .Replace("{newline}", System.Environment.NewLine)
                .Replace("{id", "{0")
                .Replace("{comment", "{1")
                .Replace("{date", "{2")
                .Replace("{name", "{3")
                .Replace("{parentid", "{4")
                .Replace("{parent", "{5")
                .Replace("{owner", "{6")
                .Replace("{repid", "{7")
                .Replace("{repname", "{8")
                .Replace("{repository", "{8")
                .Replace("{repserver", "{9")
                .Replace("{changeset", "{10");
        }

        private static void PrintResults(
            ICmdNotifier notifier,
            List<TaskBranchResult> results,
            String format)
        {
            foreach (TaskBranchResult result in results)
            {
                notifier.NotifyMessage(String.Format(format,
                    //{0} Branch ID will be used in the verbose command.
                    result.Branch.Id,
                    //{1} Branch comment will be used in the verbose command.
                    result.Branch.Comment,
                    //{2} Branch timestamp will be used in the verbose command.
                    result.Branch.LocalTimeStamp,
                    //{3} Branch name will be used in the verbose command.
                    result.Branch.Name,
                    // {4} Branch parent id
                    result.Branch.ParentBranch,
                    // {5} Branch parent name
                    GetParentBranchName(result),
                    // {6} Branch owner
                    GetBranchOwner(result),
                    // {7} Branch repository id
                    result.Repository.Id,
                    // {8} Branch repository name
                    result.Repository.Name,
                    // {9} Branch repository server
                    ResolveServer.ToDisplayString(result.Repository.Server),
                    // {10} Branch head changeset
                    result.Branch.Changeset  //changeset of the changeset linked to the branch head
                    ));
            }
        }

        /// <summary>
        /// The parent name is the branch name cut at its last '/', e.g. "/main/task1" gives
        /// "br:/main"; a root branch gives "br:".
        /// </summary>
        private static string GetParentBranchName(
            TaskBranchResult result)
        {
            System.String sParentBranchName = System.String.Empty;

            if (result.Branch.ParentBranch != -1)
            {
                //The measure branch (henche the parent) is the same that
                //Branch name - Branch last entry
                int last_branch_sep = result.Branch.Name.LastIndexOf(@"/");
                //The creted branch has been included in this string.
                sParentBranchName = result.Branch.Name.Substring(0, last_branch_sep);
            }
            return string.Format("br:{0}", sParentBranchName);
        }

        /// <summary>
        /// If the owner's name cannot be resolved, falls back to the raw owner data instead of
        /// failing the listing.
        /// </summary>
        private static string GetBranchOwner (
            TaskBranchResult result)
        {
            try
            {
                return UserInfo.Get().GetNameFromSeidOnDefaultServer(
                    result.Branch.Owner);
            }
            catch
            {
                return result.Branch.Owner.Data;
            }
        }

        const string DEFAULT_FORMAT = "br:{3}@rep:{8}@{9}";
    }
}
