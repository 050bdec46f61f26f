/*
 * Console command that prints help. With no argument it prints the essential-command listing built
 * by AvailableCommands. With a command name it looks the name up in the dictionary given to the
 * constructor and prints that command's help, or prints a localized not-found error and returns 1.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Cm.Commands;

using Codice.CM.Common;

namespace Codice.Client.Cm
{
    public class HelpCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_HELP");
        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_HELP");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_HELP");
        }
        public HelpCmd(Dictionary<string,CommandWithName> commandlist)
        {
            mCommandlist = commandlist;
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            string commandName = cla.ReadArgument();
            
            // With no argument counted as read, the essential listing is printed and the command
            // returns 0.
            if (cla.ArgumentReadCount() < 1)
            {
                //- list essential commands
                string availableCommands =
                    AvailableCommands.GetAvailableCommands(mCommandlist, CommandType.Essential);

                NotifyMessageWrite(availableCommands);

                return 0;
            }

            CommandWithName command;
            // The lookup uses the dictionary's own key comparison, so names match only as that
            // dictionary was built.
            if (!mCommandlist.TryGetValue(commandName, out command))
            {
                NotifyError(string.Format(
                    CmLocalization.GetString(CmLocalization.Name.MsgCommandnotfound), 
                    commandName));
                return 1;
            }

            ICommand ccommand = command.Command;

            // The same arguments object is handed to the target command's GetHelp, remaining
            // arguments included.
            NotifyMessage(ccommand.GetHelp(cla));
            return 0;
        }

        Dictionary<string,CommandWithName> mCommandlist;
    }
}
