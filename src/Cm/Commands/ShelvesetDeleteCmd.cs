/*
 * Deletes one shelve named on the command line. Execute takes no options and exactly one non-empty
 * argument. DeleteShelveset parses the spec, chooses the repository, and looks the shelve up by
 * its number to get a changeset id. It then deletes by that id and prints a confirmation naming
 * the spec. The exit code is 1 for usage errors and 0 after a deletion.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Cm.Commands.Shelve;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Deletes a shelve given by its spec, sh:N[@rep[@server]]; without a repository in the spec
    /// the shelve is looked for in the repository of the current workspace.
    /// </summary>
    internal class ShelvesetDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string shelveSpec = cla.ReadArgument();

            // A missing or empty spec, or any second argument, is a usage error; e.g. "sh:3 sh:4"
            // is rejected before anything is looked up.
            if (string.IsNullOrEmpty(shelveSpec) || cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return DeleteShelveset(shelveSpec, UnityOrgResolver);
        }

        internal int DeleteShelveset(
            string shelveSpecString, IUnityOrgResolver unityOrgResolver)
        {
            ShelveSpec shelveSpec = GetShelveSpec.Get(shelveSpecString, unityOrgResolver);

            RepositoryInfo repInfo = GetRepositoryInfo(shelveSpec, unityOrgResolver);

            // Looking the shelve up first makes a missing shelve fail before anything is deleted.
            ChangesetInfo shelveInfo = GetShelveInfoFromShelvesetId.Get(
                repInfo, shelveSpec.shNumber);

            // Deletion goes by the changeset id of the shelve that was found, not by the shelve
            // number from the spec.
            DeleteShelve.Delete(repInfo, shelveInfo.ChangesetId);

            ICmdNotifier notifier = this;
            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ShelveDeleted, shelveSpec.ToString()));

            return 0;
        }

        RepositoryInfo GetRepositoryInfo(
            ShelveSpec shelveSpec, IUnityOrgResolver unityOrgResolver)
        {
            // A repository named in the spec takes precedence. It is resolved from its string form
            // through the base commands.
            if (shelveSpec.repSpec != null)
            {
                return BuildBaseCommands().GetRepositoryInfo(
                    shelveSpec.repSpec.ToString(), unityOrgResolver);
            }

            RepositoryInfo result = GetCurrentRepository();

            // Without a repository in the spec, the command must run inside a workspace; otherwise
            // ISNOT_WK is thrown with the current directory.
            if (result == null)
                throw new CmException("ISNOT_WK", CurrentDirectory.Get());

            return result;
        }
    }
}
