/*
 * Plugs an existing database in as a repository. It refuses any option, reads the database and
 * repository name, and takes an optional third argument as the server. All three are handed to
 * RepositoryCmdImpl.AddRepository. A missing database or name prints usage and returns 1.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryAddCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_ADD");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_ADD");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_ADD");
        }

        /// <summary>"&lt;database&gt; &lt;name&gt; [server]": plugs a database in as a repository.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string database = cla.ReadArgument();
            string repName = cla.ReadArgument();

            if (database == null || repName == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // A missing third argument gives null here, and GetServerNameOrDefault then falls back
            // to the default server.
            string server = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);

            new RepositoryCmdImpl(this).AddRepository(database, repName, server);
            return 0;
        }
    }
}
