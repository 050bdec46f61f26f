/*
 * Renames a workspace from the console. It takes one or two positional arguments; with only one,
 * that argument is the new name and the current workspace is renamed. The workspace is resolved
 * through the workspace handler, and the rename goes through the base commands.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_RENAME");
        }

        /// <summary>"[path | wk:name] &lt;newname&gt;"; a lone argument renames the current workspace.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string pathOrWkSpec = cla.ReadArgument();
            string newName = cla.ReadArgument();

            // "rename wk:old new" leaves pathOrWkSpec "wk:old" and newName "new"; "rename new"
            // moves "new" into newName and leaves pathOrWkSpec null, which selects the current
            // workspace.
            if (newName == null)
            {
                newName = pathOrWkSpec;
                pathOrWkSpec = null;
            }

            // This is true only when no positional argument was given. The new name itself is not
            // checked here.
            if (newName == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                CmConnection.Get().GetWorkspaceHandler(), pathOrWkSpec);

            if (wkInfo == null)
                return 1;

            BuildBaseCommands().RenameWorkspace(wkInfo, newName);
            return 0;
        }
    }
}
