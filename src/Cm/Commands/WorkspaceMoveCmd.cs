/*
 * Moves a workspace to a new directory from the console. It takes one or two positional arguments;
 * with only one, that argument is the new path and the current workspace is moved. The workspace
 * handler from CmConnection both resolves the workspace and performs the move, with the new path
 * made absolute first.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceMoveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_MOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_MOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_MOVE");
        }

        /// <summary>"[path | wk:name] &lt;newpath&gt;"; a lone argument moves the current workspace.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string pathOrWkSpec = cla.ReadArgument();
            string newPath = cla.ReadArgument();

            // "move /src/wk /dst" leaves pathOrWkSpec "/src/wk" and newPath "/dst"; "move /dst"
            // shifts "/dst" into newPath and leaves pathOrWkSpec null, which selects the current
            // workspace.
            if (newPath == null)
            {
                newPath = pathOrWkSpec;
                pathOrWkSpec = null;
            }

            // This is true only when no positional argument was given at all.
            if (newPath == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The same handler instance is used for the lookup and for the move.
            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(wkHandler, pathOrWkSpec);

            if (wkInfo == null)
                return 1;

            wkHandler.MoveWorkspace(wkInfo, Path.GetFullPath(newPath));
            return 0;
        }
    }
}
