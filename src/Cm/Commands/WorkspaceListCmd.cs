/*
 * Prints one line per workspace known to the base commands, using a user-chosen layout. The
 * --format text is rewritten into a string.Format pattern whose indexes are 0 for the name, 1 for
 * the machine, 2 for the path and 3 for the id. Each workspace is then formatted with the same
 * four values in that order.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class WorkspaceListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, new string[] { "--format" }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The default layout "{wkname}@{machine} {path}" converts to "{0}@{1} {2}".
            string format = ConvertFormat(cla["--format"] ?? DEFAULT_FORMAT);

            foreach (WorkspaceInfo wkInfo in BuildBaseCommands().GetWorkspaceList())
            {
                NotifyMessage(string.Format(format,
                    wkInfo.Name,
                    wkInfo.ClientMachine,
                    wkInfo.ClientPath,
                    wkInfo.Id));
            }

            return 0;
        }

        static string ConvertFormat(string format)
        {
            // Only the opening brace and the name are replaced, so a width or a format suffix
            // survives: "{wkname,-20}" becomes "{0,-20}". Any other brace text makes string.Format
            // throw a FormatException, which Program reports as an error.
            return format
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{wkname", "{0")
                .Replace("{machine", "{1")
                .Replace("{path", "{2")
                .Replace("{wkid", "{3");
        }

        const string DEFAULT_FORMAT = "{wkname}@{machine} {path}";
    }
}
