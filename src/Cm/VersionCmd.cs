/*
 * Console command that prints the version number of the assembly defining its runtime type and
 * returns 0.
 */
using Codice.Client.Common;
using Codice.Client.Cm.Commands;

using Codice.CM.Common;

namespace Codice.Client.Cm
{
    public class VersionCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_VERSION");
        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_VERSION");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_VERSION");
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            NotifyMessage(GetVersion());
            return 0;
        }

        /// <summary>
        /// GetType() is the runtime type, so a subclass defined in another assembly would report
        /// that assembly's version; Version.ToString() prints every component the version defines.
        /// </summary>
        public string GetVersion()
        {
            return GetType().Assembly.GetName().Version.ToString();
        }
    }
}
