/*
 * Console command that prints the command listing from AvailableCommands for the groups selected
 * by its flags, using the command dictionary given to its constructor. GetCommandTypes maps the
 * flags to a CommandType set, and Execute passes that set on unchanged and returns 0.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Cm
{
    public class ShowCommands : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWCOMMANDS");
        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWCOMMANDS");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWCOMMANDS");
        }

        public ShowCommands(Dictionary<string, CommandWithName> commandlist)
        {
            mCommandlist = commandlist;
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            string availableCommands =
                AvailableCommands.GetAvailableCommands(mCommandlist, GetCommandTypes(cla));

            NotifyMessageWrite(availableCommands);

            return 0;
        }

        /// <summary>
        /// --all wins over every other flag. Otherwise each group flag adds its bit; for example
        /// --security --automation gives Security|Automation, listed as two sections plus the extra
        /// line shown for selections other than All. With no group flag the result is Essential
        /// alone.
        /// </summary>
        CommandType GetCommandTypes(
            Codice.Client.Common.CommandLineArguments cla)
        {
            if (cla["--all"] != null)
                return CommandType.All;

            CommandType result = CommandType.None;

            if (cla["--essential"] != null)
                result |= CommandType.Essential;

            if (cla["--additional"] != null)
                result |= CommandType.Additional;

            if (cla["--administrative"] != null)
                result |= CommandType.Administrative;

            if (cla["--security"] != null)
                result |= CommandType.Security;

            if (cla["--automation"] != null)
                result |= CommandType.Automation;

            if (result == CommandType.None)
                return CommandType.Essential;

            return result;
        }

        Dictionary<string, CommandWithName> mCommandlist;
    }
}
