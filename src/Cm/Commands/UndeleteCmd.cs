/*
 * Restores a deleted item from a revision spec into a target path. Execute checks that the target
 * lies in a workspace whose repository matches any repository the spec names. ConvertToRevSpec
 * turns the spec into an item-and-changeset RevSpec, which is passed to UndeleteCmdImpl. Option
 * and argument-count errors return GENERAL_ERROR, while a bad spec, a target outside a workspace
 * or a repository mismatch throws.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    [TestFriendlyClass]
    internal class UndeleteCmd : BaseConsoleCmd {
        protected override string DoGetDescription() {
            return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_UNDELETE);
        }

        protected override string DoGetUsage() {
            return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_UNDELETE);
        }

        protected override string DoGetHelp() {
            return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_UNDELETE);
        }

        public override int Execute(CommandLineArguments cla) {
            ICmdNotifier notifier = this;

            string errorString;
            if (!CheckCommandOptions.Check(cla, null, out errorString)) {
                notifier.NotifyError(errorString);
                notifier.NotifyError(GetHelp(cla));
                return (int)(Status.GENERAL_ERROR);
            }

            string revSpec = cla.ReadArgument();
            string toPath = cla.ReadArgument();

            // After the two reads above, the read count must be exactly 2; otherwise usage is
            // printed and the command fails.
            if (cla.ArgumentReadCount() != 2) {
                notifier.NotifyError(GetUsage(cla));
                return (int)(Status.GENERAL_ERROR);
            }

            // A relative target is resolved against the process working directory before the
            // workspace lookup.
            toPath = Path.GetFullPath(toPath);

            SpecGenerator specGenerator = new SpecGenerator();

            BaseRevSpec baseRevSpec = specGenerator.GenRevSpec(
                false, revSpec, UnityOrgResolver);

            // Path-based specs are rejected, as is a spec that cannot be parsed.
            if (baseRevSpec == null || baseRevSpec is PathBasedRevSpec)
                specGenerator.ExceptIncorrectSpec(revSpec);

            RepositoryInfo repInfo = GetRepositoryFromPath(toPath);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(toPath);

            if (repInfo == null || wkInfo == null)
                throw new CmException("ISNOT_WK", toPath);

            // A spec without a repository is taken to refer to the target's repository. A spec
            // naming a different repository throws.
            if (baseRevSpec.repSpec != null &&
                !baseRevSpec.repSpec.EqualsToRepInfo(repInfo))
                throw new CmClientException("MUST_BE_ON_SAME_REP", revSpec, toPath);

            RevSpec revSpecFromPath = ConvertToRevSpec(repInfo, baseRevSpec, revSpec);

            UndeleteCmdImpl cmd = new UndeleteCmdImpl(notifier);
            cmd.Undelete(repInfo.GetRepSpec(), wkInfo, revSpecFromPath, toPath);

            return (int)(Status.OK);
        }

        public static RevSpec ConvertToRevSpec(
            RepositoryInfo repInfo,
            BaseRevSpec baseRevSpec,
            string spec)
        {
            // A spec that is already a RevSpec is returned unchanged. Any other kind is resolved
            // in repInfo and must yield a RevisionInfo; anything else, or nothing, throws
            // REVISION_CANT_BE_FOUND.
            if (baseRevSpec is RevSpec)
                return (RevSpec)baseRevSpec;

            SpecResolver resolver = new SpecResolver(repInfo);
            RevisionInfo revInfo = resolver.GetObjectInfoFromSpec(
                baseRevSpec) as RevisionInfo;

            if (revInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);

            // Only the item id and changeset number are kept from the resolved revision.
            return new RevSpec() { itemId = revInfo.ItemId, changesetNumber = revInfo.Changeset };
        }
    }
}
