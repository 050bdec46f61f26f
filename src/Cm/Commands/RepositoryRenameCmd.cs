/*
 * Renames a repository from the command line. It takes either a new name alone, which renames the
 * current repository, or a repository spec followed by the new name. Execute normalizes the
 * arguments, GetRepositoryInfo resolves the target repository, and RepositoryCmdImpl performs the
 * rename.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_RENAME");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier consoleNotifier = this;

            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                consoleNotifier.NotifyError(error);
                consoleNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            var rawRepSpec = cla.ReadArgument();
            var newRep = cla.ReadArgument();

            // With a single argument, that value is the new name: it moves into newRep and the
            // spec becomes empty, which GetRepositoryInfo reads as the current repository. For
            // example, one argument newname gives an empty spec and newRep newname.
            if (newRep == null)
            {
                newRep = rawRepSpec;
                rawRepSpec = string.Empty;
            }

            // newRep is still null here only when no argument was given at all, since the swap
            // above copied a null spec.
            if (newRep == null)
            {
                consoleNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            new RepositoryCmdImpl(consoleNotifier).RenameRepository(
                GetRepositoryInfo(rawRepSpec, UnityOrgResolver),
                newRep);

            return 0;
        }

        RepositoryInfo GetRepositoryInfo(
            string rawRepSpec,
            IUnityOrgResolver unityOrgResolver)
        {
            // An empty spec means the current repository; if none is found, the error carries the
            // empty spec.
            if (string.IsNullOrEmpty(rawRepSpec))
            {
                var repInfo = GetCurrentRepository();

                if (repInfo != null)
                    return repInfo;

                throw new CmException("REP_NOT_FOUND", rawRepSpec);
            }

            SpecGenerator generator = new SpecGenerator();

            RepositorySpec repSpec = generator.GenRepositorySpec(
                false, rawRepSpec, unityOrgResolver);

            // Parsing and lookup fail separately: an unparsable spec reports an incorrect spec,
            // while a parsable one that resolves to nothing reports not found.
            if (repSpec == null)
                throw new CmException("INCORRECT_REP_CLIENT_SPEC", rawRepSpec);

            SpecResolver resolver = new SpecResolver();
            var repInfo2 = resolver.GetRepInfo(repSpec);

            if (repInfo2 == null)
                throw new CmException("REP_NOT_FOUND", rawRepSpec);

            return repInfo2;
        }
    }
}
