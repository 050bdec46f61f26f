/*
 * Applies a shelve to the current workspace as a merge of the shelve's contents into the working
 * tree. The spec comes either from the first positional argument or from a caller such as the
 * shelve command. Any later positional arguments limit which paths are applied. Apply resolves the
 * mount point, the shelve spec and its changeset, turns them into a merge source and hands that to
 * a merge command sharing this command's console.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShelvesetApplyCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_SHELVESET_APPLY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_SHELVESET_APPLY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_SHELVESET_APPLY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);

                return 1;
            }

            // The first positional argument is the shelve spec; reading it here leaves any later
            // arguments for GetPathsToApply.
            string shelveSpecString = cla.ReadArgument();
            if (string.IsNullOrEmpty(shelveSpecString))
            {
                notifier.NotifyError(GetUsage(cla));

                return 1;
            }

            return ApplyShelveset(
                shelveSpecString, cla, UnityOrgResolver);
        }

        internal int ApplyShelveset(
            string shelveSpecString, CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            // C# evaluates these arguments left to right, so GetPathsToApply drains whatever
            // positional arguments are still unread. Preview mode is on whenever cla returns a
            // non-null value for --preview.
            return Apply(
                GetCurrentWorkspace(true),
                shelveSpecString,
                GetCurrentRepository(),
                GetMergeResolutionOptions(cla),
                cla["--mount"],
                cla["--preview"] != null,
                GetPathsToApply(cla),
                this,
                unityOrgResolver);
        }

        int Apply(
            WorkspaceInfo wkInfo,
            string shelveSpecString,
            RepositoryInfo repInfo,
            MergeResolutionOptions resolutionOptions,
            string mountPath,
            bool bPreviewOnly,
            List<string> pathsToApply,
            BaseConsoleCmd cmd,
            IUnityOrgResolver unityOrgResolver)
        {
            // The mount point is looked up from the optional --mount path against the workspace
            // tree.
            MountPointWithPath mountPoint = GetMountPointForRep.Get(
                wkInfo, repInfo, mountPath,
                CmConnection.Get().GetWorkspaceTreeHandler());

            ShelveSpec shelveSpec = GetShelveSpec.Get(
                shelveSpecString, unityOrgResolver);

            // A spec without a repository uses the current one; a spec naming a different
            // repository is rejected before any lookup.
            if (shelveSpec.repSpec != null &&
                !shelveSpec.repSpec.Equals(repInfo.GetRepSpec()))
                throw new CmException("CANT_RESTORE_IN_DIFFERENT_REP");

            ChangesetInfo shInfo = GetShelveInfoFromShelvesetId.Get(
                repInfo, shelveSpec.shNumber);

            MergeSource mergeSource = GetMergeSourceFromShelve.Get(
                repInfo, shInfo);

            MergeCmd mergeCmd = new MergeCmd();
            mergeCmd.CopyConsolePrinter(cmd);
            mergeCmd.CopyConsoleReader(cmd);

            mergeCmd.ApplyShelve(
                wkInfo,
                mergeSource,
                mountPoint,
                CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo),
                BuildMerge.ProgressForShelve(wkInfo),
                resolutionOptions,
                bPreviewOnly,
                pathsToApply);

            // Success always yields 0; failures along the way surface as exceptions rather than as
            // exit codes.
            return 0;
        }

        static List<string> GetPathsToApply(CommandLineArguments cla)
        {
            // With no further arguments the list stays empty.
            List<string> pathsToApply = new List<string>();

            string path;
            while ((path = cla.ReadArgument()) != null)
                pathsToApply.Add(path);

            return pathsToApply;
        }

        static List<string> GetOptions()
        {
            // When the command is invoked directly, only --preview and the merge encoding and
            // comparison options are accepted.
            List<string> options = new List<string>()
            {
                "--preview"
            };

            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);
            return options;
        }

        static MergeResolutionOptions GetMergeResolutionOptions(
            CommandLineArguments cla)
        {
            // The defaults use forced resolution with contributions only from the source; the
            // encoding and comparison options from the command line are then read onto them.
            MergeResolutionOptions mergeResolutionOptions =
                new MergeResolutionOptions(
                    "forced",
                    MergeContributorType.OnlyFromSource,
                    false,
                    false);

            KnownCommandOptions.MergeEncoding.Read(
                mergeResolutionOptions, cla);

            mergeResolutionOptions.ComparisonMethod =
                KnownCommandOptions.MergeComparison.Read(cla);

            return mergeResolutionOptions;
        }
    }
}
