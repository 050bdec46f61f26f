/*
 * Finds the default server for the purge commands: the workspace's repository server, or else the
 * configured workspace server. An empty result counts as not found.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal static class TryGetPurgeServer
    {
        internal static bool TryGet(out string server)
        { 
            if (!BaseConsoleCmd.TryGetRepServerFromWorkspace(out server))
            {
                server = ClientConfig.Get().GetWorkspaceServer();
            }

            if (string.IsNullOrEmpty(server))
                server = null;

            return server != null;
        }
    }
}
