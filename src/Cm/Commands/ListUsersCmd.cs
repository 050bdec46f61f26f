/*
 * Lists the users and groups a server knows, one per line. --onlyusers and --onlygroups filter by
 * kind, and --filter keeps names containing a case-insensitive substring. Deactivated entries get
 * a localized marker appended.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ListUsersCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LISTUSERS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LISTUSERS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LISTUSERS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            // Only these three options are accepted. A wrong one prints just the error.
            if (!CheckCommandOptions.Check(
                    cla, new string[] { "--onlyusers", "--onlygroups", "--filter" }, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            string server = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);
            // Both kind switches are plain presence tests.
            bool bOnlyUsers = cla.ContainsOption("--onlyusers");
            bool bOnlyGroups = cla.ContainsOption("--onlygroups");
            string filter = cla["--filter"];

            foreach (UserEntry entry in CmConnection.Get().GetSecurityHandler(server).GetUsersAndGroups())
            {
                // Giving both --onlyusers and --onlygroups skips every entry, since each entry
                // either is a group or is not.
                if ((bOnlyUsers && entry.IsGroup) || (bOnlyGroups && !entry.IsGroup))
                    continue;

                // An empty or missing filter keeps everything. Filter "dev" keeps "DevTeam",
                // because the search ignores case and looks anywhere in the name.
                if (!string.IsNullOrEmpty(filter)
                    && entry.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                // The filter tests entry.Name, while the printed line is the printable form of the
                // same user or group on this server.
                string line = AclSeidName.GetPrintableSeidName(server, new SEID(entry.Name, entry.IsGroup));
                if (!entry.IsActive)
                    line += " " + BaseCommandsLocalization.GetString("USER_DEACTIVATED_MARK");

                notifier.NotifyMessage(line);
            }

            return 0;
        }
    }
}
