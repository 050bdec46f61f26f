/*
 * Reverts workspace items to a revision given on the command line, one spec per argument. For each
 * spec it parses a path-based revision spec and finds the workspace. It reads the item's current
 * workspace revision to get its item id, then builds a spec for that same item at the requested
 * changeset, branch or label. It resolves that spec and passes both revisions to RevertCmdImpl.
 * Failures are thrown as CmException and are not caught in this command.
 */
using Codice.CM.Common;
using Codice.CM.Common.FileSystem;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    internal class RevertCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REVERT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REVERT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REVERT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier consoleNotifier = this;

            RepositoryInfo repInfo = GetCurrentRepository();

            SpecGenerator generator = new SpecGenerator();
            SpecResolver resolver = new SpecResolver(repInfo);

            string spec;

            // Specs are handled in order; an exception from one item leaves Execute, so later
            // specs are not processed.
            while ((spec = cla.ReadArgument()) != null)
                RevertItem(consoleNotifier, generator, resolver, spec, UnityOrgResolver);

            // Success means at least one argument was read; with none, only the usage is shown and
            // 1 is returned.
            if (cla.ArgumentReadCount() > 0)
                return 0;

            consoleNotifier.NotifyError(GetUsage(cla));
            return 1;
        }

        void RevertItem(
            ICmdNotifier notifier,
            SpecGenerator specGen,
            SpecResolver resolver,
            string spec,
            IUnityOrgResolver unityOrgResolver)
        {
            PathUserRevSpec revSpec = GetPathUserRevSpec(specGen, spec, unityOrgResolver);

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(revSpec.path);

            string path = GetPathFromRevSpec(revSpec);

            // The current workspace revision is looked up first because its item id identifies the
            // item in the target spec.
            RevisionInfo workspaceRevision = GetWorkspaceRevisionInfoByPath(wkInfo, path);

            RevSpec csRevSpec = GetRevSpecFromPathUserRevSpec(
                revSpec, workspaceRevision.ItemId);

            RepositoryInfo repInfo = GetRepositoryFromPath(path);

            // When the path belongs to a known repository, the lookup goes to that repository
            // instead of the one the resolver was created with.
            if (repInfo != null)
                csRevSpec.repSpec = repInfo.GetRepSpec();

            RevisionInfo rev = resolver.GetObjectInfoFromSpec(csRevSpec) as RevisionInfo;

            if (rev == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);

            RevertCmdImpl.Build(notifier).Revert(
                path, wkInfo, workspaceRevision, rev, csRevSpec, spec);
        }

        static RevisionInfo GetWorkspaceRevisionInfoByPath(
            WorkspaceInfo wkInfo,
            string path)
        {
            WorkspaceTreeNode node = CmConnection.Get().GetWorkspaceTreeHandler().GetWorkspaceTree(wkInfo, path, false);

            // A missing node and a node without revision data are both reported as revision not
            // found for the path.
            if (node == null || node.RevInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", path);

            return node.RevInfo;
        }

        static string GetPathFromRevSpec(PathUserRevSpec revSpec)
        {
            return Platform.GetSymLinkPath(revSpec.path);
        }

        static PathUserRevSpec GetPathUserRevSpec(
            SpecGenerator specGen,
            string spec,
            IUnityOrgResolver unityOrgResolver)
        {
            BaseRevSpec baseRevSpec = specGen.GenRevSpec(false, spec, unityOrgResolver);

            var revSpec = baseRevSpec as PathUserRevSpec;

            // Only path-based specs are accepted; any other kind of spec goes to the generator's
            // incorrect-spec reporting.
            if (revSpec == null)
                specGen.ExceptIncorrectSpec(spec);

            return revSpec;
        }

        /// <summary>
        /// Builds an item-id based spec for the same item. A branch or label in the user spec wins
        /// and leaves changesetNumber at -1. Only when neither is set is the changeset number
        /// parsed; for example, csNumber "12" gives changesetNumber 12.
        /// </summary>
        static RevSpec GetRevSpecFromPathUserRevSpec(
            PathUserRevSpec revSpec, long itemId)
        {
            var csRevSpec = new RevSpec();

            csRevSpec.itemId = itemId;

            csRevSpec.brName = revSpec.brName;
            csRevSpec.lbName = revSpec.lbName;
            csRevSpec.changesetNumber = -1;

            if (!string.IsNullOrEmpty(revSpec.brName) ||
                !string.IsNullOrEmpty(revSpec.lbName))
                return csRevSpec;

            csRevSpec.changesetNumber = long.Parse(revSpec.csNumber);
            return csRevSpec;
        }
    }
}
