/*
 * Deletes the trigger at a given position for a given trigger type, on the server named by the
 * server option or the default server. It takes two positional arguments, type and position. It
 * returns 1 for usage errors or an unknown type.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class TriggerDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, new string[] { CheckCommandOptions.VALID_OPT_SERVER }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string strType = cla.ReadArgument();
            string strPosition = cla.ReadArgument();

            if (string.IsNullOrEmpty(strType) || string.IsNullOrEmpty(strPosition))
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The position is checked before the type, so a bad position throws even when the type
            // is also invalid, instead of TriggerNotValid being printed.
            int position = TriggerCreateCmd.CheckValidPosition(strPosition);

            if (!TriggerTypeParser.Parse(strType, out EnumTriggerType type, out EnumTriggerEventType eventType))
            {
                NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.TriggerNotValid, strType));
                return 1;
            }

            // The trigger is identified by type, event type and position, not by name.
            Trigger.Delete(type, eventType, position,
                GetServerNameOrDefault(cla[CheckCommandOptions.VALID_OPT_SERVER], UnityOrgResolver));
            return 0;
        }
    }
}
