/*
 * Console command that prints the full path of the executable file of the running process and
 * returns 0.
 */
using System.Diagnostics;

namespace Codice.Client.Cm
{
    /// <summary>
    /// Shows the full path of the Cm executable being run.
    /// </summary>
    public class LocationCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_LOCATION");
        }
        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString(
                "CMD_USAGE_LOCATION");
        }
        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString(
                "CMD_HELP_LOCATION");
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            NotifyMessage(GetLocation());
            return 0;
        }

        /// <summary>
        /// MainModule is the module that started the process, so when the program runs through a
        /// separate host executable this is the host's path rather than this assembly's.
        /// </summary>
        string GetLocation()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }
    }
}
