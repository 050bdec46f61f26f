/*
 * Replicates a branch from the repository its spec names into a destination repository. It then
 * reports how many changesets and branches were copied. ReplicateBranch is shared by the
 * replicate, pull and push commands; each passes itself in as cmd. The source spec is completed
 * against the current repository, while the destination spec is generated and resolved without it.
 * Option or argument errors return 1, and a finished replication returns 0.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ReplicateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPLICATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPLICATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPLICATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            return ReplicateBranch(this, cla);
        }

        /// <summary>"&lt;brspec&gt; &lt;destination repspec&gt;": copies the branch into the destination.</summary>
        internal static int ReplicateBranch(BaseConsoleCmd cmd, CommandLineArguments cla)
        {
            // No options are accepted at all. Here the error is printed without the usage text
            // that other commands add.
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                cmd.NotifyError(error);
                return 1;
            }

            string srcSpec = cla.ReadArgument();
            string dstSpec = cla.ReadArgument();

            if (srcSpec == null || dstSpec == null)
            {
                cmd.NotifyError(cmd.GetUsage(cla));
                return 1;
            }

            RepositoryInfo currentRep = GetCurrentRepository();
            // A branch spec that has no repository part is filled in from the current repository.
            // The spec is later cast to BranchNameSpec to get the branch name.
            BranchSpec brSpec = new SpecGenerator(currentRep).GenBranchSpec(false, srcSpec, cmd.UnityOrgResolver);
            RepositoryInfo srcRep = new SpecResolver(currentRep).GetRepInfo(brSpec.repSpec, true);
            RepositoryInfo dstRep = GetRepository(dstSpec, cmd.UnityOrgResolver);

            Replicator.Result result = Replicator.ReplicateBranch(srcRep, ((BranchNameSpec)brSpec).brName, dstRep);
            PrintResult(cmd, result, dstRep);
            return 0;
        }

        internal static RepositoryInfo GetRepository(string repSpec, IUnityOrgResolver resolver)
        {
            // Unlike the source spec, the destination spec gets no current repository when it is
            // generated and resolved.
            return new SpecResolver().GetRepInfo(new SpecGenerator().GenRepositorySpec(false, repSpec, resolver), true);
        }

        internal static void PrintResult(BaseConsoleCmd cmd, Replicator.Result result, RepositoryInfo dstRep)
        {
            // The message carries the changeset count, the branch count and the destination
            // repository spec.
            cmd.NotifyMessage(BaseCommandsLocalization.GetString("REPLICATION_RESULT",
                result.Changesets, result.Branches, dstRep.GetRepSpec().ToString()));
        }
    }
}
