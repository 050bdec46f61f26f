/*
 * Runs the workspace status console command. GetUserOptions first turns the flags into a
 * WorkspaceStatusOptions bit set plus a StatusUserOptions record that every later step reads.
 * Execute then fills a WorkspaceStatusOutput in a fixed order: the status list, the configuration
 * and head changeset, the pending changes, the changelists and the merge searcher. Finally it
 * hands that output to a printer chosen from the format flags. Changelists and merge information
 * share one IChangedItemsMergesFinder, built only when one of them needs it. Machine-readable mode
 * forces the legacy table printer.
 */
using System.Collections.Generic;
using System;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.BaseCommands.SearchChanges;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Cm.Commands.WkStatus.Printers;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Codice.CM.WorkspaceServer.DataStore.Merge;

namespace Codice.Client.Cm.Commands
{
    class WorkspaceStatusCmd : BaseConsoleCmd
    {
        /// <summary>
        /// The default search set, used when --all is given or no specific search type is named. It
        /// leaves out ignored, cloaked, hidden-changed, directories-with-changes, cut-ignored and
        /// missing-symlink searches. Having every one of these bits set is also what allows the
        /// stored changelists to be rewritten in GetChangeLists.
        /// </summary>
        const WorkspaceStatusOptions ALL_CHANGES_AND_PRIVATES =
            WorkspaceStatusOptions.FindChanged |
            WorkspaceStatusOptions.FindCheckouts |
            WorkspaceStatusOptions.FindAdded |
            WorkspaceStatusOptions.FindPrivates |
            WorkspaceStatusOptions.FindDeleted |
            WorkspaceStatusOptions.FindLocallyDeleted |
            WorkspaceStatusOptions.FindMoved |
            WorkspaceStatusOptions.FindLocallyMoved |
            WorkspaceStatusOptions.FindCopied |
            WorkspaceStatusOptions.FindReplaced;

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACESTATUS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACESTATUS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACESTATUS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // A null result means the options failed validation, and the bad option has already
            // been reported.
            StatusUserOptions userOptions = GetUserOptions(notifier, cla);
            if (userOptions == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // XML output and --short cannot be combined; this returns 1 before any workspace query
            // runs.
            if (userOptions.xmlConfig != null && userOptions.bShortOutputFormat)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.XmlCannotBeUsedWithShortFormat));
                return 1;
            }

            WorkspaceStatusCmdImpl cmdImpl = new WorkspaceStatusCmdImpl(notifier);

            WorkspaceStatusOutput wkStatusOut = new WorkspaceStatusOutput();

            // --nostatus, --noheader and --short skip the status query. A null status list ends
            // the command with exit code 1.
            if (!userOptions.bNoStatus)
            {
                IList wkStatus = cmdImpl.GetStatus(userOptions.wkInfo, userOptions.bSelector);
                if (wkStatus == null)
                    return 1;

                wkStatusOut.SetWorkspaceStatus(wkStatus);
            }

            wkStatusOut.PrintHeadOnly = userOptions.bHead;
            // Configuration is calculated only when something will print it: --wkconfig, --head,
            // or the new header, which is on unless --cset or --compact is given.
            if (userOptions.bPrintWkConfig || userOptions.bNewHeader || userOptions.bHead)
            {
                WorkspaceConfigurationCalculator configCalculator = new WorkspaceConfigurationCalculator();
                configCalculator.Calculate(userOptions.wkInfo, mbMachineReadable);

                string wkMode = configCalculator.GetWorkingModeCode();
                wkStatusOut.SetWorkspaceConfiguration(
                    WorkingModeCode.GetWorkingModeString(wkMode),
                    WorkingModeCode.GetSpecPrefix(wkMode),
                    configCalculator.GetWorkingObject(),
                    configCalculator.GetRepository());

                // Merge links are pending changes, so they are skipped when the change search is
                // suppressed (--header, --nochanges, --head, --selector or --cset).
                if (!userOptions.bNoChanges)
                    wkStatusOut.SetPendingMergeLinks(cmdImpl.GetPendingMergeLinks(userOptions.wkInfo));

                RepositoryInfo repInfo = GetRepositoryFromPath(userOptions.wkInfo.ClientPath);
                if (repInfo == null)
                    throw new CmException("COULDNT_GET_REPOSITORY_FROM_PATH", userOptions.wkInfo.ClientPath);

                // In shelve mode the head value is the negated shelve id, so working object "12"
                // gives -12. Otherwise the int.MaxValue sentinel makes it fall back to the last
                // changeset on the working branch, or to -1 when the branch or changeset is not
                // found.
                long shelveset = GetShelveset(configCalculator);
                if (shelveset == int.MaxValue)
                    shelveset = GetHeadChangeset(userOptions.wkInfo, repInfo);

                wkStatusOut.SetHeadWorkspaceStatus(
                    repInfo.GetRepSpec(), shelveset);
            }

            // Status and changes are printed together only when neither was suppressed and XML
            // output is off.
            wkStatusOut.PrintStatusAndChanges = !userOptions.bNoStatus &&
                !userOptions.bNoChanges &&
                userOptions.xmlConfig == null;

            WorkspaceStatusResult wkChanges = null;
            if (!userOptions.bNoChanges)
            {
                // The Spectre progress display is used only for interactive output, so redirected
                // output carries no spinner text.
                if (IsOutputRedirected)
                    wkChanges = GetChanges(cmdImpl, userOptions);
                else
                    wkChanges = GetChangesWithBeautifulNotification(cmdImpl, userOptions);

            }

            wkStatusOut.SetStatusResult(wkChanges);

            IChangedItemsMergesFinder finder = null;
            List<ChangeList> changeLists = new List<ChangeList>();
            // Changelists need both the changelist flag and a completed change search; otherwise
            // an empty list is set, never null.
            if (userOptions.bWithChangelists && wkChanges != null)
            {
                finder = GetChangedItemsMergesFinder(userOptions.wkInfo);
                changeLists = GetChangeLists(userOptions, wkChanges.Changes, finder);
            }

            wkStatusOut.SetChangeLists(changeLists);
            // Reuses the finder built for changelists if there is one; GetChangesMergesSearcher
            // builds its own only when merge info is wanted.
            wkStatusOut.SetChangesMergesSearcher(GetChangesMergesSearcher(
                cmdImpl, finder, userOptions));

            IWorkspaceStatusPrinter printer = GetWorkspaceStatusPrinter(
                notifier, userOptions, mbMachineReadable);
            printer.PrintOutput(wkStatusOut);
            return 0;
        }

        static WorkspaceStatusResult GetChangesWithBeautifulNotification(
            WorkspaceStatusCmdImpl cmdImpl,
            StatusUserOptions userOptions)
        {
            WorkspaceStatusResult result = null;

            // Start's callback returns nothing, so the result is captured in the local through the
            // closure and returned after the display finishes.
            Spectre.Console.AnsiConsole.Status()
                .Start("Finding pending changes...", ctx =>
                {
                    result = GetChanges(cmdImpl, userOptions);
                });

            return result;
        }

        static WorkspaceStatusResult GetChanges(
            WorkspaceStatusCmdImpl cmdImpl,
            StatusUserOptions userOptions)
        {
            // A whole-workspace search (no path argument, or a wk: spec) takes no path. Otherwise
            // the search runs recursively under the given path.
            if (userOptions.bFullWkChanges)
            {
                return cmdImpl.GetChanges(
                    userOptions.wkInfo,
                    userOptions.statusOptions,
                    userOptions.matchingOptions);
            }

            return cmdImpl.GetChanges(
                userOptions.wkInfo,
                userOptions.path,
                userOptions.statusOptions,
                userOptions.matchingOptions,
                RecursionDepth.Recursive);
        }

        static IWorkspaceStatusPrinter GetWorkspaceStatusPrinter(
            ICmdNotifier notifier,
            StatusUserOptions options,
            bool bMachineReadable)
        {
            WorkspaceStatusPrinterParams printerParams = new WorkspaceStatusPrinterParams();
            printerParams.IsMachineReadable = bMachineReadable;
            printerParams.HasToPrintHeadersInLegacyFormat = options.bPrintHeadersInLegacyFormat;
            printerParams.IsShortOutputFormat = options.bShortOutputFormat;
            printerParams.HasToForcePrintWkRootRelativePaths = options.bForceWkRootRelativePrinting;
            printerParams.HasToForcePrintFullPaths = options.bForceFullPathsPrinting;
            // Machine-readable output always forces the legacy table and drops the new header and
            // pretty format. --noheader, --nostatus and --short drop the header too.
            printerParams.NewHeader = options.bNewHeader && !bMachineReadable && !options.bNoStatus;
            printerParams.LegacyTableFormat = options.bLegacyTableFormat || bMachineReadable;
            printerParams.PrettyFormat = options.bPrettyFormat && !bMachineReadable;
            // True only when FindChanged is set and SkipCheckoutChangedCheck is not. For example,
            // --compact without --iscochanged sets the skip bit, so this is false.
            printerParams.CheckedForChanged =
                AreAllSet(options.statusOptions, WorkspaceStatusOptions.FindChanged) &&
                !AreAllSet(options.statusOptions, WorkspaceStatusOptions.SkipCheckoutChangedCheck);

            return GetPrinter(notifier, options, printerParams);
        }

        static IWorkspaceStatusPrinter GetPrinter(
            ICmdNotifier notifier,
            StatusUserOptions options,
            WorkspaceStatusPrinterParams printerParams)
        {
            // Printer precedence: legacy table first, then XML, then the rich console printer,
            // then the plain printer. With --xml and --compact together the legacy table wins, and
            // --pretty falls back to the plain printer when output is redirected.
            if (printerParams.LegacyTableFormat)
            {
                return new LegacyFormatWorkspaceStatusPrinter(
                    options.wkInfo.ClientPath, printerParams, notifier);
            }

            if (options.xmlConfig != null)
            {
                // XML output always uses workspace-root-relative paths, whatever the path flags
                // say.
                printerParams.HasToForcePrintWkRootRelativePaths = true;
                return new XmlWorkspaceStatusPrinter(
                    options.wkInfo.ClientPath, options.xmlConfig, printerParams);
            }

            if (printerParams.PrettyFormat && !IsOutputRedirected)
            {
                return new RichConsoleWorkspaceStatusPrinter(
                    options.wkInfo.ClientPath, printerParams, notifier);
            }

            return new WorkspaceStatusPrinter(
                options.wkInfo.ClientPath, printerParams, notifier);
        }

        IChangedItemsMergesFinder GetChangedItemsMergesFinder(WorkspaceInfo wkInfo)
        {
            return MergeDataStoreFactory.BuildChangedItemsMergesFinder(wkInfo);
        }

        List<ChangeList> GetChangeLists(
            StatusUserOptions userOptions,
            IList<ChangeInfo> changes,
            IChangedItemsMergesFinder finder)
        {
            // Builds changelists from the found changes and the workspace's stored changelist
            // data.
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(userOptions.wkInfo);

            List<ChangeList> result = new ChangeListBuilder(finder).BuildChangeLists(
                changes, storage);

            // The store is rewritten only after a whole-workspace search with every bit of
            // ALL_CHANGES_AND_PRIVATES set.
            if (MatchAllChangesAndPrivates(userOptions))
                UpdateChangeListsStorage.ReplaceAll(result, storage);

            if (string.IsNullOrEmpty(userOptions.showGivenChangelist))
                return result;

            // --changelist with a name keeps only the first changelist whose name matches,
            // ignoring case; an unknown name throws CHANGELIST_NOT_FOUND.
            foreach (ChangeList change in result)
            {
                if (change.ChangeListInfo.Name.Equals(userOptions.showGivenChangelist,
                    StringComparison.CurrentCultureIgnoreCase))
                    return new List<ChangeList>() { change };
            }

            throw new CmClientException("CHANGELIST_NOT_FOUND", userOptions.showGivenChangelist);
        }

        StatusUserOptions GetUserOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla)
        {
            string badOption;

            // Rejects any option not in GetOptions; the offending option is reported and null
            // makes Execute print the usage.
            if (!CheckCommandOptions.Check(cla, GetOptions(), out badOption))
            {
                notifier.NotifyError(badOption);
                return null;
            }

            // Called before mbMachineReadable is read below and in Execute.
            ReadMachineReadableOptions(cla);

            StatusUserOptions userOptions = new StatusUserOptions();

            userOptions.bSelector =
                cla["--selector"] != null || cla["-s"] != null;

            userOptions.matchingOptions = BuildMovedMatchingOptions.FromCla(cla);

            // --short also suppresses the status section, besides selecting the legacy table
            // format below.
            userOptions.bNoStatus =
                cla["--nostatus"] != null || cla["--noheader"] != null || cla["--short"] != null;

            // --header means header only, so the change search is skipped.
            userOptions.bNoChanges =
                cla["--header"] != null || cla["--nochanges"] != null;

            userOptions.bNoMergesInfo = cla["--nomergesinfo"] != null;
            userOptions.bShortOutputFormat = (cla["--short"] != null);
            userOptions.bForceWkRootRelativePrinting =
                (cla["--wkrootrelativepaths"] != null || cla["--wrp"] != null);
            userOptions.bForceFullPathsPrinting =
                (cla["--fullpaths"] != null || cla["--fullpath"] != null || cla["--fp"] != null);
            userOptions.bPrintWkConfig = cla["--wkconfig"] != null;
            userOptions.bNewHeader = (cla["--cset"] == null && cla["--compact"] == null);
            userOptions.bHead = cla["--head"] != null;
            userOptions.bLegacyTableFormat = (cla["--compact"] != null || cla["--short"] != null);
            userOptions.bPrettyFormat = cla["--pretty"] != null;
            userOptions.bWithChangelists = (cla["--changelists"] != null || cla["--changelist"] != null);
            userOptions.xmlConfig = GetXmlOutputConfig(cla);

            // Compact, machine-readable and XML outputs skip the check of whether checked-out
            // items really changed, unless --iscochanged asks for it.
            if (mbMachineReadable ||
                userOptions.bLegacyTableFormat ||
                userOptions.xmlConfig != null)
            {
                if (!cla.ContainsOption("--iscochanged"))
                    userOptions.statusOptions |= WorkspaceStatusOptions.SkipCheckoutChangedCheck;
            }

            // Changelists are built from controlled changes, so those search bits are added.
            if (userOptions.bWithChangelists)
                SetControlledChanged(userOptions);

            userOptions.showGivenChangelist = cla["--changelist"];

            // --head, --selector and --cset show configuration only, overriding any request for
            // changes.
            if (userOptions.bHead || userOptions.bSelector || cla["--cset"] != null)
                userOptions.bNoChanges = true;

            // Only the first argument is used. With no argument the current directory is the
            // target and the whole workspace is searched.
            string wkPathOrWkSpec = cla.ReadArgument();

            if (cla.ArgumentReadCount() == 0)
            {
                wkPathOrWkSpec = Platform.GetPath(CurrentDirectory.Get());
                userOptions.bFullWkChanges = true;
            }

            // A "wk:" spec (case-sensitive prefix) always means the whole workspace; path stays
            // null in that case so GetChanges takes the full-workspace branch.
            if (IsWorkspaceSpec(wkPathOrWkSpec))
                userOptions.bFullWkChanges = true;

            userOptions.wkInfo = GetWorkspaceInfo(wkPathOrWkSpec);

            userOptions.path = userOptions.bFullWkChanges ? null : wkPathOrWkSpec;

            // Overwrites the field's default of true; --noheaders turns legacy headers off.
            userOptions.bPrintHeadersInLegacyFormat = cla["--noheaders"] == null;

            if (cla["--controlledchanged"] != null)
                SetControlledChanged(userOptions);

            // IsSearchTypeDefined does not look at --hiddenchanged, --cloaked, --cutignored,
            // --dirwithchanges or --symlink, so "--cloaked" alone gets the full default set plus
            // cloaked items.
            if (cla["--all"] != null || !IsSearchTypeDefined(cla))
                SetAllChangedAndPrivatesOptions(userOptions);

            // Individual flags are OR-ed on top of whatever set was chosen above and never remove
            // bits.
            SetIndividualOptions(userOptions, cla);

            // An empty set, or one with only the missing-symlink bit, is widened with the
            // controlled-change searches so the status run always looks for controlled changes.
            if (userOptions.statusOptions == WorkspaceStatusOptions.None ||
                userOptions.statusOptions == WorkspaceStatusOptions.FindMissingSymlinks)
                SetControlledChanged(userOptions);

            return userOptions;
        }

        static List<string> GetOptions()
        {
            List<string> result = new List<string>
            {
                "--selector", "-s",
                "--noheader", "--nostatus",
                "--nochanges", "--header",
                "--controlledchanged", "--added", "--checkout",
                "--copied", "--replaced", "--deleted",
                "--moved", "--changed", "--hiddenchanged",
                "--localdeleted", "--localmoved", "--private",
                "--ignored", "--cloaked", "--cutignored", "--dirwithchanges",
                "--noheaders", "--nomergesinfo", "--short",
                "--wkrootrelativepaths", "--wrp",
                "--fullpaths", "--fullpath", "--fp",
                "--changelists", "--changelist",
                "--symlink", "--xml", "--encoding",
                "--wkconfig", "--cset", "--head", "--compact", "--pretty",
                "--all", "--iscochanged"
            };

            // The moved-matching and machine-readable options are accepted too, so their flags
            // pass validation.
            KnownCommandOptions.MovedMatching.Add(result);
            KnownCommandOptions.MachineReadable.Add(result);

            return result;
        }

        /// <summary>
        /// Controlled changes are checkouts, additions, deletions, moves, copies and replacements;
        /// changed, private and locally deleted or moved items are not included.
        /// </summary>
        void SetControlledChanged(StatusUserOptions userOptions)
        {
            userOptions.statusOptions |=
                WorkspaceStatusOptions.FindCheckouts |
                WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindDeleted |
                WorkspaceStatusOptions.FindMoved |
                WorkspaceStatusOptions.FindCopied |
                WorkspaceStatusOptions.FindReplaced;
        }

        void SetAllChangedAndPrivatesOptions(StatusUserOptions userOptions)
        {
            userOptions.statusOptions |= ALL_CHANGES_AND_PRIVATES;
        }

        void SetIndividualOptions(
            StatusUserOptions userOptions,
            CommandLineArguments cla)
        {
            if (cla["--added"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindAdded;

            if (cla["--checkout"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCheckouts;

            if (cla["--copied"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCopied;

            if (cla["--replaced"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindReplaced;

            if (cla["--deleted"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindDeleted;

            if (cla["--moved"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindMoved;

            if (cla["--localdeleted"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindLocallyDeleted;

            if (cla["--localmoved"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindLocallyMoved;

            if (cla["--private"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindPrivates;

            if (cla["--changed"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindChanged;

            // Hidden-changed items are a kind of changed item, so this sets FindChanged as well.
            if (cla["--hiddenchanged"] != null)
            {
                userOptions.statusOptions |= WorkspaceStatusOptions.FindChanged;
                userOptions.statusOptions |= WorkspaceStatusOptions.FindHiddenChanged;
            }

            if (cla["--ignored"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindIgnored;

            if (cla["--cloaked"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCloaked;

            if (cla["--dirwithchanges"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindDirsWithChanges;

            if (cla["--cutignored"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCutIgnored;

            if (cla["--symlink"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindMissingSymlinks;
        }

        static bool IsSearchTypeDefined(CommandLineArguments cla)
        {
            if (cla["--controlledchanged"] != null)
                return true;

            if (cla["--added"] != null)
                return true;

            if (cla["--checkout"] != null)
                return true;

            if (cla["--copied"] != null)
                return true;

            if (cla["--replaced"] != null)
                return true;

            if (cla["--deleted"] != null)
                return true;

            if (cla["--moved"] != null)
                return true;

            if (cla["--localdeleted"] != null)
                return true;

            if (cla["--localmoved"] != null)
                return true;

            if (cla["--private"] != null)
                return true;

            if (cla["--changed"] != null)
                return true;

            if (cla["--ignored"] != null)
                return true;

            return false;
        }

        bool IsWorkspaceSpec(string arg)
        {
            return arg.StartsWith("wk:");
        }

        WorkspaceInfo GetWorkspaceInfo(string arg)
        {
            IWorkspaceHandler handler = CmConnection.Get().GetWorkspaceHandler();
            return GetWorkspaceFromArgument(handler, arg);
        }

        /// <summary>
        /// Only working mode "SH" with a numeric working object yields a shelve. Its id is negated
        /// so it is not confused with a changeset id, and int.MaxValue means "not a shelve".
        /// </summary>
        static long GetShelveset(WorkspaceConfigurationCalculator wkConfigCalculator)
        {
            string wkMode = wkConfigCalculator.GetWorkingModeCode();
            if(wkMode == "SH" &&
                long.TryParse(wkConfigCalculator.GetWorkingObject(), out long shelveset))
            {
                return -shelveset;
            }

            return int.MaxValue;
        }

        static long GetHeadChangeset(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo)
        {
            IWorkspaceMountFinder mountFinder = (IWorkspaceMountFinder)
                CmConnection.Get().GetWorkspaceTreeHandler();
            MountPointWithPath mountWithPath = mountFinder.GetMountPointFromPath(wkInfo.ClientPath);
            BranchInfo currentBranch = WorkingBranchCalculator.GetWorkingBranch(wkInfo, mountWithPath);
            // -1 stands for "no head changeset", both when the working branch is unknown and when
            // it has no changeset.
            if (currentBranch == null)
                return -1;

            ChangesetInfo lastChangeset = CmConnection.Get().GetItemHandler(repInfo.Server).
                GetLastChangesetOnBranch(repInfo.Id, currentBranch.Id);
            if (lastChangeset == null)
                return -1;

            return lastChangeset.ChangesetId;
        }

        /// <summary>
        /// Only a whole-workspace search with every default search bit set counts as complete.
        /// </summary>
        static bool MatchAllChangesAndPrivates(StatusUserOptions userOptions)
        {
            if (!userOptions.bFullWkChanges)
                return false;

            return AreAllSet(userOptions.statusOptions, ALL_CHANGES_AND_PRIVATES);
        }

        static bool AreAllSet(
            WorkspaceStatusOptions options,
            WorkspaceStatusOptions matchTo)
        {
            // True when every bit of matchTo is set. For options FindChanged | FindAdded, matchTo
            // FindChanged is true, while matchTo ALL_CHANGES_AND_PRIVATES is false.
            return (options & matchTo) == matchTo;
        }

        ChangesMergesSearcher GetChangesMergesSearcher(
            WorkspaceStatusCmdImpl cmdImpl,
            IChangedItemsMergesFinder finder,
            StatusUserOptions userOptions)
        {
            // --nomergesinfo leaves the searcher null and avoids building a finder.
            if (userOptions.bNoMergesInfo)
                return null;

            if (finder == null)
                finder = GetChangedItemsMergesFinder(userOptions.wkInfo);

            return cmdImpl.GetChangesMergesSeacher(finder);
        }

        /// <summary>
        /// Parsed form of the command line, filled once by GetUserOptions and read by Execute and
        /// its helpers.
        /// </summary>
        class StatusUserOptions
        {
            internal bool bSelector;
            internal bool bNoStatus;
            internal bool bNoChanges;
            internal bool bFullWkChanges;
            internal bool bPrintHeadersInLegacyFormat = true;
            internal bool bNoMergesInfo;
            internal bool bShortOutputFormat;
            internal bool bForceWkRootRelativePrinting;
            internal bool bForceFullPathsPrinting;
            internal bool bPrintWkConfig;
            internal bool bWithChangelists;
            internal string showGivenChangelist;

            /// <summary>
            /// Null when the whole workspace is searched; otherwise the path argument for the
            /// recursive search.
            /// </summary>
            internal string path;          
            internal WorkspaceInfo wkInfo;
            internal WorkspaceStatusOptions statusOptions;
            internal MovedMatchingOptions matchingOptions;

            internal bool bNewHeader;
            internal bool bHead;

            internal bool bLegacyTableFormat;
            internal bool bPrettyFormat;

            internal XmlOutputConfig xmlConfig;
        }
    }
}
