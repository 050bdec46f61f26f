/*
 * Implements the console update command and two small helpers. Execute validates the options,
 * reads one optional path and then takes one of two routes. The single-workspace route updates a
 * workspace to the latest changeset, or switches it to a changeset given with --changeset. Around
 * that update it asks what to do with pending changes and applies the decisions afterwards. The
 * multi-workspace route updates every workspace found under a directory that is not itself inside
 * a workspace. UserAnswer reads yes/no replies from the console, and UserDefinedPathFormatter
 * chooses between repository paths and workspace paths for display.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Mount;

using Codice.Client.Cm.Commands.Merge;
using Codice.Client.Cm.Commands.Shelve;
using Codice.CM.Common.MergeInfo;
using System.IO;
using Codice.Client.Commands.Filter;
using Path = System.IO.Path;

namespace Codice.Client.Cm.Commands
{
    internal class UpdateWorkspaceCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Opening, field and closing separators for machine-readable output. Execute registers
        /// them before it reads the machine-readable options.
        /// </summary>
        internal static readonly string START_SEPARATOR = "<";
        internal static readonly string FIELD_SEPARATOR = ":";
        internal static readonly string END_SEPARATOR = ">";

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UPDATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UPDATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UPDATE");
        }

        /// <summary>
        /// Output is dropped while mbIsSilent is set. Execute sets that flag from the update flags
        /// before any update work starts, so progress and result messages stay quiet under the
        /// silent flag.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            if (mbIsSilent)
                return;

            base.NotifyMessage(msg, isMachineReadable);
        }

        /// <summary>
        /// The exit code is 0 on success or when the user declines to continue, 1 on errors and
        /// MERGE_NEEDED_ERROR_CODE (2) when a required merge was not done.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string error;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string path = cla.ReadArgument();
            // Only one positional argument is accepted. If a second one is present, the command
            // prints the usage and returns 1 without updating anything.
            string onlyShouldNotBeMoreArguments = cla.ReadArgument();
            if (onlyShouldNotBeMoreArguments != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The separators must be set before ReadMachineReadableOptions runs, because that call
            // reads the options that produce output in this format.
            SetMachineReadableSeparators(START_SEPARATOR, FIELD_SEPARATOR, END_SEPARATOR);
            ReadMachineReadableOptions(cla);
            UpdateFlags updateFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(cla);

            mbIsSilent = CheckUpdateFlags.IsSilent(updateFlags);

            // Either flag-driven route gets the same path argument. The path may be null, which
            // the multi-workspace route rejects.
            if (CheckUpdateFlags.IsSingleWorkspaceUpdate(updateFlags))
                return UpdateSingleWorkspace(cla, updateFlags, path, notifier);

            return UpdateWorkspacesInPath(cla, updateFlags, path, notifier);
        }

        /// <summary>
        /// There are two branches. When --last is given, or the path is the workspace root and no
        /// --changeset is given, the workspace is updated to the latest changeset on its branch
        /// with no pending-changes questions. Otherwise the pending changes are checked first, the
        /// update or switch runs, and the decisions about those changes are applied afterwards.
        /// </summary>
        int UpdateSingleWorkspace(
            CommandLineArguments cla,
            UpdateFlags updateFlags,
            string path,
            ICmdNotifier notifier)
        {
            bool bLast = (cla["--last"] != null);

            WorkspaceInfo wkInfo;
            // For an empty path this yields the current workspace and its root. A plain `update`
            // run inside a workspace therefore reaches the latest-changeset branch below.
            SolveWorkspaceInfoAndPath(path, out wkInfo, out path);

            bool bIsWkRoot = IsWkRoot(path, wkInfo);
            IBaseCommands baseCmd = BuildBaseCommands();
            // The progress decision is taken before either branch, so both branches share the same
            // choice between the threaded progress runner and the direct call.
            bool bForceDetailedProgress = MustShowProgressBar(
                cla, BaseConsoleCmd.IsOutputRedirected, updateFlags);


            IUpdateResult result;

            // --last needs a workspace. Without one the command fails before it builds any
            // questioner.
            if (bLast && wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            if (bLast || CanSwitchToLast(cla, bIsWkRoot))
            {
                // Without the progress bar, errors go to the command's own notifier while the
                // update runs, so only the exit code is left to compute.
                if (!bForceDetailedProgress)
                {
                    result = UpdateToLastInCurrentBranch(
                        notifier, cla, baseCmd, wkInfo, updateFlags);

                    return result.HasErrors() ? 1 : 0;
                }

                // In the progress variant the update reports to an UpdateNotifier rather than the
                // console. Its errors are therefore printed here, after the run.
                result = UpdateToLastInCurrentBranchWithDynamicProgress(
                    cla, baseCmd, wkInfo, updateFlags);

                if (!result.HasErrors())
                    return 0;

                NotifyUpdate.Result(notifier, result);
                return 1;
            }

            // All three questioners are silenced when the command is silent or questions are to be
            // ignored. Both operands are booleans, so the non-short-circuit | gives the same
            // result as ||.
            CliContinueWithPendingQuestioner continueWithPendingQuestioner =
                new CliContinueWithPendingQuestioner(GetConsolePrinter(), GetConsoleReader(),
                    mbIsSilent | KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla));

            IShelvePendingChangesQuestioner shelvePendingChangesQuestioner =
                new CliShelvePendingChangesQuestioner(GetConsolePrinter(), GetConsoleReader(),
                    mbIsSilent | KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla));

            IShelveBeforeSwitchOperations shelveOperations =
                new CliShelveBeforeSwitchOperations(null, notifier);

            // Symbolic links in the path are resolved before the selector is built and before the
            // cloak check.
            path = Platform.GetSymLinkPath(path);
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch = new PendingChangesBeforeSwitch(
                continueWithPendingQuestioner,
                shelvePendingChangesQuestioner,
                shelveOperations,
                cla.ContainsOption("--xml") || cla.ContainsOption("--machinereadable"),
                null, notifier);

            // This throws for a path outside any workspace. The --last route is checked above.
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            // GetSelector returns null when no --changeset is given. A non-null selector makes
            // this a switch, and a null one a plain update.
            WorkspaceSelector selector = GetSelector(path, cla, UnityOrgResolver);
            PendingChangesBeforeSwitchResult allowResult;
            if (selector != null)
            {
                allowResult = pendingChangesBeforeSwitch.AllowSwitch(
                    wkInfo, selector, updateFlags, SetSelectorFlags.None);
            }
            else
            {
                allowResult = pendingChangesBeforeSwitch.AllowUpdate(wkInfo, updateFlags);
            }

            // A declined operation exits with 0, the same code as success, and leaves the
            // workspace untouched.
            if (!allowResult.IsOperationAllowed)
                return 0;

            // With a changeset selector, changes shelved to be brought across must leave none
            // behind: any change that was not shelved aborts the switch here. Changes the user
            // chose to keep stay in the workspace.
            if (selector != null && allowResult.BringPendingChanges &&
                BaseCommandsImpl.GetChangesTree(wkInfo) != null)
            {
                throw new PendingChangesException(
                    "CANNOT_SWITCH_WITH_PENDING_CHANGES");
            }

            // A path that is cloaked in this workspace still gets updated, with the CloakedPath
            // flag added so that the launcher knows the target is cloaked.
            if (WkCloakedFilesFilter.CreateForWorkspace(
                    GlobalConfig.Instance, wkInfo.ClientPath, true).IsCloaked(path))
                updateFlags |= UpdateFlags.CloakedPath;

            // LaunchUpdate computes the changeset selector again from the same path and arguments.
            // The validation done by GetSelector above therefore runs a second time.
            result = bForceDetailedProgress ?
                LaunchUpdateWithDynamicProgress(wkInfo, path, updateFlags, cla, UnityOrgResolver) :
                LaunchUpdate(notifier, wkInfo, path, updateFlags, cla, UnityOrgResolver);

            // A null result means the update needed a merge that was not done, and LaunchUpdate
            // already reported it.
            if (result == null)
                return MERGE_NEEDED_ERROR_CODE;

            if (result.HasErrors())
            {
                // Errors are printed here only in the progress case. LaunchUpdate with the console
                // notifier has already reported them while it ran.
                if (bForceDetailedProgress)
                    NotifyUpdate.Result(notifier, result);

                return 1;
            }

            // Applying the decisions happens only after a successful update. allowResult carries
            // what the user chose before the switch, such as bringing shelved changes along.
            CliCalculateApplyShelveAfterSwitchOperations calculateApplyShelveOperations =
                new CliCalculateApplyShelveAfterSwitchOperations(null, notifier, GetConsoleReader());

            IApplyShelveWithConflictsQuestioner applyShelveQuestioner =
                new CliApplyShelveWithConflictsQuestioner(GetConsolePrinter(), GetConsoleReader(),
                    mbIsSilent | KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla));

            PendingChangesAfterSwitch pendingChangesAfterSwitch = new PendingChangesAfterSwitch(
                calculateApplyShelveOperations, applyShelveQuestioner, notifier);

            pendingChangesAfterSwitch.Apply(wkInfo, allowResult);
            return 0;
        }

        /// <summary>
        /// This route is for a directory that holds workspaces. The path must be given, and it must
        /// not lie inside a workspace itself.
        /// </summary>
        int UpdateWorkspacesInPath(
            CommandLineArguments cla,
            UpdateFlags updateFlags,
            string path,
            ICmdNotifier notifier)
        {
            if (string.IsNullOrEmpty(path))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorUpdateIntermediatePath));
                return 1;
            }

            // The path is made absolute and its symbolic links are resolved before any comparison
            // with workspace roots, so a relative path or a link still matches them.
            path = Path.GetFullPath(path);
            path = Platform.GetSymLinkPath(path);

            if (GetWorkspaceFromPath(path, false) != null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorUpdateIntermediatePathIsWk));
                return 1;
            }

            IBaseCommands baseCommands = BuildBaseCommands();

            bool bForceDetailedProgress = MustShowProgressBar(
                cla, BaseConsoleCmd.IsOutputRedirected, updateFlags);

            // Out of all registered workspaces, only those that PathHelper.IsContainedOn places
            // under the path are kept. If none are found, the command succeeds without doing
            // anything.
            List<WorkspaceInfo> wkInfos = GetWorkspacesInPath(
                baseCommands.GetWorkspaceList(), path);

            if (wkInfos.Count == 0)
                return 0;

            // Only the continue questioner is supplied, with no shelve questioner or shelve
            // operations. Pending changes can therefore only be kept or cancel the run, never
            // shelved.
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch =
                new PendingChangesBeforeSwitch(
                    new CliContinueWithPendingQuestioner(GetConsolePrinter(), GetConsoleReader(),
                        mbIsSilent | KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla)),
                    null,
                    null,
                    cla.ContainsOption("--xml") || cla.ContainsOption("--machinereadable"),
                    null,
                    notifier);

            if (!PendingChangesAllowsUpdateForWorkspaces(
                    wkInfos, updateFlags, pendingChangesBeforeSwitch))
                return 0;

            // The launcher gets a null workspace and the directory path, so one launch covers all
            // the workspaces found. The progress text is then built against an empty workspace
            // path.
            IUpdateResult result = bForceDetailedProgress ?
                LaunchUpdateWithDynamicProgress(null, path, updateFlags,
                    cla, UnityOrgResolver) :
                LaunchUpdate(notifier, null, path, updateFlags,
                    cla, UnityOrgResolver);

            if (result == null)
                return MERGE_NEEDED_ERROR_CODE;

            if (!result.HasErrors())
                return 0;

            if (bForceDetailedProgress)
                NotifyUpdate.Result(notifier, result);

            return 1;
        }

        /// <summary>
        /// Both outputs are always assigned. solvedPath is either the current workspace root, for
        /// an empty path, or the absolute form of the given path. wkInfo stays null when that path
        /// belongs to no workspace.
        /// </summary>
        void SolveWorkspaceInfoAndPath(
            string path,
            out WorkspaceInfo wkInfo,
            out string solvedPath)
        {
            wkInfo = null;
            solvedPath = path;

            if (string.IsNullOrEmpty(path))
            {
                wkInfo = GetCurrentWorkspace(true);
                solvedPath = wkInfo.ClientPath;
                return;
            }

            solvedPath = Path.GetFullPath(path);
            wkInfo = GetWorkspaceFromPath(solvedPath, false);
        }

        /// <summary>
        /// For example, with no --changeset and a path equal to the workspace root, the update goes
        /// to the latest changeset. Once --changeset is given, even at the root, the switch route
        /// is used.
        /// </summary>
        static bool CanSwitchToLast(CommandLineArguments cla, bool isWkRoot)
        {
            return cla["--changeset"] == null && isWkRoot;
        }

        static bool IsWkRoot(string path, WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return false;

            // The comparison goes through PathHelper.IsSamePath rather than string equality, so
            // equivalent spellings of the root still count as the root.
            return PathHelper.IsSamePath(path, wkInfo.ClientPath);
        }

        /// <summary>
        /// The update runs through CmThreadWaiter while progress lines are redrawn. The first
        /// delegate does the work, the second prints the final progress and rethrows any exception
        /// the waiter captured, and the third prints intermediate progress. The result is taken
        /// from the closure after Execute returns.
        /// </summary>
        IUpdateResult UpdateToLastInCurrentBranchWithDynamicProgress(
            CommandLineArguments cla,
            IBaseCommands baseCommands,
            WorkspaceInfo wkInfo,
            UpdateFlags updFlags)
        {
            IUpdateResult result = null;
            UpdateNotifier updateNotifier = new UpdateNotifier();

            CmThreadWaiter waiter = new CmThreadWaiter();
            waiter.Execute(
                delegate
                {
                    result = UpdateToLastInCurrentBranch(
                        updateNotifier, cla, baseCommands, wkInfo, updFlags);
                },
                delegate
                {
                    string lastProgressPrinted = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);
                    // The leading carriage return overwrites the previous progress text in place,
                    // and the extra "\r" message ends that line before any later output.
                    NotifyMessageWrite("\r" + lastProgressPrinted);
                    NotifyMessage("\r");

                    // Rethrowing here makes a failure in the work delegate reach this command's
                    // caller instead of being lost with the waiter.
                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate
                {
                    string progressString = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    // Empty progress is not printed, so the line shown last stays visible until
                    // new text arrives.
                    if (string.IsNullOrEmpty(progressString))
                        return;

                    NotifyMessageWrite("\r" + progressString);
                });
            return result;
        }

        IUpdateResult UpdateToLastInCurrentBranch(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            IBaseCommands baseCommands,
            WorkspaceInfo wkInfo,
            UpdateFlags updFlags)
        {
            // Format, XML output and merge behaviour all come from the command line. The notifier
            // passed in receives the update's messages, and that is the console in the direct case
            // or an UpdateNotifier in the progress case.
            return baseCommands.UpdateToLatest(
                wkInfo, GetFormatString(cla), GetXmlOutputConfig(cla),
                updFlags, GetMergeController(cla, notifier), notifier);
        }

        /// <summary>
        /// This mirrors the latest-changeset progress runner but wraps LaunchUpdate. It tolerates a
        /// null workspace by building progress against an empty path, which the multi-workspace
        /// route relies on.
        /// </summary>
        IUpdateResult LaunchUpdateWithDynamicProgress(
            WorkspaceInfo wkInfo,
            string path,
            UpdateFlags flags,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            IUpdateResult result = null;
            UpdateNotifier updateNotifier = new UpdateNotifier();

            string wkPath = wkInfo == null ? string.Empty : wkInfo.ClientPath;

            CmThreadWaiter waiter = new CmThreadWaiter();
            waiter.Execute(
                delegate
                {
                    result = LaunchUpdate(
                        updateNotifier, wkInfo, path, flags, cla, unityOrgResolver);
                },
                delegate
                {
                    string lastProgressPrinted = UpdateProgressBuilder.GetProgress(
                        wkPath, updateNotifier);
                    NotifyMessageWrite("\r" + lastProgressPrinted);
                    NotifyMessage("\r");

                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate
                {
                    string progressString = UpdateProgressBuilder.GetProgress(
                        wkPath, updateNotifier);

                    if (string.IsNullOrEmpty(progressString))
                        return;

                    NotifyMessageWrite("\r" + progressString);
                });
            return result;
        }

        /// <summary>
        /// Returns null only when the launcher fails with one of the two incoming-changes merge
        /// errors, after reporting it. Callers turn null into MERGE_NEEDED_ERROR_CODE, and every
        /// other exception propagates unchanged.
        /// </summary>
        IUpdateResult LaunchUpdate(
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            string path,
            UpdateFlags flags,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            UpdateLauncher updateLauncher = new UpdateLauncher(
                wkInfo, flags, notifier);

            try
            {
                return updateLauncher.Launch(
                    path, GetFormatString(cla), GetXmlOutputConfig(cla),
                    GetMergeController(cla, notifier),
                    GetSelector(path, cla, unityOrgResolver));
            }
            catch (CmClientException ex)
            {
                if (ex.KeyMessage != "INCOMING_CHANGES_DONT_MERGE" &&
                    ex.KeyMessage != "INCOMING_CHANGES_CANNOT_CALCULATE_MERGE")
                    throw;

                NotifyError(notifier, GetErrorFormatString(cla), ex);
            }

            return null;
        }

        /// <summary>
        /// With no --errorformat the bare message is printed. Otherwise the format receives the
        /// message as argument 0 and the code 2 as argument 1, in the order of the "message" and
        /// "code" names declared in GetErrorFormatString.
        /// </summary>
        static void NotifyError(
            ICmdNotifier notifier,
            string errorFormat,
            Exception ex)
        {
            if (errorFormat == null)
            {
                notifier.NotifyError(ex.Message);
                return;
            }

            notifier.NotifyError(
                string.Format(errorFormat, ex.Message,
                    MERGE_NEEDED_ERROR_CODE));
        }

        IRunMergeDuringUpdate GetMergeController(CommandLineArguments cla, ICmdNotifier notifier)
        {
            // Merging during the update is allowed unless --dontmerge is present. The merge
            // controller uses the console reader for any interactive resolution.
            return new UpdateCmdMergeController(
                notifier, GetConsoleReader(), cla["--dontmerge"] == null);
        }

        WorkspaceSelector GetSelector(
            string path,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            string cs = cla["--changeset"];

            if (string.IsNullOrEmpty(cs))
                return null;

            return GetSelector(path, cs, unityOrgResolver);
        }

        /// <summary>
        /// Takes the workspace's current selector, resolves the changeset spec against the path's
        /// repository and checks that both the changeset and its branch exist. It then sets that
        /// changeset on every item of each repository selector for the same repository. For
        /// example, changeset 42 sets item.branch.changeset to "42" on those items.
        /// </summary>
        WorkspaceSelector GetSelector(
            string path,
            string cs,
            IUnityOrgResolver unityOrgResolver)
        {
            WorkspaceSelector cmSelector = GetCurrentSelector(path);

            RepositoryInfo defaultRepForSpec = GetRepositoryFromPath(path);
            ChangesetSpec csSpec = GetChangesetSpec(defaultRepForSpec, cs, unityOrgResolver);

            AssertChangesetBranchExists(defaultRepForSpec, csSpec);

            bool bChangesetFound = false;
            foreach (RepositorySelector cmSelRep in cmSelector.Selectors)
            {
                if (!IsSameRepository(
                        cmSelRep.name, csSpec.repSpec))
                    continue;

                foreach (ItemSelector item in cmSelRep.items)
                {
                    item.branch.changeset = csSpec.csNumber.ToString();
                    bChangesetFound = true;
                }
            }

            // If no repository selector matched the changeset's repository, the changeset cannot
            // be loaded with this configuration, and that is reported as an error.
            if (bChangesetFound)
                return cmSelector;

            throw new CmClientException("CHANGET_NOT_LOAD_ON_CONF",
                csSpec.csNumber);
        }

        /// <summary>
        /// A workspace whose selector cannot be read fails here with the workspace root in the
        /// message.
        /// </summary>
        WorkspaceSelector GetCurrentSelector(string path)
        {
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path);
            WorkspaceSelector cmSelector = CmConnection.Get().GetSelectorHandler().
                GetSelector(wkInfo, false);

            if (cmSelector == null)
                throw new CmException("MSG_NO_SELECTOR", wkInfo.ClientPath);

            return cmSelector;
        }

        static ChangesetSpec GetChangesetSpec(
            RepositoryInfo defaultRep,
            string cs,
            IUnityOrgResolver unityOrgResolver)
        {
            // The path's repository is the default for specs that do not name one. A spec that
            // cannot be parsed is passed to ExceptIncorrectSpec with the original text.
            SpecGenerator specGenerator = new SpecGenerator(defaultRep);
            ChangesetSpec spec = specGenerator.GenChangesetSpec(false, cs, unityOrgResolver);

            if (spec == null)
                specGenerator.ExceptIncorrectSpec(cs);

            return spec;
        }

        /// <summary>
        /// Two checks are made. The spec must resolve to a changeset, and any other object type
        /// also fails the as-cast. The changeset's branch must then be found on the spec's server.
        /// </summary>
        static void AssertChangesetBranchExists(
            RepositoryInfo defaultRep,
            ChangesetSpec spec)
        {
            SpecResolver resolver = new SpecResolver(defaultRep);
            ChangesetInfo csInfo = resolver.GetObjectInfoFromSpec(spec)
                as ChangesetInfo;

            if (csInfo == null)
            {
                throw new CmException("CHANGESET_DOESNTEXIST",
                    spec.csNumber);
            }

            BranchInfo brInfo = CmConnection.Get().GetBranchHandler(
                spec.repSpec.Server).GetBranchInfo(csInfo.RepId, csInfo.BranchId);

            if (brInfo == null)
            {
                throw new CmException("BR_NOT_FOUND",
                    csInfo.BranchId);
            }
        }

        static string GetErrorFormatString(CommandLineArguments cla)
        {
            // DEFAULT_FORMAT_STRING is null, so without --errorformat this yields the value that
            // NotifyError treats as "print the bare message".
            return FormatString.GetInfoFormatString(
                cla["--errorformat"], DEFAULT_FORMAT_STRING,
                new object[]
                {
                        "message",
                        "code"
                });
        }

        static string GetFormatString(CommandLineArguments cla)
        {
            // The object list names the placeholders allowed in --format, in order: path, date,
            // owner and changeset. DateTime.Now stands in the date position.
            return FormatString.GetInfoFormatString(
                cla["--format"], DEFAULT_FORMAT_STRING,
                new object[]
                {
                        "path",
                        DateTime.Now,
                        "owner",
                        "changeset"
                });
        }

        /// <summary>
        /// A null workspace list yields an empty list, which the caller treats as nothing to
        /// update. The capacity covers the case where every workspace matches.
        /// </summary>
        static List<WorkspaceInfo> GetWorkspacesInPath(
            WorkspaceInfo[] allWkInfos,
            string path)
        {
            if (allWkInfos == null)
                return new List<WorkspaceInfo>(0);

            List<WorkspaceInfo> wksInPath =
                new List<WorkspaceInfo>(allWkInfos.Length);

            for (int i = 0; i < allWkInfos.Length; i++)
            {
                if (!PathHelper.IsContainedOn(allWkInfos[i].ClientPath, path))
                    continue;

                wksInPath.Add(allWkInfos[i]);
            }

            return wksInPath;
        }

        /// <summary>
        /// Workspaces are asked in list order, and the first refusal stops the loop. Later
        /// workspaces are never asked and none of them gets updated.
        /// </summary>
        static bool PendingChangesAllowsUpdateForWorkspaces(
            List<WorkspaceInfo> wkInfos,
            UpdateFlags updateFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch)
        {
            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (!pendingChangesBeforeSwitch.AllowUpdate(
                        wkInfo, updateFlags).IsOperationAllowed)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The checks are ordered. Silent output disables the bar, and so does --machinereadable,
        /// even with --forcedetailedprogress. --forcedetailedprogress then enables it even when
        /// output is redirected, and otherwise the bar shows only on a console that is not
        /// redirected.
        /// </summary>
        static bool MustShowProgressBar(
            CommandLineArguments cla,
            bool bIsOutputRedirected,
            UpdateFlags updateFlags)
        {
            if (CheckUpdateFlags.IsSilent(updateFlags))
                return false;

            if (cla["--machinereadable"] != null)
                return false;

            if (cla["--forcedetailedprogress"] != null)
                return true;

            return !bIsOutputRedirected;
        }

        /// <summary>
        /// These option groups make up everything CheckCommandOptions.Check accepts for this
        /// command.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> result = new List<string>();
            KnownCommandOptions.Update.Add(result);
            KnownCommandOptions.MachineReadable.Add(result);
            KnownCommandOptions.SkipInterative.Add(result);
            return result;
        }

        /// <summary>
        /// The selector's repository name is parsed into a spec and compared with the changeset's
        /// spec. Names must match exactly, with case-sensitive string equality, while servers are
        /// compared through ServerLocator.AreSameServer.
        /// </summary>
        static bool IsSameRepository(string rep1, RepositorySpec repSpec2)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            RepositorySpec repSpec1 = specGenerator.GenRepositorySpec(
                false, rep1, null);

            bool bSameServer = ServerLocator.Get().AreSameServer(
                repSpec1.Server, repSpec2.Server);

            return repSpec1.Name.Equals(repSpec2.Name)
                && bSameServer;
        }

        /// <summary>
        /// Set once in Execute from the update flags and read by NotifyMessage and by every
        /// questioner built afterwards.
        /// </summary>
        bool mbIsSilent = false;

        /// <summary>
        /// A null default tells the format helpers and NotifyError that the user gave no format.
        /// </summary>
        private const string DEFAULT_FORMAT_STRING = null;

        // exit code when a command fails because needs to merge
        private const int MERGE_NEEDED_ERROR_CODE = 2;

        /// <summary>
        /// Carries the merge requests the update raises over to the incoming-changes merge, using
        /// the default resolution options and the command's notifier, reader and merge permission.
        /// </summary>
        class UpdateCmdMergeController : IRunMergeDuringUpdate
        {
            internal UpdateCmdMergeController(
                ICmdNotifier notifier,
                IConsoleReader reader,
                bool bIsMergeAllowed)
            {
                mNotifier = notifier;
                mReader = reader;
                mbIsMergeAllowed = bIsMergeAllowed;
            }

            void IRunMergeDuringUpdate.ProcessMerge(
                WorkspaceInfo wkInfo,
                MergeSource mergeSource,
                MountPointWithPath mount)
            {
                IncomingChangesCmd.RunFromMergeSource(
                    wkInfo,
                    mount,
                    mergeSource,
                    mNotifier,
                    mReader,
                    IncomingChangesCmd.BuildDefaultResolutionOptions(),
                    mbIsMergeAllowed);
            }

            readonly ICmdNotifier mNotifier;
            readonly IConsoleReader mReader;
            readonly bool mbIsMergeAllowed;
        }
    }

    /// <summary>
    /// Asks a yes/no question on the console and repeats it until the reply matches a localized yes
    /// or no word.
    /// </summary>
    class UserAnswer
    {
        internal enum Answer
        {
            NotValid = 0,
            Yes = 1,
            No = 2
        }

        internal UserAnswer(
            IConsolePrinter printer,
            IConsoleReader reader)
        {
            mPrinter = printer;
            mReader = reader;
        }

        /// <summary>
        /// The message is printed again on each pass, so every invalid reply shows the question
        /// once more.
        /// </summary>
        public Answer AskYesNo(string message)
        {
            Answer userAnswer = Answer.NotValid;
            do
            {
                mPrinter.WriteLine(message);
                string line = mReader.ReadLine();
                // The end of the input answers no.
                if (line == null)
                    return Answer.No;
                userAnswer = GetAnswer(line);
            } while (userAnswer == Answer.NotValid);

            return userAnswer;
        }

        Answer GetAnswer(string userAnswer)
        {
            if (IsYesAnswer(userAnswer))
                return Answer.Yes;

            if (IsNoAnswer(userAnswer))
                return Answer.No;

            return Answer.NotValid;
        }

        bool IsYesAnswer(string userAnswer)
        {
            // The word lists are loaded on first use and then kept for the object's lifetime.
            if (mValidYesAnswers == null)
                LoadValidYesAnswers();

            return IsValidAnswer(userAnswer, mValidYesAnswers);
        }

        bool IsNoAnswer(string userAnswer)
        {
            if (mValidNoAnswers == null)
                LoadValidNoAnswers();

            return IsValidAnswer(userAnswer, mValidNoAnswers);
        }

        bool IsValidAnswer(string userAnswer, IList<string> validAnswers)
        {
            foreach (string answer in validAnswers)
            {
                // The match is case-insensitive in the current culture, so a reply is accepted in
                // any letter case.
                if (StringComparer.CurrentCultureIgnoreCase.Equals(answer, userAnswer))
                    return true;
            }

            return false;
        }

        void LoadValidNoAnswers()
        {
            mValidNoAnswers = LoadValidAnswers(BaseCommandsLocalization.Name.MsgValidNoAnswers);
        }

        void LoadValidYesAnswers()
        {
            mValidYesAnswers = LoadValidAnswers(BaseCommandsLocalization.Name.MsgValidYesAnswers);
        }

        IList<string> LoadValidAnswers(BaseCommandsLocalization.Name validAnswersId)
        {
            // The localized value holds the accepted words separated by semicolons. Empty entries
            // are dropped, so "a;;b;" yields a and b.
            return BaseCommandsLocalization.GetString(validAnswersId).Split(
                new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        IConsolePrinter mPrinter;
        IConsoleReader mReader;

        IList<string> mValidYesAnswers;
        IList<string> mValidNoAnswers;
    }

    /// <summary>
    /// Chooses how a repository path is shown. The repository path itself is kept when repository
    /// paths were requested, when there is no workspace, or when the item's repository differs from
    /// the workspace root's. Otherwise the path is mapped into the workspace, as an absolute or a
    /// relative path.
    /// </summary>
    static class UserDefinedPathFormatter
    {
        internal static string GetPath(
            RepositoryInfo specifiedRepInfo,
            RepositoryInfo wkRootRepInfo,
            WorkspaceInfo wkInfo,
            string cmPath,
            bool bHasToPrintRepositoryPaths,
            bool bHasToPrintAbsolutePaths)
        {
            if (bHasToPrintRepositoryPaths)
                return cmPath;

            if (wkInfo == null)
                return cmPath;

            // The static object.Equals is used, so two null repositories count as equal and a
            // single null does not.
            if (!Equals(wkRootRepInfo, specifiedRepInfo))
                return cmPath;

            if (bHasToPrintAbsolutePaths)
                return WorkspacePath.GetWorkspacePathFromCmPath(wkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);

            return WorkspacePath.GetWorkspaceRelativePathFromCmPath(cmPath, Path.DirectorySeparatorChar);
        }
    }
}
