/*
 * Synchronizes a repository with a Git repository in both directions through GitSyncCmdImpl. The
 * arguments are positional: repository spec, the literal word "git", and the Git repository path.
 * A missing argument or a different kind word is a usage error with exit code 1. Branch names are
 * mapped with FastExportCmd's default separator. Afterwards it prints either one up-to-date
 * message or the pulled and pushed counts.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Sync;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class SyncCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SYNC");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SYNC");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SYNC");
        }

        /// <summary>"&lt;repspec&gt; git &lt;path&gt;": pulls the new commits of the Git repository, then pushes the new changesets.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            string repSpec = cla.ReadArgument();
            string kind = cla.ReadArgument();
            string gitRepository = cla.ReadArgument();

            // Arguments after the third are not checked.
            if (repSpec == null || kind != "git" || gitRepository == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            RepositoryInfo repInfo = ReplicateCmd.GetRepository(repSpec, UnityOrgResolver);
            GitSyncCmdImpl.Result result = new GitSyncCmdImpl(this).Sync(
                repInfo, gitRepository, FastExportCmd.DEFAULT_BRANCH_SEPARATOR);

            // The up-to-date message appears only when both counts are zero; e.g. 3 pulled and 0
            // pushed prints both count lines, the second showing 0.
            if (result.Pulled == 0 && result.Pushed == 0)
            {
                NotifyMessage(BaseCommandsLocalization.GetString("GIT_SYNC_UP_TO_DATE", repSpec, gitRepository));
                return 0;
            }

            NotifyMessage(BaseCommandsLocalization.GetString("GIT_SYNC_PULLED", result.Pulled, gitRepository));
            NotifyMessage(BaseCommandsLocalization.GetString("GIT_SYNC_PUSHED", result.Pushed, gitRepository));
            return 0;
        }
    }
}
