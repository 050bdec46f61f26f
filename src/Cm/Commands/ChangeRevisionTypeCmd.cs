/*
 * Changes the revision type of files between binary and text. Execute allows only --type and maps
 * "bin" to Binary and "txt" to Text. It needs at least one path, and it applies the type to each
 * path through one ChangeRevisionTypeCmdImpl.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ChangeRevisionTypeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGEREVISIONTYPE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGEREVISIONTYPE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGEREVISIONTYPE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorString;
            if (!CheckCommandOptions.Check(cla, new string[] { "--type" }, out errorString))
            {
                NotifyError(errorString);
                // Unlike the usage errors below, a failed option check prints the full help text.
                NotifyError(GetHelp(cla));
                return 1;
            }

            string[] paths = cla.GetPathsFromArguments();
            EnumRevisionType type;

            // The match is exact and case-sensitive. "BIN", any other value or a missing --type
            // all end in a usage error before the paths are looked at.
            switch (cla["--type"])
            {
                case "bin":
                    type = EnumRevisionType.Binary;
                    break;
                case "txt":
                    type = EnumRevisionType.Text;
                    break;
                default:
                    NotifyError(GetUsage(cla));
                    return 1;
            }

            if (paths.Length == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            ChangeRevisionTypeCmdImpl impl = new ChangeRevisionTypeCmdImpl(this);
            // Paths are handled one at a time in the order given, using the same impl instance.
            foreach (string path in paths)
                impl.ChangeRevisionType(path, type);

            return 0;
        }
    }
}
