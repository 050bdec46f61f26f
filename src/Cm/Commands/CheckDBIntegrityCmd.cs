/*
 * Checks the integrity of one repository or of every repository on a server. The argument chooses
 * which set is checked. The server store of each repository runs the check and returns its faults,
 * along with the counts of changesets and revisions. For each repository a summary line is
 * printed, followed by one line per fault.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CheckDBIntegrityCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKDATABASE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHECKDATABASE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHECKDATABASE");
        }

        /// <summary>"[&lt;repspec&gt; | &lt;server&gt;]": checks the repository, or every repository of the server.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            string spec = cla.ReadArgument();
            List<RepositoryInfo> repositories;

            // A spec that starts with rep: or contains @ names one repository, for example
            // "myrep@localhost:8087". Anything else, such as "localhost:8087", is taken as a
            // server, and the default server is used when the argument is absent. All repositories
            // of that server are then checked.
            if (spec != null && (spec.StartsWith("rep:") || spec.Contains('@')))
            {
                repositories = new List<RepositoryInfo> { ReplicateCmd.GetRepository(spec, UnityOrgResolver) };
            }
            else
            {
                repositories = ServerStore.For(GetServerNameOrDefault(spec, UnityOrgResolver)).GetRepositories();
            }

            // Checking continues through every repository after a fault is found, and the exit
            // code becomes 1 once any repository reports a fault.
            int result = 0;
            foreach (RepositoryInfo repInfo in repositories)
            {
                List<string> faults = ServerStore.For(repInfo.Server).CheckRepository(
                    repInfo, out int changesets, out int revisions);

                NotifyMessage(BaseCommandsLocalization.GetString("CHECKDB_RESULT",
                    repInfo.GetRepSpec().ToString(), changesets, revisions, faults.Count));
                foreach (string fault in faults)
                    NotifyMessage(BaseCommandsLocalization.GetString("CHECKDB_ERROR", fault));

                if (faults.Count > 0)
                    result = 1;
            }

            return result;
        }
    }
}
