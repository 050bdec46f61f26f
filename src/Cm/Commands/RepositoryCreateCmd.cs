/*
 * Creates a repository of the default type from one or two arguments, after refusing any option. A
 * single argument is parsed as a repository spec. With two arguments, the second is the name and
 * the first is the server. No argument prints usage and returns 1. A spec that cannot be parsed
 * throws CmException instead of returning a code.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // "[server] name": with two arguments the first one is the server; a lone argument is
            // a repository spec, whose server defaults to the configured one.
            string first = cla.ReadArgument();
            string second = cla.ReadArgument();

            if (first == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Example: "create myrep" parses "myrep" as a spec. "create srvA myrep" builds a spec
            // named myrep on the server that GetServerNameOrDefault gives for srvA.
            RepositorySpec repSpec = second == null ?
                new SpecGenerator().GenRepositorySpec(false, first, UnityOrgResolver) :
                new RepositorySpec(second, GetServerNameOrDefault(first, UnityOrgResolver));

            // The constructor never yields null, so a null spec can only come from the
            // single-argument parsing path.
            if (repSpec == null)
                throw new CmException("INCORRECT_REP_CLIENT_SPEC", first);

            new RepositoryCmdImpl(this).CreateRepository(repSpec, RepositoryType.Default);
            return 0;
        }
    }
}
