/*
 * Prints the client language chosen by GetClientLanguage, wrapped in angle brackets, then sets
 * that language for BaseCommandsLocalization and returns 0. Any exception is reported as a plain
 * message rather than an error, with exit code 1; description, usage and help are all empty.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetLanguageCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return string.Empty;
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            try
            {
                NotifyMessage(string.Format("<{0}>", GetClientLanguage.ToUse()));
                BaseCommandsLocalization.SetLanguage(GetClientLanguage.ToUse());
                return 0;
            }
            catch (System.Exception e)
            {
                NotifyMessage(string.Format("{0}",
                    Localization.GetCorrectExceptionMessage(e.Message)));
                return 1;
            }
        }
    }
}
