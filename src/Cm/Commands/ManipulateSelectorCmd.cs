/*
 * Prints a workspace's selector with each branch rule pinned to a changeset. Execute checks the
 * options and resolves the workspace, using the current directory when no path is given. It then
 * loads the selector, with --equivalent passed through to GetSelector. Manipulate edits the branch
 * rules in place, and Execute then writes the result. For each branch rule, GetChangesetAtDate
 * runs a find query and returns the highest changeset id on that branch dated at or before
 * --atdate.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    [CommandClassAttribute()]
    class ManipulateSelectorCmd : ShowSelectorCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_MANIPULATESELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_MANIPULATESELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_MANIPULATESELECTOR");
        }

        public override int Execute(
            CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Only these two options are accepted; when CheckCommandOptions.Check fails, its error
            // is shown and the exit code is 1.
            string[] parsedOptions = new string[]
            {
                "--equivalent",
                "--atdate"
            };

            string error;

            if (!CheckCommandOptions.Check(cla, parsedOptions, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string workspace = cla.ReadArgument();
            // The fallback is chosen by whether an argument was read, not by the value returned,
            // so an omitted path means the current directory.
            if (cla.ArgumentReadCount() == 0)
            {
                workspace = Platform.GetPath(CurrentDirectory.Get());
            }

            IWorkspaceHandler wkHandler = CmConnection.Get().
                GetWorkspaceHandler();

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                wkHandler, workspace);

            // A path that is not a workspace throws, unlike the selector and option errors, which
            // return 1.
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", new object[] { workspace });

            // A flag: only its presence counts, and any value given to it is ignored.
            bool useEquivalent = cla["--equivalent"] != null;

            string atDate = cla["--atdate"];

            ISelectorHandler selectorHandler = CmConnection.Get().
                GetSelectorHandler();

            // The text is only checked for null, so a workspace with no selector stops here before
            // GetSelector is called.
            var selectorText = selectorHandler.GetSelectorText(wkInfo);

            if (selectorText == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SELECTOR_NOTFOUND));
                return 1;
            }

            WorkspaceSelector selector = selectorHandler.
                GetSelector(wkInfo, useEquivalent);

            // Manipulate changes the selector object itself, so it must run before the selector is
            // written, or the output would show the old rules.
            Manipulate(notifier, wkInfo, selector, atDate);

            WriteTextFromWorkspaceSelector(selector);

            notifier.NotifyMessage(string.Empty);
            return 0;
        }

        static void Manipulate(
            ICmdNotifier notifier, WorkspaceInfo wkInfo, WorkspaceSelector selector, string date)
        {
            foreach (RepositorySelector repSelector in selector.Selectors)
            {
                // Every item of every repository rule is visited; items with no branch rule are
                // skipped.
                foreach (ItemSelector item in repSelector.items)
                {
                    BranchSelector branchSelector = item.branch;
                    if (branchSelector == null)
                        continue;

                    // Without --atdate nothing is changed, and the selector is written as loaded.
                    if (!string.IsNullOrEmpty(date))
                    {
                        var changeset = GetChangesetAtDate(notifier, date, branchSelector.name, wkInfo, repSelector.name);

                        // When no changeset is found, the branch keeps whatever changeset it
                        // already had.
                        if (!string.IsNullOrEmpty(changeset))
                        {
                            branchSelector.changeset = changeset;
                        }
                    }
                }
            }
        }

        static string GetChangesetAtDate(ICmdNotifier notifier, string date, string branch,
            WorkspaceInfo wkInfo, string repository, IUnityOrgResolver unityOrgResolver = null)
        {
            var queryCmd = new FindQueryCmdImpl(wkInfo, notifier, null);
            // Only the first result set is read, and the date, branch and repository are placed
            // inside quotes in the query text.
            var results = queryCmd.FindQuery(
                    $"find changesets where date <= '{date}' and branch = '{branch}' on repository '{repository}'",
                    unityOrgResolver)
                .Result[0];

            if (results.Count < 1)
            {
                // Null here tells Manipulate to leave the branch rule unchanged.
                return null;
            }

            // Keep the highest changeset id rather than the last result, because the result order
            // is not relied on. For example, ids 12, 40 and 33 give "40", as a selector writes it.
            long maxChangeset = 0;
            // Since the maximum starts at 0, a result holding only changeset 0 still returns "0"
            // and not null.
            foreach (var result in results)
            {
                var changeset = ((ChangesetInfo) result).ChangesetId;
                if (changeset > maxChangeset)
                {
                    maxChangeset = changeset;
                }
            }

            return maxChangeset.ToString();
        }
    }
}
