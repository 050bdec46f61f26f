/*
 * Wires up the listing printers. Each entry point builds a NodePrinter from the shared parameters
 * and the branch cache, then hands it to a tree walker for either a selector tree or a workspace
 * tree. LsPrinterParams carries the workspace, name pattern and option flags common to both
 * listings, and its static helpers each test one flag. The two derived parameter classes add the
 * paths each walker starts from.
 */
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.CM.Client.Differences;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal static class LsCmdPrinter
    {
        internal static void PrintSelectorTree(
            ICmdNotifier notifier,
            TreeContent treeContent,
            LsSelectorPrinterParams printerParams,
            BranchInfoRetriever branchRetriever)
        {
            NodePrinter nodePrinter = new NodePrinter(
                printerParams.WkInfo,
                printerParams.Pattern,
                printerParams.LsPrinterOptions,
                branchRetriever,
                notifier);

            SelectorTreePrinter printer = new SelectorTreePrinter(
                treeContent,
                printerParams.WkInfo,
                nodePrinter,
                printerParams.LsPrinterOptions);

            // The selector walk starts at the tree root with both the workspace path and the
            // repository path, so printed entries can carry both.
            printer.Print(treeContent.Tree, printerParams.WkPath, printerParams.CmPath);
        }

        internal static void PrintWorkspaceTree(
            ICmdNotifier notifier,
            Codice.Client.Commands.WkTree.WorkspaceTreeNode root,
            LsWorkspacePrinterParams printerParams,
            BranchInfoRetriever branchRetriever)
        {
            NodePrinter nodePrinter = new NodePrinter(
                printerParams.WkInfo,
                printerParams.Pattern,
                printerParams.LsPrinterOptions,
                branchRetriever,
                notifier);

            WorkspaceTreePrinter printer = new WorkspaceTreePrinter(
                printerParams.WkInfo,
                nodePrinter,
                printerParams.LsPrinterOptions);

            // The workspace walk needs only one starting path, taken from Path.
            printer.Print(root, printerParams.Path);
        }
    }

    /// <summary>
    /// Holds the settings common to both kinds of listing; the derived classes add their starting
    /// paths.
    /// </summary>
    internal abstract class LsPrinterParams
    {
        internal WorkspaceInfo WkInfo;
        internal Regex Pattern;
        internal LsPrinterOptions LsPrinterOptions;

        internal static bool ShowSymLinks(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.ShowSymLinks);
        }

        internal static bool PrintRecursive(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintRecursive);
        }

        internal static bool PrintGuids(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintGuids);
        }

        internal static bool PrintPrivates(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintPrivates);
        }

        internal static bool PrintCmPathOnly(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintCmPathOnly);
        }

        /// <summary>
        /// True only when every bit of option is set in options. For example, with options =
        /// ShowSymLinks | PrintGuids it returns true for PrintGuids and false for PrintRecursive.
        /// </summary>
        static bool IsOptionEnabled(LsPrinterOptions options, LsPrinterOptions option)
        {
            return (options & option) == option;
        }
    }

    internal class LsWorkspacePrinterParams : LsPrinterParams
    {
        internal string Path;
    }

    internal class LsSelectorPrinterParams : LsPrinterParams
    {
        internal string CmPath;
        internal string WkPath;
    }
}
