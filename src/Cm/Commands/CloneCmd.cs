/*
 * Clones a repository from the console. The source spec is resolved to a repository. The
 * destination spec is built either from the second argument or from the source name and the
 * default server. The destination repository is then created, every branch is replicated into it,
 * and the replication result is printed.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CloneCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CLONE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CLONE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CLONE");
        }

        /// <summary>
        /// "&lt;source repspec&gt; [&lt;destination repspec&gt;]": creates the destination (by default a
        /// repository of the source's name on the default server) and copies every branch into it.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            string srcSpec = cla.ReadArgument();
            string dstSpec = cla.ReadArgument();

            if (srcSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            RepositoryInfo srcRep = ReplicateCmd.GetRepository(srcSpec, UnityOrgResolver);
            // With one argument, "clone myrep@remote:8087" creates myrep on the default server. A
            // destination given explicitly is parsed with SpecGenerator instead.
            RepositorySpec dstRepSpec = dstSpec == null ?
                new RepositorySpec(srcRep.Name, GetServerNameOrDefault(null, UnityOrgResolver)) :
                new SpecGenerator().GenRepositorySpec(false, dstSpec, UnityOrgResolver);

            // Replication starts only after CreateRepository has returned the new repository.
            RepositoryInfo dstRep = new RepositoryCmdImpl(this).CreateRepository(dstRepSpec, RepositoryType.Default);

            ReplicateCmd.PrintResult(this, Replicator.ReplicateAll(srcRep, dstRep), dstRep);
            return 0;
        }
    }
}
