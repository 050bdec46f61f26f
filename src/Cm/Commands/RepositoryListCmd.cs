/*
 * Lists a server's repositories, one line each, using a user template. The optional argument names
 * the server, with GetServerNameOrDefault supplying the default. The --format keywords are turned
 * by ConvertFormat into positional placeholders. Their order matches the values passed to
 * string.Format: id, name, server, owner, GUID. Without --format each line is name@server.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RepositoryListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, new string[] { "--format" }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string server = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);
            string format = ConvertFormat(cla["--format"] ?? DEFAULT_FORMAT);

            foreach (RepositoryInfo repInfo in new RepositoryCmdImpl(this).GetRepositories(server))
            {
                NotifyMessage(string.Format(format,
                    repInfo.Id,
                    repInfo.Name,
                    repInfo.Server,
                    repInfo.Owner,
                    repInfo.GUID));
            }

            return 0;
        }

        /// <summary>
        /// Keywords become positional placeholders while alignment suffixes stay, so "{repname,-10}"
        /// becomes "{1,-10}".
        /// </summary>
        static string ConvertFormat(string format)
        {
            // {tab} and {newline} are replaced first. Example: the default "{repname}@{repserver}"
            // becomes "{1}@{2}", so a repository r on server s prints "r@s".
            return format
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{repid", "{0")
                .Replace("{repname", "{1")
                .Replace("{repserver", "{2")
                .Replace("{repowner", "{3")
                .Replace("{repguid", "{4");
        }

        /// <summary>
        /// Used only when --format is absent.
        /// </summary>
        const string DEFAULT_FORMAT = "{repname}@{repserver}";
    }
}
