/*
 * Deletes a workspace from the console. Execute accepts only the --keepmetadata option, resolves
 * the first positional argument through GetWorkspaceFromArgument and passes the result to
 * RmWorkspace together with the flag. It returns 1 when the options are invalid or no workspace is
 * resolved, and 0 otherwise.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_DELETE");
        }

        /// <summary>"[path | wk:name] [--keepmetadata]"; the current workspace by default.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, new string[] { "--keepmetadata" }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                CmConnection.Get().GetWorkspaceHandler(), cla.ReadArgument());

            // No message is printed here when the lookup fails; only the exit code reports it.
            if (wkInfo == null)
                return 1;

            // The option only needs to be present: its absence means the metadata is not kept.
            BuildBaseCommands().RmWorkspace(wkInfo, cla.ContainsOption("--keepmetadata"));
            return 0;
        }
    }
}
