using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands
{
    internal class PartialShelvesetApplyCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SHELVESET_APPLY");

        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SHELVESET_APPLY");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SHELVESET_APPLY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                return (int)(CommandStatus.CommandFailed);
            }

            string sShelvesetName = cla.ReadArgument();

            if (string.IsNullOrEmpty(sShelvesetName))
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)(CommandStatus.CommandFailed);
            }

            WorkspaceInfo wkInfo = GetCurrentWorkspace();

            RepositoryInfo repInfo = GetCurrentRepository();

            ShelveSpec shelveSpec = GetShelveSpec.Get(sShelvesetName, UnityOrgResolver);

            if (shelveSpec.repSpec != null && !shelveSpec.repSpec.Equals(repInfo.GetRepSpec()))
                throw new CmException("CANT_RESTORE_IN_DIFFERENT_REP");

            ChangesetInfo shelveInfo = GetShelveInfoFromShelvesetId.Get(
                repInfo, shelveSpec.shNumber);

            List<ErrorMessage> errors = new PartialShelvesetApplyCmdImpl(
                notifier).Apply(
                wkInfo,
                shelveInfo,
                GetMergeResolutionOptions(cla),
                null,
                new UpdateProgress());

            PrintErrors(notifier, errors);

            if (errors.Count != 0)
                return (int)(CommandStatus.CommandFailed);

            return (int)(CommandStatus.CommandSuccess);
        }

        MergeResolutionOptions GetMergeResolutionOptions(CommandLineArguments cla)
        {
            MergeResolutionOptions result = new MergeResolutionOptions(
                "forced", MergeContributorType.Shelve, false, false);

            KnownCommandOptions.MergeEncoding.Read(result, cla);
            result.ComparisonMethod =
                KnownCommandOptions.MergeComparison.Read(cla);

            return result;
        }

        static void PrintErrors(ICmdNotifier notifier, List<ErrorMessage> errors)
        {
            if (errors == null || errors.Count == 0)
                return;

            foreach (ErrorMessage error in errors)
                notifier.NotifyRawError(error.Error, "ERROR", error.Error);
        }

        static List<string> GetOptions()
        {
            List<string> options = new List<string>();

            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);

            return options;
        }
    }
}
