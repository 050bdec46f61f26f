/*
 * Implements the console undo command: Execute validates the switches, builds an UndoOptions from
 * them and passes it to UndoCmdImpl, together with the same cached FsReader used to resolve paths.
 * GetUndoPaths resolves the path arguments. It sends each one through a recursive or non-recursive
 * branch into two lists, entries undone as items and entries passed on as directories, plus one
 * shared recursion flag, and then drops entries already covered. When the workspace's changeset
 * has been deleted, the user's selection is replaced by a full recursive undo of the workspace
 * root. That needs a confirmation, or --silent given without filters.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.UndoCmdImpl;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Console command whose help texts come from CmHelpLocalization and whose work is done by
    /// UndoCmdImpl; it also serves as the ICmdNotifier for its own output.
    /// </summary>
    internal class UndoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UNDO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UNDO");
        }

        /// <summary>
        /// Returns 1 on invalid switches, on a silent plus machine-readable conflict or on a
        /// deleted changeset in batch mode. Returns 0 for --getpaths or a declined confirmation,
        /// and otherwise the result of UndoCmdImpl.Execute.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Wildcards stay literal here because GetItemsAndDirectoriesFromPathArgument splits
            // them into directory and pattern and matches them itself through the FsReader.
            cla.DontExpandWildcards();

            if (!CheckCommandOptions.Check(cla, GetOptions(), out string error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Must run before GetUndoOptions, which copies the inherited mbMachineReadable flag
            // and separator fields into the options.
            ReadMachineReadableOptions(cla);

            // One reader backed by a CachedFsNodeReader is shared by the path resolution below and
            // by UndoCmdImpl.
            FsReader fsReader = new FsReader(new Common.FsNodeReaders.CachedFsNodeReader());

            UndoOptions undoOptions = GetUndoOptions(
                notifier, cla, fsReader);
            // Null only comes from the silent/machine-readable conflict, whose message
            // GetUndoOptions has already reported; only the usage text is added here.
            if (undoOptions == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // --getpaths stops after printing the resolved paths and the recursion flag, without
            // reaching UndoCmdImpl.
            if (undoOptions.GetPaths)
            {
                NotifyPaths(
                    notifier, undoOptions.Items, undoOptions.Directories, undoOptions.IsRecursive);
                return 0;
            }

            if (IsWorkspaceChangesetDeleted.Check(undoOptions.wkInfo))
            {
                // Silent mode skips the confirmation only when the flags are All, that is when no
                // --changed/--deleted/--moved/--added filter was given; passing all four filters
                // also yields All and counts as silent.
                bool isSilent = undoOptions.IsSilent &&
                    undoOptions.Flags == UndoFlags.All;

                // Prompting is allowed when --force-interactive is passed or input is not
                // redirected; with neither, and without silent mode, the command fails with the
                // batch-mode message.
                bool bForceInteractive = cla["--force-interactive"] != null
                    || !IsInputRedirected;

                if (!isSilent && !bForceInteractive)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CannotUndoDeletedChangesetMessageBatchMode));
                    return 1;
                }

                // Declining the question is not an error: the command returns 0 before UndoCmdImpl
                // runs.
                if (!isSilent && !CliUndoDeletedChangesetChangesQuestion.AllowDiscardAll(
                        GetConsolePrinter(), GetConsoleReader()))
                {
                    return 0;
                }

                // Reached only after silent acceptance or a confirmed prompt, and overrides
                // whatever paths and filters the user gave.
                SetOptionsForDeletedChangeset(undoOptions);
            }

            return new UndoCmdImpl(this).Execute(undoOptions, fsReader);
        }

        /// <summary>
        /// Turns any selection into a recursive undo of the workspace root with every change kind
        /// and no checked-out, unchanged or dir-only narrowing; Items is emptied so the root
        /// directory is the only entry left.
        /// </summary>
        static void SetOptionsForDeletedChangeset(UndoOptions undoOptions)
        {
            undoOptions.HandleDeletedChangeset = true;
            undoOptions.Items.Clear();
            undoOptions.Directories.Clear();
            undoOptions.Directories.Add(undoOptions.wkInfo.ClientPath);
            undoOptions.IsRecursive = true;
            undoOptions.Flags = UndoFlags.All;
            undoOptions.OnlyCheckedOut = false;
            undoOptions.OnlyUnchanged = false;
            undoOptions.DirOnly = false;
        }

        UndoOptions GetUndoOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            FsReader fsReader)
        {
            UndoOptions undoOptions = new UndoOptions();

            undoOptions.GetPaths = cla["--getpaths"] != null;

            undoOptions.DirOnly = cla["--dir-only"] != null;
            undoOptions.Symlink = cla["--symlink"] != null;
            // Provisional value: GetUndoPaths takes this field by ref and resets it to false
            // before deciding from the arguments.
            undoOptions.IsRecursive = cla.IsRecursive();

            undoOptions.OnlyCheckedOut = cla["--checkedout"] != null;
            undoOptions.OnlyUnchanged = cla["--unchanged"] != null;

            GetUndoPaths(
                cla,
                fsReader,
                undoOptions.Symlink,
                undoOptions.DirOnly,
                out undoOptions.Items,
                out undoOptions.Directories,
                ref undoOptions.IsRecursive);

            // The workspace comes from the first resolved item, else from the first directory;
            // GetCurrentWorkspace(true) is the fallback when nothing was resolved, for example
            // when a wildcard matched nothing.
            if (undoOptions.Items.Count > 0)
                undoOptions.wkInfo = GetWorkspaceFromPath(undoOptions.Items[0]);
            else if (undoOptions.Directories.Count > 0)
                undoOptions.wkInfo = GetWorkspaceFromPath(undoOptions.Directories[0]);
            else
                undoOptions.wkInfo = GetCurrentWorkspace(true);

            // Filters combine as a bit set: --changed --moved gives Changed|Moved, and no filter
            // at all means All.
            undoOptions.Flags = UndoFlags.None;

            if (cla["--changed"] != null)
                undoOptions.Flags |= UndoFlags.Changed;

            if (cla["--deleted"] != null)
                undoOptions.Flags |= UndoFlags.Deleted;

            if (cla["--moved"] != null)
                undoOptions.Flags |= UndoFlags.Moved;

            if (cla["--added"] != null)
                undoOptions.Flags |= UndoFlags.Added;

            if (undoOptions.Flags == UndoFlags.None)
                undoOptions.Flags = UndoFlags.All;

            undoOptions.IsSilent = cla["--silent"] != null;
            undoOptions.IsMachineReadable = mbMachineReadable;

            // Silent and machine-readable output exclude each other; the null return makes Execute
            // print the usage and exit with 1.
            if (undoOptions.IsSilent && undoOptions.IsMachineReadable)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CannotSetSilentAndMachineReadableMessage));
                return null;
            }

            // Separators are copied only in machine-readable mode; otherwise this method leaves
            // them unset.
            if (!undoOptions.IsMachineReadable)
                return undoOptions;

            undoOptions.StartLineSeparator = mStartLineSeparator;
            undoOptions.EndLineSeparator = mEndLineSeparator;
            undoOptions.FieldSeparator = mFieldSeparator;
            return undoOptions;
        }

        /// <summary>
        /// Fills the out lists from the remaining arguments and recomputes isRecursive, which ends
        /// true if any argument set it. That one flag then applies to every directory collected,
        /// whichever argument produced it.
        /// </summary>
        void GetUndoPaths(
            CommandLineArguments cla,
            FsReader fsReader,
            bool bProcessSymlinks,
            bool bDirOnly,
            out List<string> items,
            out List<string> directories,
            ref bool isRecursive)
        {
            items = new List<string>();
            directories = new List<string>();
            isRecursive = false;

            // With no path argument, the wildcard "*" stands in for the current directory's
            // contents; that single expansion returns early and is not deduplicated.
            if (string.IsNullOrEmpty(cla.PeekArgument()))
            {
                GetItemsAndDirectoriesFromPathArgument(
                    "*",
                    cla,
                    bProcessSymlinks,
                    bDirOnly,
                    fsReader,
                    ref items,
                    ref directories,
                    ref isRecursive);
                return;
            }

            string path = null;
            // ReadArgument consumes arguments until it returns null, and every argument adds to
            // the same lists and flag.
            while ((path = cla.ReadArgument()) != null)
            {
                GetItemsAndDirectoriesFromPathArgument(
                    path,
                    cla,
                    bProcessSymlinks,
                    bDirOnly,
                    fsReader,
                    ref items,
                    ref directories,
                    ref isRecursive);
            }

            RemoveRedundantPaths(isRecursive, ref items, ref directories);
        }

        /// <summary>
        /// Resolves one argument to an absolute path, or for a wildcard to its absolute parent
        /// directory plus pattern. It then dispatches on the -r switch, not on the isRecursive
        /// value accumulated so far.
        /// </summary>
        void GetItemsAndDirectoriesFromPathArgument(
            string argument,
            CommandLineArguments cla,
            bool bProcessSymlinks,
            bool bDirOnly,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories,
            ref bool isRecursive)
        {
            // Dropping a trailing separator makes "src/" and "src" resolve alike.
            string path = PathHelper.RemoveLastSlash(
                argument, Path.DirectorySeparatorChar);

            bool isWildCard = CommandLineArguments.
                ContainsWildcards(path);

            CommandLineArguments.WildcardArgument arg = null;
            if (isWildCard)
            {
                arg = CommandLineArguments.GetWildCardArgument(path);

                // The directory part is made absolute against the process's current directory
                // before matching; from here on path names that directory, not the pattern.
                arg = new CommandLineArguments.WildcardArgument(
                    Path.GetFullPath(arg.Directory), arg.Wildcard);

                path = arg.Directory;
            }

            // Applies the --symlink choice through CommandLinePaths before both the workspace
            // lookup and the node read.
            path = CommandLinePaths.GetPath(path, bProcessSymlinks);

            WorkspaceInfo info = GetWorkspaceFromPath(path);
            
            // The workspace root counts as a directory without asking the FsReader; for any other
            // path the node's IsDir decides.
            bool isDir = true;
            if (!PathHelper.IsSamePath(path, info.ClientPath))
                isDir = fsReader.GetFsNodeFromPath(path).IsDir;

            if (cla.IsRecursive())
                GetItemsAndDirectories_Recursive(
                    path, isDir, bDirOnly, isWildCard, arg, fsReader,
                    ref items, ref directories, ref isRecursive);
            else
                GetItemsAndDirectories_NonRecursive(
                    path, isDir, bDirOnly, isWildCard, arg, fsReader,
                    ref items, ref directories);
        }

        /// <summary>
        /// Non-recursive mapping: a file becomes an item, and a file under --dir-only is dropped. A
        /// directory becomes an item under --dir-only and a directory entry otherwise. Wildcard
        /// matches always go to items, never to directories.
        /// </summary>
        static void GetItemsAndDirectories_NonRecursive(
            string path,
            bool isDir,
            bool bDirOnly,
            bool bContainsWildcard,
            CommandLineArguments.WildcardArgument wildcardArg,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories)
        {
            if (bContainsWildcard)
            {
                // The (false, true, false) query skipped under --dir-only is the one the recursive
                // branch stores as items; the (true, false, false) query below is the one it
                // stores as directories.
                if (!bDirOnly)
                    items.AddRange(
                        CommandLineArguments.GetMatchingItems(
                            fsReader, wildcardArg, false, true, false));

                items.AddRange(
                    CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, true, false, false));

                return;
            }

            if (!bDirOnly && !isDir)
            {
                items.Add(path);
                return;
            }

            // Reached only for a file under --dir-only, which is dropped without a message.
            if (!isDir)
                return;

            if (bDirOnly)
                items.Add(path);
            else
                directories.Add(path);
        }

        /// <summary>
        /// Recursive mapping: only a plain directory or a universal wildcard sets isRecursive. A
        /// partial wildcard such as "*.cs" is expanded into items with all three flags set, and
        /// isRecursive is left unchanged.
        /// </summary>
        static void GetItemsAndDirectories_Recursive(
            string path,
            bool isDir,
            bool bDirOnly,
            bool bContainsWildcard,
            CommandLineArguments.WildcardArgument wildcardArg,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories,
            ref bool isRecursive)
        {
            if (bContainsWildcard)
            {
                // Under --dir-only a wildcard yields only items, from the same (true, false, true)
                // query the non-wildcard dir-only case runs under a directory.
                if (bDirOnly)
                {
                    items.AddRange(
                        CommandLineArguments.GetMatchingItems(
                            fsReader, wildcardArg, true, false, true));
                    return;
                }

                // A universal match keeps the split between items and directories and switches
                // recursion on, so the matched directories go on as recursive directory entries.
                if (wildcardArg.IsUniversalMatch())
                {
                    items.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, false, true, false));

                    directories.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, true, false, false));

                    isRecursive = true;
                    return;
                }

                items.AddRange(CommandLineArguments.GetMatchingItems(
                    fsReader, wildcardArg, true, true, true));

                return;
            }

            if (!bDirOnly && !isDir)
            {
                items.Add(path);
                return;
            }

            if (!isDir)
                return;

            // Under --dir-only the directory itself becomes an item and its subtree is expanded
            // with a "*" pattern into more items; isRecursive stays untouched.
            if (bDirOnly)
            {
                items.Add(path);
                items.AddRange(CommandLineArguments.GetMatchingItems(
                    fsReader, new CommandLineArguments.WildcardArgument(path, "*"), true, false, true));
                return;
            }

            // A plain directory with -r is kept whole as a directory entry with recursion switched
            // on.
            directories.Add(path);
            isRecursive = true;
        }

        /// <summary>
        /// Deduplicates both lists with PathHelper's path comparer; the bool values are only set,
        /// never read. It then drops items already covered by a listed directory, with different
        /// coverage rules for recursive and non-recursive runs.
        /// </summary>
        static void RemoveRedundantPaths(
            bool isRecursive,
            ref List<string> items,
            ref List<string> directories)
        {
            Dictionary<string, bool> uniqueItems = new Dictionary<string, bool>(
                PathHelper.GetPathComparer());

            foreach (string item in items)
                uniqueItems[item] = true;

            Dictionary<string, bool> uniqueDirectories = new Dictionary<string, bool>(
                PathHelper.GetPathComparer());

            foreach (string dir in directories)
                uniqueDirectories[dir] = true;

            if (!isRecursive)
            {
                FilterNotRecursive(
                    uniqueItems, uniqueDirectories, out items, out directories);
                return;
            }

            FilterRecursive(
                uniqueItems, uniqueDirectories, out items, out directories);
        }

        /// <summary>
        /// Without recursion a listed directory covers itself and its direct files. With
        /// directories {/wk/src}, the item /wk/src/a.cs is dropped but /wk/src/sub/b.cs stays,
        /// because its parent is /wk/src/sub.
        /// </summary>
        static void FilterNotRecursive(
            Dictionary<string, bool> uniqueItems,
            Dictionary<string, bool> uniqueDirectories,
            out List<string> items,
            out List<string> directories)
        {
            List<string> itemsToRemove = new List<string>();

            foreach (string item in uniqueItems.Keys)
            {
                // These checks read the real disk, not the FsReader; an item missing from disk
                // matches neither branch and is kept.
                if (Directory.Exists(item) &&
                    uniqueDirectories.ContainsKey(item))
                {
                    itemsToRemove.Add(item);
                    continue;
                }

                if (File.Exists(item) &&
                    uniqueDirectories.ContainsKey(Directory.GetParent(item).FullName))
                    itemsToRemove.Add(item);
            }

            // Removal happens in a second loop because a Dictionary cannot be changed while its
            // Keys are being enumerated.
            foreach (string item in itemsToRemove)
                uniqueItems.Remove(item);

            items = new List<string>(uniqueItems.Keys);
            directories = new List<string>(uniqueDirectories.Keys);
        }

        /// <summary>
        /// With recursion, an item is dropped when PathHelper.IsParentOf reports any listed
        /// directory as its parent. Items are checked against the full directory set before that
        /// set itself is reduced by PathHelper.FilterPathsForRecursiveOperation.
        /// </summary>
        static void FilterRecursive(
            Dictionary<string, bool> uniqueItems,
            Dictionary<string, bool> uniqueDirectories,
            out List<string> items,
            out List<string> directories)
        {
            List<string> itemsToRemove = new List<string>();

            foreach (string item in uniqueItems.Keys)
            {
                if (ContainsParent(uniqueDirectories.Keys, item))
                    itemsToRemove.Add(item);
            }

            foreach (string item in itemsToRemove)
                uniqueItems.Remove(item);

            items = new List<string>(uniqueItems.Keys);

            directories = new List<string>(
                PathHelper.FilterPathsForRecursiveOperation(
                    new List<string>(uniqueDirectories.Keys).ToArray()));
        }

        /// <summary>
        /// Linear scan over all directories for each item, stopping at the first parent found.
        /// </summary>
        static bool ContainsParent(ICollection<string> directories, string item)
        {
            foreach (string dir in directories)
                if (PathHelper.IsParentOf(dir, item))
                    return true;

            return false;
        }

        /// <summary>
        /// Prints one ITEM line per item and one DIRECTORY line per directory, each made absolute,
        /// and then RECURSIVE with the bool's text, e.g. "DIRECTORY /wk/src" followed by "RECURSIVE
        /// True".
        /// </summary>
        static void NotifyPaths(
            ICmdNotifier notifier,
            List<string> items,
            List<string> directories,
            bool bRecursive)
        {
            foreach (string item in items)
                notifier.NotifyMessage(string.Format(
                    "ITEM {0}", Path.GetFullPath(item)));

            foreach (string dir in directories)
                notifier.NotifyMessage(string.Format(
                    "DIRECTORY {0}", Path.GetFullPath(dir)));

            notifier.NotifyMessage(string.Format("RECURSIVE {0}", bRecursive));
        }

        /// <summary>
        /// Every switch that Execute or GetUndoOptions reads must be listed here, since Execute
        /// validates the arguments against this list; KnownCommandOptions appends the
        /// machine-readable switches.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>
            {
                "--symlink",
                "-r", "--recursive",
                "--checkedout",
                "--unchanged",
                "--changed",
                "--deleted",
                "--moved",
                "--added",
                "--silent",
                "--getpaths",
                "--dir-only",
                "--force-interactive"
            };

            KnownCommandOptions.MachineReadable.Add(options);
            return options;
        }
    }
}
