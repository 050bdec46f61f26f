/*
 * Implements the ls console command, which lists items from a workspace, from a selector, or from
 * a changeset or branch tree. Execute parses the options, builds one LsDisplay with the resolved
 * format, runs DoLs for each positional argument (or for a default item), and flushes the display
 * at the end. DoLs chooses one of four listing routines. Each routine fetches a tree through
 * LsCmdImpl and prints it through LsCmdPrinter unless --silent is set. Before printing, the tree
 * is walked to collect repository and revision pairs so a BranchInfoRetriever can supply branch
 * data. The fields mDisplay, mbSilent and mbHasToPrintGuids are set in Execute and read by the
 * routines.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Ls;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Utils;

using CmCommands = Codice.Client.Cm.Commands;

namespace Codice.Client.Cm.Commands
{
    class LsCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Default item layout passed to FormatString.GetInfoFormatString together with the user's
        /// format.
        /// </summary>
        const string ITEMINFO_FORMAT = "{0,10} {1:dd/MM/yyyy} {1:HH:mm} {2,-6} {3,-12} {4,-5} {5} {17}";

        /// <summary>
        /// Output buffer for the whole command. It is created once per Execute, filled through
        /// DoDisplayObject, and written out only by FlushOutput at the end.
        /// </summary>
        CmCommands.Ls.LsDisplay mDisplay;

        /// <summary>
        /// When set, each listing routine still fetches its tree but returns 0 before printing
        /// anything.
        /// </summary>
        bool mbSilent;
        /// <summary>
        /// True when the format asks for GUIDs or output is XML. GetLsBasicOptions turns it into
        /// the PrintGuids printer option.
        /// </summary>
        bool mbHasToPrintGuids;

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LIST");
        }

        /// <summary>
        /// Any object that is not an LsDisplayObject reaches the buffer as null because of the as
        /// cast.
        /// </summary>
        protected override void DoDisplayObject(object obj)
        {
            mDisplay.AppendToBuffer(obj as CmCommands.Ls.LsDisplayObject);
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = {
                "--format", "--symlink", "--selector", "-s",
                "-R", "-r", "--recursive", "--tree", "--silent", "--xml",
                "--encoding" };

            // Wildcards are kept literal so DoLs can turn them into a Regex itself.
            cla.DontExpandWildcards();

            string argError;
            if (!CheckCommandOptions.Check(cla, validOptions, out argError))
            {
                notifier.NotifyError(argError);
                return 1;
            }

            string format = cla["--format"];
            // Format precedence: an explicit --format wins. Otherwise --tree gets a built-in tree
            // layout, and failing both, an environment variable is read.
            if (format == null && cla["--tree"] != null)
            {
                format = "{chmod} {<hash>, -25} {<size>,10} {<date>:dd/MM/yyyy} {<date>:HH:mm} {<type>,-6} {<cset>,8} {<branch>, -20} {<revid>, 8} {<itemid>,8} {fullpath}";
            }

            bool bRecursive = cla.IsRecursive();
            mbSilent = cla["--silent"] != null;
            bool bShowSymlinkNode = cla["--symlink"] != null;

            if (format == null)
            {
                format = System.Environment.GetEnvironmentVariable("PLASTIC_LS_FORMAT");
            }

            CmCommands.Ls.LsFormatter lsFormatter = new CmCommands.Ls.LsFormatter();
            // The formatter first normalizes the chosen format (possibly null). The result is then
            // combined with ITEMINFO_FORMAT and a fixed list of sample field values by
            // GetInfoFormatString, which yields the format the display uses.
            format = FormatString.GetInfoFormatString(
                lsFormatter.GetFormatString(format),
                ITEMINFO_FORMAT,
                10, DateTime.Now, "type", "location", "CO", "name",
                "changeset", "fullpath", "repspec", CmEnvironment.UserName,
                123, 12, 12, 12, 12, 12,
                "buildserver.example:8084", "symlinkTarget", "hash", "chmod",
                "wkpath", "branch", "newlocation",
                "guid", "itemguid"
            );

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);

            mDisplay = new CmCommands.Ls.LsDisplay(format, notifier, xmlOutputConfig);
            // Computed after the format is final, because the GUID check inspects the resolved
            // format string.
            mbHasToPrintGuids = lsFormatter.PrintGuid(format) ||
                XmlOutputSerializer.IsXmlOutput(xmlOutputConfig);

            string sel = cla["--selector"];
            if (sel == null)
                sel = cla["-s"];

            // An empty --selector value still counts as selector mode. DoLs then lists the
            // workspace through its selector instead of parsing selector text.
            bool bFromSelector = sel != null;

            string changesetTree = cla["--tree"];

            string item;
            int exitCode = 0;

            List<string> itemsFromInput = new List<string>();

            while ((item = cla.ReadArgument()) != null)
                itemsFromInput.Add(item);

            // With no positional arguments, the default item is the current directory, or "/" when
            // a selector or tree is given.
            if (cla.ArgumentReadCount() == 0)
                itemsFromInput.Add(GetDefaultItem(sel, changesetTree));

            // Each argument is listed separately. A CmException is reported and sets the exit code
            // to 1, while the remaining arguments are still processed.
            foreach (string itemFromInput in itemsFromInput)
            {
                try
                {
                    if (DoLs(
                        itemFromInput,
                        bFromSelector, sel, changesetTree,
                        bRecursive, bShowSymlinkNode,
                        notifier,
                        UnityOrgResolver) == 1)
                    {
                        exitCode = 1;
                    }
                }
                catch (CmException e)
                {
                    notifier.NotifyError(e.Message);
                    exitCode = 1;
                }
            }

            // Everything buffered by every listing is written out in one go here.
            mDisplay.FlushOutput();

            return exitCode;
        }

        /// <summary>
        /// Routes one item: --tree goes to the changeset listing, no selector goes to the workspace
        /// listing, an empty selector goes to the workspace selector listing, and any other
        /// selector text goes to the selector listing. It returns the exit code of the chosen
        /// routine.
        /// </summary>
        int DoLs(
            string item,
            bool bFromSelector, string selector,
            string changesetTree,
            bool bRecursive,
            bool bShowSymlinkNode,
            ICmdNotifier notifier,
            IUnityOrgResolver unityOrgResolver)
        {
            string itemPattern;

            Regex pattern = CommandLineArguments.GetWildcardPattern(
                item, out itemPattern);

            // Tree and selector listings work on server paths, so a local path is converted
            // relative to the current directory. A failed conversion is reported as
            // NOT_VALID_CM_PATH for that item.
            if (!string.IsNullOrEmpty(changesetTree) || !string.IsNullOrEmpty(selector))
            {
                if (!WorkspacePath.IsServerPath(itemPattern))
                {
                    try
                    {
                        itemPattern = WorkspacePath.CmPathFromWorkspacePath(itemPattern,
                            CurrentDirectory.Get());
                    }
                    catch (CmException)
                    {
                        throw new CmClientException("NOT_VALID_CM_PATH", itemPattern);
                    }
                }
            }

            // Checked against null rather than empty, so "--tree" with an empty value still takes
            // this branch, although the path conversion above was skipped.
            if (changesetTree != null)
            {
                RepObjectSpec tree = GetTreeSpec(changesetTree, unityOrgResolver);
                return DoLsFromChangeset(tree, itemPattern, pattern, bRecursive, notifier);
            }

            // With selector text, the workspace is looked up from the current directory, because
            // the item is then a server path. Otherwise the item path, resolved through symlinks,
            // is used.
            string path = bFromSelector && selector != string.Empty ?
                CurrentDirectory.Get() : Platform.GetSymLinkPath(itemPattern);

            WorkspaceInfo wkInfo =
                GetWorkspaceFromPath(path, !bFromSelector);

            bool hasToReturnPathOfWkInSelectorMode =
                bFromSelector && string.IsNullOrEmpty(selector);

            // A workspace is required for plain listings and for the empty-selector case. Only
            // listings with selector text may run outside one.
            if (!bFromSelector || hasToReturnPathOfWkInSelectorMode)
            {
                if (wkInfo == null)
                {
                    throw new CmException("ISNOT_WK", item);
                }
            }

            if (!bFromSelector)
            {
                return DoLsFromWorkspace(
                    wkInfo, itemPattern, pattern, bRecursive, bShowSymlinkNode, notifier);
            }

            if (hasToReturnPathOfWkInSelectorMode)
                return DoLsFromWorkspaceSelector(
                    wkInfo, itemPattern, pattern, bRecursive, notifier);

            return DoLsFromSelector(selector, itemPattern, pattern, bRecursive, notifier);
        }

        /// <summary>
        /// Lists a changeset or branch tree. A spec that resolves to neither type returns 1 without
        /// printing a message. Output uses server paths only, since no workspace is involved.
        /// </summary>
        int DoLsFromChangeset(
            RepObjectSpec objectSpec,
            string cmPath,
            Regex pattern,
            bool bRecursive,
            ICmdNotifier notifier)
        {
            var resolver = new SpecResolver();
            var changesetId = GetChangesetIdFromSpec(resolver, objectSpec);
            if (changesetId < 0)
                return 1;

            TreeContent treeContent = new LsCmdImpl(notifier)
                .LsFromChangeset(
                    resolver.GetRepInfo(objectSpec.repSpec),
                    changesetId,
                    cmPath,
                    bRecursive);

            if (mbSilent)
                return 0;

            CmCommands.Ls.LsSelectorPrinterParams printParams =
                new CmCommands.Ls.LsSelectorPrinterParams();

            printParams.WkInfo = null;
            printParams.Pattern = pattern;

            printParams.LsPrinterOptions = GetLsBasicOptions(
                CmCommands.Ls.LsPrinterOptions.PrintCmPathOnly, bRecursive);

            printParams.WkPath = string.Empty;
            printParams.CmPath = cmPath;

            var branchInfoRetriever = new CmCommands.Ls.BranchInfoRetriever();
            // Branch data is collected from the same tree, starting at the listed path, so the
            // printer can look up branches for every node it prints.
            branchInfoRetriever.Load(TreeContentGetBranches.FromTree(cmPath, treeContent));

            CmCommands.Ls.LsCmdPrinter.PrintSelectorTree(
                notifier, treeContent, printParams, branchInfoRetriever);

            return 0;
        }

        /// <summary>
        /// Collects the repository and revision of every node in a workspace tree into BranchIds,
        /// recursing depth first. A null tree yields an empty list.
        /// </summary>
        static class WorkspaceTreeNodeGetBraches
        {
            internal static List<CmCommands.Ls.BranchInfoRetriever.LoadInfo> FromTree(WorkspaceTreeNode tree)
            {
                if (tree == null)
                    return new List<CmCommands.Ls.BranchInfoRetriever.LoadInfo>();

                var result = new CmCommands.Ls.BranchInfoRetriever.BranchIds();
                Walk(result, tree);
                return result.ToLoadInfo();
            }

            static void Walk(
                CmCommands.Ls.BranchInfoRetriever.BranchIds result,
                WorkspaceTreeNode node)
            {
                result.Add(node.RepSpec, node.RevInfo);

                if (!node.HasChildren)
                    return;

                foreach (var child in node.Children)
                    Walk(result, child);
            }
        }

        /// <summary>
        /// Same collection for a server tree, except that the repository is tracked per subtree. It
        /// starts from the repository that owns root and switches to the xlink's target repository
        /// below any xlink node, including for the xlink node itself.
        /// </summary>
        static class TreeContentGetBranches
        {
            internal static List<CmCommands.Ls.BranchInfoRetriever.LoadInfo> FromTree(
                string root, TreeContent treeContent)
            {
                if (treeContent == null)
                    return new List<CmCommands.Ls.BranchInfoRetriever.LoadInfo>();

                var result = new CmCommands.Ls.BranchInfoRetriever.BranchIds();
                RepositoryInfo rep = treeContent.GetRepositoryInfo(root);
                Walk(result, rep.GetRepSpec(), treeContent.Tree);
                return result.ToLoadInfo();
            }

            static void Walk(
                CmCommands.Ls.BranchInfoRetriever.BranchIds result,
                RepositorySpec repSpec, TreeNode node)
            {
                result.Add(repSpec, node.RevInfo);

                // A null or empty child list ends the recursion for that node.
                if (node.Children == null || node.ChildrenCount == 0)
                    return;

                foreach (var child in node.Children)
                {
                    RepositorySpec childRepSpec = repSpec;

                    if (XlinkTreeNode.IsXlinkNode(child))
                        childRepSpec = XlinkTreeNode.GetXlink(child).RepSpec;

                    Walk(result, childRepSpec, child);
                }
            }
        }

        /// <summary>
        /// Lists items of a local workspace. The path is passed by ref because LsFromWorkspace may
        /// change it.
        /// </summary>
        int DoLsFromWorkspace(
            WorkspaceInfo wkInfo,
            string path,
            Regex pattern,
            bool bRecursive,
            bool bShowSymlinkNode,
            ICmdNotifier notifier)
        {
            string crPath = path;

            WorkspaceTreeNode tree = new LsCmdImpl(notifier)
                .LsFromWorkspace(wkInfo, ref crPath, bRecursive);

            if (mbSilent)
                return 0;

            CmCommands.Ls.LsWorkspacePrinterParams printParams =
                new CmCommands.Ls.LsWorkspacePrinterParams();

            printParams.WkInfo = wkInfo;
            printParams.Pattern = pattern;

            printParams.LsPrinterOptions =
                GetLsFromWorkspaceOptions(bRecursive, bShowSymlinkNode);

            // crPath now holds whatever value LsFromWorkspace left in it, which is not necessarily
            // the argument that was passed in.
            printParams.Path = crPath;

            var branchInfoRetriever = new CmCommands.Ls.BranchInfoRetriever();
            branchInfoRetriever.Load(WorkspaceTreeNodeGetBraches.FromTree(tree));

            CmCommands.Ls.LsCmdPrinter.PrintWorkspaceTree(notifier, tree,
                printParams, branchInfoRetriever);

            return 0;
        }

        /// <summary>
        /// Workspace listings start from no base option and add ShowSymLinks only when --symlink
        /// was given.
        /// </summary>
        CmCommands.Ls.LsPrinterOptions GetLsFromWorkspaceOptions(
            bool bRecursive, bool bShowSymlinkNode)
        {
            CmCommands.Ls.LsPrinterOptions result = GetLsBasicOptions(
                CmCommands.Ls.LsPrinterOptions.None, bRecursive);

            if (bShowSymlinkNode)
                result |= CmCommands.Ls.LsPrinterOptions.ShowSymLinks;

            return result;
        }

        /// <summary>
        /// Lists the workspace through its selector, with private items included. The full
        /// workspace path comes back from LsCmdImpl, and the server path is derived from it
        /// relative to the workspace root.
        /// </summary>
        int DoLsFromWorkspaceSelector(
            WorkspaceInfo wkInfo,
            string path,
            Regex pattern,
            bool bRecursive,
            ICmdNotifier notifier)
        {
            string fullWorkspacePath;

            var lsTree = new LsCmdImpl(notifier)
                .LsFromWorkspaceSelector(
                    wkInfo, path, bRecursive, out fullWorkspacePath);

            if (mbSilent)
                return 0;

            CmCommands.Ls.LsSelectorPrinterParams printParams =
                new CmCommands.Ls.LsSelectorPrinterParams();

            printParams.WkInfo = wkInfo;
            printParams.Pattern = pattern;

            printParams.LsPrinterOptions = GetLsBasicOptions(
                CmCommands.Ls.LsPrinterOptions.PrintPrivates, bRecursive);

            printParams.WkPath = fullWorkspacePath;
            printParams.CmPath = WorkspacePath.ClientToCM(fullWorkspacePath,
                wkInfo.ClientPath);

            var branchInfoRetriever = new CmCommands.Ls.BranchInfoRetriever();
            branchInfoRetriever.Load(TreeContentGetBranches.FromTree(printParams.CmPath, lsTree));

            CmCommands.Ls.LsCmdPrinter.PrintSelectorTree(
                notifier, lsTree, printParams, branchInfoRetriever);

            return 0;
        }

        /// <summary>
        /// Lists the tree described by the selector text at the given server path. Like the
        /// changeset listing, it prints server paths only.
        /// </summary>
        int DoLsFromSelector(
            string selector,
            string cmPath,
            Regex pattern,
            bool bRecursive,
            ICmdNotifier notifier)
        {
            TreeContent tree = new LsCmdImpl(notifier)
                .LsFromSelector(selector, cmPath, bRecursive);

            if (mbSilent)
                return 0;

            CmCommands.Ls.LsSelectorPrinterParams printParams =
                new CmCommands.Ls.LsSelectorPrinterParams();

            printParams.WkInfo = null;
            printParams.Pattern = pattern;

            printParams.LsPrinterOptions = GetLsBasicOptions(
                CmCommands.Ls.LsPrinterOptions.PrintCmPathOnly, bRecursive);

            printParams.WkPath = string.Empty;
            printParams.CmPath = cmPath;

            var branchInfoRetriever = new CmCommands.Ls.BranchInfoRetriever();
            branchInfoRetriever.Load(TreeContentGetBranches.FromTree(cmPath, tree));

            CmCommands.Ls.LsCmdPrinter.PrintSelectorTree(notifier, tree,
                printParams, branchInfoRetriever);

            return 0;
        }

        /// <summary>
        /// Adds the recursive and GUID flags to a base option. For example, PrintCmPathOnly with -R
        /// and a GUID format gives PrintCmPathOnly | PrintRecursive | PrintGuids.
        /// </summary>
        CmCommands.Ls.LsPrinterOptions GetLsBasicOptions(
            CmCommands.Ls.LsPrinterOptions baseOption, bool bRecursive)
        {
            CmCommands.Ls.LsPrinterOptions result = baseOption;

            if (bRecursive)
                result |= CmCommands.Ls.LsPrinterOptions.PrintRecursive;

            if (mbHasToPrintGuids)
                result |= CmCommands.Ls.LsPrinterOptions.PrintGuids;

            return result;
        }

        /// <summary>
        /// Parses the --tree value as a changeset spec first and falls back to a branch spec, so
        /// any text that parses as a changeset is never treated as a branch. The current repository
        /// is the default for both parses.
        /// </summary>
        static RepObjectSpec GetTreeSpec(string tree, IUnityOrgResolver unityOrgResolver)
        {
            SpecGenerator specGenerator = new SpecGenerator(GetCurrentRepository());

            ChangesetSpec changesetSpec = specGenerator.GenChangesetSpec(
                false, tree, unityOrgResolver);

            if(changesetSpec != null)
                return changesetSpec;

            BranchSpec branchSpec = specGenerator.GenBranchSpec(true, tree, unityOrgResolver);

            if (branchSpec == null)
                specGenerator.ExceptIncorrectSpec(tree);

            return branchSpec;
        }

        /// <summary>
        /// Returns the current directory when neither a selector nor a tree was given, and the
        /// server root "/" otherwise.
        /// </summary>
        static string GetDefaultItem(string sel, string cset)
        {
            if (string.IsNullOrEmpty(sel) && string.IsNullOrEmpty(cset))
                return CurrentDirectory.Get();

            return "/";
        }

        /// <summary>
        /// A branch yields the changeset number stored in its BranchInfo, and a changeset yields
        /// its own id. Any other object gives -1, which DoLsFromChangeset turns into exit code 1.
        /// </summary>
        static long GetChangesetIdFromSpec(
            SpecResolver specResolver, RepObjectSpec objectSpec)
        {
            var objectInfo = specResolver.GetObjectInfoFromSpec(objectSpec);
            if (objectInfo is BranchInfo)
                return ((BranchInfo)objectInfo).Changeset;

            if (objectInfo is ChangesetInfo)
                return ((ChangesetInfo)objectInfo).ChangesetId;

            return -1;
        }
    }
}
