/*
 * Checks in workspace paths from the console. Execute validates the options, reads the paths and
 * flags, and passes them to Checkin. Checkin may first turn local changes into pending ones and
 * add private items. It then runs the partial checkin behind a progress display and prints the
 * checked-in items, the created changeset and the errors collected along the way.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;
using Codice.CM.Common.Checkin.Partial;

namespace Codice.Client.Cm.Commands
{
    internal class CheckinCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHECKIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHECKIN");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            List<string> options = new List<string>
            {
                "-c", "--comment", "--commentsfile", "--applychanged", "--private",
                "--update", "--symlink", "--noshowchangeset"
            };
            // The accepted options are this list plus the apply-local-changes and machine-readable
            // sets, which are appended before the check.
            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, options, out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Machine-readable options are read before Checkin runs, because the changeset
            // printing later passes mbMachineReadable.
            ReadMachineReadableOptions(cla);

            bool bSymlink = cla["--symlink"] != null;
            bool bSuggestConflictResolution;
            List<string> sources = PartialCheckinArguments.ReadPathsFromArguments(
                cla, bSymlink, out bSuggestConflictResolution);

            // The workspace is resolved from the first path only.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(sources[0]);

            ApplyLocalChangesOptions applyOptions = ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);
            // --applychanged adds changed items to whatever change types the apply-local-changes
            // options already select.
            if (cla["--applychanged"] != null)
                applyOptions.TypesToApply |= ChangeTypes.Changed;

            string comment = GetComment(cla);

            return Checkin(wkInfo, sources, comment, applyOptions, cla["--private"] != null,
                cla["--noshowchangeset"] == null);
        }

        /// <summary>Applies the local changes asked for, adds the privates, then checks in.</summary>
        internal int Checkin(
            WorkspaceInfo wkInfo,
            List<string> sources,
            string comment,
            ApplyLocalChangesOptions applyOptions,
            bool bAddPrivates,
            bool bShowChangeset)
        {
            ICmdNotifier notifier = this;
            PartialCheckinCmdImpl checkinCmdImpl = new PartialCheckinCmdImpl(notifier, wkInfo);

            List<ItemError> applyErrors = new List<ItemError>();
            // Local changes are applied only when some change type is selected. If applying fails,
            // Checkin returns 1 before any private is added or anything is checked in.
            if (!ChangeTypesOperator.IsEmpty(applyOptions.TypesToApply) &&
                !checkinCmdImpl.ApplyChanged(applyOptions, sources, out applyErrors))
                return 1;

            // Privates are added after the local changes are applied and before the partial
            // checkin starts.
            if (bAddPrivates)
                AddPrivates(sources);

            PrintCheckinProgress printProgress = new PrintCheckinProgress();
            try
            {
                printProgress.Start(
                    CheckinUploadProgressRenderBuilder.BuildCheckinUploadProgressRender(),
                    checkinCmdImpl,
                    this,
                    IsOutputRedirected,
                    wkInfo.ClientPath);

                List<ItemError> ignoredErrors;
                CheckinTree changesetTree = checkinCmdImpl.PartialCheckin(
                    sources, comment, true, false, false, out ignoredErrors);

                // Progress is stopped before the results are printed, so the two outputs do not
                // mix. The finally block also stops it when the checkin throws.
                printProgress.Stop();

                new CheckinNodePrinter(notifier).PrintResults(changesetTree.HeadChgTree, wkInfo);

                // The spec is printed as cs:<id>@<repository>@<server>, for example
                // cs:42@myrep@localhost:8087 when changeset 42 is created in myrep.
                if (bShowChangeset)
                    PrintCreatedChangesetOrShelve.Print(
                        changesetTree,
                        BaseCommandsLocalization.Name.MSG_CHECKIN_RESULTS,
                        "CHANGESET",
                        (ci) => string.Format(
                            "cs:{0}@{1}@{2}",
                            ci.CreatedChangesetId,
                            ci.RepInfo.Name,
                            ResolveServer.ToDisplayString(ci.RepInfo.Server)),
                        mbMachineReadable,
                        this);

                // Errors from applying local changes and the errors the checkin ignored are
                // printed together, after the results and the changeset.
                applyErrors.AddRange(ignoredErrors);
                PrintCheckinIgnoredErrors.Print(notifier, applyErrors, wkInfo);
                return 0;
            }
            finally
            {
                printProgress.Stop();
            }
        }

        void AddPrivates(List<string> sources)
        {
            // The add recurses and also adds private parent directories. The original selection
            // that Add returns is not used.
            AddCmdImpl addCmdImpl = new AddCmdImpl(this);
            AddOptions addOptions = new AddOptions();
            addOptions.Recurse = true;
            addOptions.AddPrivateParents = true;

            IList origSelection;
            addCmdImpl.Add(sources.ToArray(), addOptions, out origSelection);
        }
    }
}
