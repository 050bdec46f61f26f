/*
 * Deletes the repository named by one spec argument. It refuses options, then looks the spec up
 * through the base commands layer and removes the repository it finds. A missing argument prints
 * usage and returns 1. An unknown repository throws CmException "REP_NOT_FOUND" instead of
 * returning a code.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string rawRepSpec = cla.ReadArgument();

            if (rawRepSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            IBaseCommands baseCommands = BuildBaseCommands();
            // The same base commands instance is used both to look up the repository and to remove
            // it.
            RepositoryInfo repInfo = baseCommands.GetRepositoryInfo(rawRepSpec, UnityOrgResolver);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", rawRepSpec);

            baseCommands.RemoveRepository(repInfo);
            return 0;
        }
    }
}
