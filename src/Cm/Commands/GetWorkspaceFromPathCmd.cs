/*
 * Prints the workspace that holds a given path. It accepts only --format, resolves the single path
 * argument to a workspace through the workspace handler, and writes one line. The user's format
 * has its named placeholders rewritten into composite-format indexes, and string.Format then fills
 * them with the name, client path, machine and id, in that order.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetWorkspaceFromPathCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETWORKSPACEFROMPATH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETWORKSPACEFROMPATH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETWORKSPACEFROMPATH");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Only --format is accepted. Any other option fails with both the error and the usage.
            if (!CheckCommandOptions.Check(cla, new string[] { "--format" }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string path = cla.ReadArgument();

            // The path is required. With no argument, only the usage is printed.
            if (path == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                CmConnection.Get().GetWorkspaceHandler(), path);

            if (wkInfo == null)
                return 1;

            NotifyMessage(string.Format(
                ConvertFormat(cla["--format"] ?? DEFAULT_FORMAT),
                wkInfo.Name,
                wkInfo.ClientPath,
                wkInfo.ClientMachine,
                wkInfo.Id));
            return 0;
        }

        /// <summary>
        /// Only the opening brace and the name are replaced, so alignment and format parts survive.
        /// For example, "{wkname,-20}{tab}{wkid}" becomes "{0,-20}\t{3}". Any other braced word
        /// reaches string.Format unchanged.
        /// </summary>
        static string ConvertFormat(string format)
        {
            return format
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{wkname", "{0")
                .Replace("{wkpath", "{1")
                .Replace("{machine", "{2")
                .Replace("{wkid", "{3");
        }

        /// <summary>
        /// Gives "{0} {1}" after conversion: the workspace name and its client path, separated by a
        /// space.
        /// </summary>
        const string DEFAULT_FORMAT = "{wkname} {wkpath}";
    }
}
