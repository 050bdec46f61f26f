/*
 * Switches a workspace to a branch, label, changeset or shelve named on the command line and
 * updates the workspace to match. Execute builds the questioners and pending-change handlers, and
 * SolveSelectorTarget resolves the target into a selector entry. The selector text then flows
 * through ExecuteWithProgress or ExecuteWithoutProgress, which check pending changes, run the
 * update and apply the after-switch handling. The instance field mbIsSilent is set from the update
 * flags and mutes NotifyMessage for the rest of the run. Resolution helpers pass RepositoryInfo by
 * reference, so a spec naming another repository redirects later lookups.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Mount;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using PlasticGui;

namespace Codice.Client.Cm.Commands
{
    internal class SwitchToBranchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SWITCH_TO_BRANCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SWITCH_TO_BRANCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SWITCH_TO_BRANCH");
        }

        /// <summary>
        /// Only this method checks mbIsSilent; in silent mode a message is dropped whether or not
        /// it is machine-readable.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            if (mbIsSilent)
            {
                return;
            }

            base.NotifyMessage(msg, isMachineReadable);
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;

            if (!CheckCommandOptions.Check(
                    cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // Machine-readable switch output uses the same start, field and end separators as the
            // update command.
            SetMachineReadableSeparators(UpdateWorkspaceCmd.START_SEPARATOR,
                UpdateWorkspaceCmd.FIELD_SEPARATOR, UpdateWorkspaceCmd.END_SEPARATOR);
            ReadMachineReadableOptions(cla);

            WorkspaceInfo wkInfo = GetWorkspaceInfo.FromPath(GetWorkspacePath(cla));

            // When no repository option is given, this falls back to the repository of the
            // workspace path.
            RepositoryInfo repInfo = GetRepInfo(cla, wkInfo);

            // The first positional argument becomes the object name here.
            SwitchOptions switchOptions = BuildSwitchOptionsFromArguments(cla);

            // Giving both --label and --changeset, or no target at all, prints the usage and
            // returns 1.
            if (!switchOptions.AreValidOptions())
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            XmlOutputConfig xmlConfig = GetXmlOutputConfig(cla);

            UpdateFlags updateFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(
                cla);

            // Merge-result processing is forced on regardless of the update options given.
            updateFlags |= UpdateFlags.ProcessMergeResult;

            // mbIsSilent is set before the questioners below are built, because each of them
            // receives it, and before any NotifyMessage call it should mute.
            mbIsSilent = CheckUpdateFlags.IsSilent(updateFlags);

            bool bIgnoreQuestions =
                KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla);

            // All three questioners get the same flag, which is true when the ignore-questions
            // option is set or output is silent.
            CliContinueWithPendingQuestioner continueWithPendingQuestioner =
                new CliContinueWithPendingQuestioner(
                    GetConsolePrinter(), GetConsoleReader(),
                    bIgnoreQuestions || mbIsSilent);

            IShelvePendingChangesQuestioner shelvePendingChangesQuestioner =
                new CliShelvePendingChangesQuestioner(
                    GetConsolePrinter(), GetConsoleReader(),
                    bIgnoreQuestions || mbIsSilent);

            IShelveBeforeSwitchOperations shelveBeforeSwitchOperations =
                new CliShelveBeforeSwitchOperations(
                    null, notifier);

            // The before-switch result is later fed into the after-switch Apply; that result is
            // the only link between the two handlers built here.
            PendingChangesBeforeSwitch pendChgsBeforeSwitch =
                new PendingChangesBeforeSwitch(
                    continueWithPendingQuestioner,
                    shelvePendingChangesQuestioner,
                    shelveBeforeSwitchOperations,
                    cla.ContainsOption("--xml") || cla.ContainsOption("--machinereadable"),
                    null, notifier);

            CliCalculateApplyShelveAfterSwitchOperations
                calculateApplyShelveAfterSwitchOperations =
                    new CliCalculateApplyShelveAfterSwitchOperations(
                        null, notifier, GetConsoleReader());

            IApplyShelveWithConflictsQuestioner applyShelveWithConflictsQuestioner =
                new CliApplyShelveWithConflictsQuestioner(
                    GetConsolePrinter(), GetConsoleReader(),
                    bIgnoreQuestions || mbIsSilent);

            PendingChangesAfterSwitch pendChgsAfterSwitch =
                new PendingChangesAfterSwitch(
                    calculateApplyShelveAfterSwitchOperations,
                    applyShelveWithConflictsQuestioner,
                    notifier);

            // Resolution runs after all handlers are built and may throw CmException when no
            // object matches the given name.
            SwitchToSelectorEntry switchTo = SolveSelectorTarget(
                repInfo, switchOptions, UnityOrgResolver);

            string selector = SwitchToBranchCmdImpl.BuildNewSelector(
                wkInfo, switchTo);

            // Both paths return 1 only when the update reports errors; a switch declined by the
            // pending-changes check still exits with 0.
            if (ShouldProgressBeShown(cla, IsOutputRedirected, updateFlags))
            {
                if (!ExecuteWithProgress(
                        notifier, wkInfo, xmlConfig,
                        selector, updateFlags, SetSelectorFlags.None,
                        pendChgsBeforeSwitch, pendChgsAfterSwitch))
                {
                    return 1;
                }
                return 0;
            }

            if (!ExecuteWithoutProgress(
                    notifier, wkInfo, xmlConfig,
                    selector, updateFlags, SetSelectorFlags.None,
                    pendChgsBeforeSwitch, pendChgsAfterSwitch))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// The selector text is parsed into a WorkspaceSelector only for the pending-changes check;
        /// the update itself is driven by the text.
        /// </summary>
        static bool ExecuteWithProgress(
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            XmlOutputConfig xmlConfig,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            PendingChangesAfterSwitch pendingChangesAfterSwitch)
        {
            IUpdateResult result = null;

            WorkspaceSelector wkSelector =
                CmConnection.Get().GetSelectorHandler().GetSelectorFromText(
                    selector, true);

            PendingChangesBeforeSwitchResult pendChgsBeforeSwitchRes =
                pendingChangesBeforeSwitch.AllowSwitch(
                    wkInfo, wkSelector, updateFlags, setSelectorFlags);

            // A declined switch returns true, so the command ends without updating and without
            // running the after-switch handling.
            if (!pendChgsBeforeSwitchRes.IsOperationAllowed)
            {
                return true;
            }

            result = SwitchWithProgress(
                notifier, wkInfo, selector, xmlConfig,
                updateFlags, setSelectorFlags);

            if (result.HasErrors())
            {
                return false;
            }

            // After-switch handling runs only when the update finished without errors.
            pendingChangesAfterSwitch.Apply(
                wkInfo, pendChgsBeforeSwitchRes);

            return true;
        }

        /// <summary>
        /// Follows the same sequence as ExecuteWithProgress, but the update runs on the calling
        /// thread with no update notifier.
        /// </summary>
        static bool ExecuteWithoutProgress(
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            XmlOutputConfig xmlConfig,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            PendingChangesAfterSwitch pendingChangesAfterSwitch)
        {
            WorkspaceSelector wkSelector =
                CmConnection.Get().GetSelectorHandler().GetSelectorFromText(
                    selector, true);

            PendingChangesBeforeSwitchResult pendChgsBeforeSwitchRes =
                pendingChangesBeforeSwitch.AllowSwitch(
                    wkInfo, wkSelector, updateFlags, setSelectorFlags);

            if (!pendChgsBeforeSwitchRes.IsOperationAllowed)
            {
                return true;
            }

            IUpdateResult result = Switch(
                wkInfo, selector, xmlConfig,
                updateFlags, setSelectorFlags,
                null, notifier);

            if (result.HasErrors())
            {
                return false;
            }

            pendingChangesAfterSwitch.Apply(
                wkInfo, pendChgsBeforeSwitchRes);

            return true;
        }

        /// <summary>
        /// Runs the switch through a CmThreadWaiter while updateNotifier collects the progress that
        /// the other two delegates print. The result is captured by the first delegate and returned
        /// once Execute returns.
        /// </summary>
        static IUpdateResult SwitchWithProgress(
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            string selector,
            XmlOutputConfig xmlConfig,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags)
        {
            IUpdateResult result = null;

            UpdateNotifier updateNotifier = new UpdateNotifier();

            CmThreadWaiter waiter = new CmThreadWaiter();

            waiter.Execute(
                delegate
                {
                    result = Switch(
                        wkInfo, selector, xmlConfig,
                        updateFlags, setSelectorFlags,
                        updateNotifier, notifier);
                },
                delegate
                {
                    string progressText = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);
                    // The leading carriage return moves the cursor to the start of the line, so
                    // this text overwrites the previous progress line.
                    notifier.NotifyMessageWrite("\r" + progressText);

                    notifier.NotifyMessage("\r");

                    // An exception captured by the waiter is rethrown here, so the caller sees the
                    // failure rather than an unset result.
                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate
                {
                    string progressText = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);
                    // Nothing is written while there is no progress text yet.
                    if (string.IsNullOrEmpty(progressText))
                        return;
                    notifier.NotifyMessageWrite("\r" + progressText);
                }
            );

            return result;
        }

        /// <summary>
        /// Parses the branch spec, switches repInfo to the repository the spec names when it
        /// differs, and resolves the branch there. An unparsable spec throws
        /// INCORRECT_BR_CLIENT_SPEC.
        /// </summary>
        internal static BranchInfo GetBranchInfo(
            string branch, ref RepositoryInfo repInfo, IUnityOrgResolver unityOrgResolver)
        {
            BranchSpec branchSpec = GetBranchSpec(branch, unityOrgResolver);
            repInfo = GetRepInfoFromSpec(branchSpec.repSpec, repInfo);

            SpecResolver resolver = new SpecResolver(repInfo);

            return (BranchInfo)resolver.GetObjectInfoFromSpec(branchSpec);
        }

        static SwitchOptions BuildSwitchOptionsFromArguments(
            CommandLineArguments cla)
        {
            return new SwitchOptions()
            {
                Label = cla["--label"],
                Changeset = cla["--changeset"],
                ObjectName = cla.ReadArgument()
            };
        }

        /// <summary>
        /// Silent or machine-readable runs never show progress. With --forcedetailedprogress it is
        /// shown even when output is redirected; otherwise it appears only on an unredirected
        /// console. Example: redirected output with --forcedetailedprogress and no silent flag
        /// yields true.
        /// </summary>
        static bool ShouldProgressBeShown(
            CommandLineArguments cla,
            bool bIsOutputRedirected,
            UpdateFlags updateFlags)
        {
            if (CheckUpdateFlags.IsSilent(updateFlags) ||
                cla["--machinereadable"] != null)
            {
                return false;
            }

            if (cla["--forcedetailedprogress"] != null)
                return true;

            return !bIsOutputRedirected;
        }

        /// <summary>
        /// An explicit --label wins, then --changeset. Otherwise the positional name is tried as a
        /// branch, a label, a shelve and finally a changeset, and the first match wins. So a name
        /// that is both a branch and a label switches to the branch.
        /// </summary>
        static SwitchToSelectorEntry SolveSelectorTarget(
            RepositoryInfo repInfo,
            SwitchOptions switchOptions,
            IUnityOrgResolver unityOrgResolver)
        {
            // repInfoLocal is handed by reference to each lookup. Once a lookup has parsed a spec
            // naming another repository, it is replaced even if the object is then not found, and
            // later attempts run against that repository.
            RepositoryInfo repInfoLocal = repInfo;

            if (switchOptions.IsLabelSpecified())
            {
                MarkerInfo labelMarkerInfo = SafeGetMarkerInfo(
                    switchOptions.Label, ref repInfoLocal, unityOrgResolver);

                if (labelMarkerInfo == null)
                    throw new CmException(
                        "DOES_NOT_EXIST", switchOptions.Label);

                return new SwitchToLabelSelectorEntry(
                    repInfoLocal, labelMarkerInfo.Name);
            }

            if (switchOptions.IsChangesetSpecified())
            {
                ChangesetInfo csetInfo = SafeGetChangesetInfo(
                    switchOptions.Changeset, ref repInfoLocal, unityOrgResolver);

                if (csetInfo == null)
                    throw new CmException(
                        "DOES_NOT_EXIST", switchOptions.Changeset);

                // A changeset target becomes a selector on the changeset's branch, so the branch
                // is fetched by id and its name is used together with the changeset id.
                BranchInfo branchInfo = GetBranchInfo(repInfoLocal, csetInfo.BranchId);

                if (branchInfo == null)
                    throw new CmException(
                        "DOES_NOT_EXIST", switchOptions.Changeset);

                return new SwitchToChangesetSelectorEntry(
                    repInfoLocal, branchInfo.Name, csetInfo.ChangesetId.ToString());
            }

            BranchInfo brInfo = SafeGetBranchInfo(
                switchOptions.ObjectName, ref repInfoLocal, unityOrgResolver);

            if (brInfo != null)
                return new SwitchToBranchSelectorEntry(repInfoLocal, brInfo.Name);

            MarkerInfo markerInfo = SafeGetMarkerInfo(
                switchOptions.ObjectName, ref repInfoLocal, unityOrgResolver);

            if (markerInfo != null)
                return new SwitchToLabelSelectorEntry(
                    repInfoLocal, markerInfo.Name);

            // Unlike the other lookups, this one is not wrapped in a try, so resolution errors for
            // a valid shelve spec propagate. It yields null only when the name does not parse as a
            // shelve spec.
            ChangesetInfo changesetInfo = GetShelveInfo(
                switchOptions.ObjectName, ref repInfoLocal, unityOrgResolver);

            // The id is negated for the selector entry, so a ChangesetId of -7 gives 7.
            if (changesetInfo != null)
                return new SwitchToShelveSelectorEntry(
                    repInfoLocal, (-changesetInfo.ChangesetId).ToString());

            ChangesetInfo csInfo = SafeGetChangesetInfo(
                switchOptions.ObjectName, ref repInfoLocal, unityOrgResolver);

            // DOES_NOT_EXIST is raised with the positional name only after all four
            // interpretations have failed.
            if (csInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST", switchOptions.ObjectName);

            BranchInfo csBranchInfo = GetBranchInfo(repInfoLocal, csInfo.BranchId);

            if (csBranchInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST", switchOptions.ObjectName);

            return new SwitchToChangesetSelectorEntry(
                repInfoLocal, csBranchInfo.Name, csInfo.ChangesetId.ToString());
        }

        static IUpdateResult Switch(
            WorkspaceInfo wkInfo,
            string selector,
            XmlOutputConfig xmlConfig,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            UpdateNotifier updateNotifier,
            ICmdNotifier notifier)
        {
            // A new implementation object is built for each call; updateNotifier is null when
            // progress is not shown.
            SwitchToBranchCmdImpl switchToBranchCmdImpl = BuildSwitchToBranchImpl(
                wkInfo, xmlConfig,
                updateFlags, setSelectorFlags,
                updateNotifier, notifier);

            return switchToBranchCmdImpl.SetSelectorAndUpdate(selector);
        }

        /// <summary>
        /// Looks up the branch by numeric id on the repository's server, since changesets carry
        /// only a BranchId.
        /// </summary>
        static BranchInfo GetBranchInfo(
            RepositoryInfo repInfo, long brId)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, brId);
        }

        static SwitchToBranchCmdImpl BuildSwitchToBranchImpl(
            WorkspaceInfo wkInfo,
            XmlOutputConfig xmlConfig,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            UpdateNotifier updNotifier,
            ICmdNotifier notifier)
        {
            return new SwitchToBranchCmdImpl(
                wkInfo, null,
                xmlConfig, updateFlags, setSelectorFlags,
                null, notifier, updNotifier, null);
        }

        /// <summary>
        /// Any exception during parsing or resolution is logged as a warning and turned into null,
        /// which SolveSelectorTarget treats as no match.
        /// </summary>
        static BranchInfo SafeGetBranchInfo(string branch, ref RepositoryInfo repInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            try
            {
                return GetBranchInfo(branch, ref repInfo, unityOrgResolver);
            }
            catch
            {
                mLog.WarnFormat("Branch not found: {0}.", branch);
                return null;
            }
        }

        static ChangesetInfo GetShelveInfo(
            string objSpecStr, ref RepositoryInfo repInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            ShelveSpec shelveSpec = new SpecGenerator().GenShelveSpec(
                true, objSpecStr, unityOrgResolver);
            if (shelveSpec == null)
                return null;

            // The shelve is resolved against the current repInfo, which this method leaves as it
            // is.
            return new SpecResolver(repInfo).ResolveShelveSpec(shelveSpec);
        }

        static MarkerInfo SafeGetMarkerInfo(string label, ref RepositoryInfo repInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            try
            {
                return GetMarkerInfo(label, ref repInfo, unityOrgResolver);
            }
            catch
            {
                mLog.WarnFormat("Label not found: {0}.", label);
                return null;
            }
        }

        /// <summary>
        /// Spec parsing, repository switch and resolution follow the same pattern as the branch
        /// lookup; the result is cast to MarkerInfo.
        /// </summary>
        static MarkerInfo GetMarkerInfo(
            string label, ref RepositoryInfo repInfo, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec markerSpec = GetMarkerSpec(label, unityOrgResolver);
            repInfo = GetRepInfoFromSpec(markerSpec.repSpec, repInfo);

            SpecResolver resolver = new SpecResolver(repInfo);

            return (MarkerInfo)resolver.GetObjectInfoFromSpec(markerSpec);
        }

        /// <summary>
        /// Throws INCORRECT_LB_CLIENT_SPEC when the label text does not parse; SafeGetMarkerInfo
        /// turns that exception into null.
        /// </summary>
        static MarkerSpec GetMarkerSpec(string label, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec markerSpec = new SpecGenerator().GenMarkerSpec(
                false, label, unityOrgResolver);
            if (markerSpec == null)
                throw new CmException("INCORRECT_LB_CLIENT_SPEC", label);
            return markerSpec;
        }

        /// <summary>
        /// Has the same contract as SafeGetBranchInfo: any failure is logged and returns null.
        /// </summary>
        static ChangesetInfo SafeGetChangesetInfo(string changeset, ref RepositoryInfo repInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            try
            {
                return GetChangesetInfo(changeset, ref repInfo, unityOrgResolver);
            }
            catch
            {
                mLog.WarnFormat("Changeset not found: {0}.", changeset);
                return null;
            }
        }

        static ChangesetInfo GetChangesetInfo(
            string changeset, ref RepositoryInfo repInfo, IUnityOrgResolver unityOrgResolver)
        {
            ChangesetSpec changesetSpec = GetChangesetSpec(changeset, unityOrgResolver);
            repInfo = GetRepInfoFromSpec(changesetSpec.repSpec, repInfo);

            SpecResolver resolver = new SpecResolver(repInfo);

            return (ChangesetInfo)resolver.GetObjectInfoFromSpec(changesetSpec);
        }

        /// <summary>
        /// Throws INCORRECT_CS_CLIENT_SPEC when the text does not parse as a changeset spec.
        /// </summary>
        static ChangesetSpec GetChangesetSpec(string changeset, IUnityOrgResolver unityOrgResolver)
        {
            ChangesetSpec changesetSpec = new SpecGenerator().GenChangesetSpec(
                false, changeset, unityOrgResolver);
            if (changesetSpec == null)
                throw new CmException("INCORRECT_CS_CLIENT_SPEC", changeset);
            return changesetSpec;
        }

        static BranchSpec GetBranchSpec(string branchSpec, IUnityOrgResolver unityOrgResolver)
        {
            BranchSpec branchObjSpec = new SpecGenerator().GenBranchSpec(
                false, branchSpec, unityOrgResolver);
            if (branchObjSpec == null)
                throw new CmException("INCORRECT_BR_CLIENT_SPEC", branchSpec);
            return branchObjSpec;
        }

        /// <summary>
        /// Reads the repository from --repository or its single-dash alias, preferring the
        /// double-dash form when both are present. With neither, the repository is taken from the
        /// workspace's client path.
        /// </summary>
        RepositoryInfo GetRepInfo(CommandLineArguments cla, WorkspaceInfo wkInfo)
        {
            string repSpec = cla["--repository"];
            if (repSpec == null)
                repSpec = cla["-repository"];
            if (repSpec == null)
            {
                RepositoryInfo defaultRepInfo;
                GetRepositoryInfo.TryFromPath(wkInfo.ClientPath, out defaultRepInfo);
                return defaultRepInfo;
            }

            // A failure to resolve the given spec is logged and yields null, so the command
            // continues; GetRepInfoFromSpec then resolves any repository that a target spec names.
            try
            {
                return BuildBaseCommands().GetRepositoryInfo(repSpec, UnityOrgResolver);
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("{0} - will continue - {1}", e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns defaultRepInfo when the spec names no repository or the same one, which avoids
        /// another resolve. Otherwise, or when there is no default, the spec's repository is
        /// resolved.
        /// </summary>
        static RepositoryInfo GetRepInfoFromSpec(
            RepositorySpec repSpec, RepositoryInfo defaultRepInfo)
        {
            if (repSpec == null)
                return defaultRepInfo;

            if (defaultRepInfo == null || !repSpec.EqualsToRepInfo(defaultRepInfo))
                return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            return defaultRepInfo;
        }

        static List<string> GetOptions()
        {
            // These are the options the switch command accepts; the update, machine-readable and
            // skip-interactive sets are appended from KnownCommandOptions.
            List<string> options = new List<string>()
            {
                "--label",
                "--changeset",
                "--repository",
                "-repository",
                "--workspace",
                "-wk",
                "--forcedetailedprogress",
                "--xml",
                "--encoding"
            };

            KnownCommandOptions.Update.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);
            KnownCommandOptions.SkipInterative.Add(options);
            return options;
        }

        /// <summary>
        /// Set once in Execute from the update flags and read by NotifyMessage. It stays false
        /// until then, so earlier messages are printed.
        /// </summary>
        bool mbIsSilent;

        static readonly ILog mLog = LogManager.GetLogger("SwitchToBranch");
    }

    /// <summary>
    /// Holds the target named on the command line: a positional object name, a --label value and a
    /// --changeset value. Each counts as given only when it is non-empty.
    /// </summary>
    internal class SwitchOptions
    {
        internal string ObjectName;
        internal string Label;
        internal string Changeset;

        /// <summary>
        /// Label plus changeset is rejected; any single target passes, as does a label or changeset
        /// alongside an object name. Example: --label L with name X is valid, and
        /// SolveSelectorTarget then ignores X.
        /// </summary>
        internal bool AreValidOptions()
        {
            if (IsLabelSpecified() && IsChangesetSpecified())
                return false;

            return IsObjectSpecified() || IsLabelSpecified() || IsChangesetSpecified();
        }

        internal bool IsLabelSpecified()
        {
            return IsSpecified(Label);
        }

        internal bool IsChangesetSpecified()
        {
            return IsSpecified(Changeset);
        }

        internal bool IsObjectSpecified()
        {
            return IsSpecified(ObjectName);
        }

        static bool IsSpecified(string name)
        {
            return !string.IsNullOrEmpty(name);
        }
    }
}
