/*
 * Creates a workspace from the console: the help texts come from localized resource keys, and
 * Execute checks the options, reads up to three positional arguments and hands the absolute path,
 * the name, the optional repository spec and UnityOrgResolver to MkWorkspace. It returns 1 on a
 * usage error and 0 after MkWorkspace returns; exceptions from MkWorkspace are not caught here.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_CREATE");
        }

        /// <summary>"&lt;name&gt; &lt;path&gt; [repspec]"; without a repspec the default repository.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string wkName = cla.ReadArgument();
            string wkPath = cla.ReadArgument();
            // This is null when only a name and a path are given, and it is passed on as it is.
            string rawRepSpec = cla.ReadArgument();

            if (wkName == null || wkPath == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // A relative path is resolved against the current directory, so "wk" run from /home/u
            // becomes /home/u/wk.
            BuildBaseCommands().MkWorkspace(
                Path.GetFullPath(wkPath), wkName, rawRepSpec, UnityOrgResolver);
            return 0;
        }
    }
}
