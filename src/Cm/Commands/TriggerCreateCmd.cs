/*
 * Creates a server trigger from three positional arguments: type, name and script path. Only the
 * position, filter and server options are accepted. TriggerTypeParser splits the type string into
 * a trigger type and an event type. The position must be a whole number from 0 up and defaults to
 * 0 when absent. The resulting TriggerInfo is sent to the server named by the option, or to the
 * default server.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal partial class TriggerCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, new string[] {
                CheckCommandOptions.VALID_OPT_POSITION,
                CheckCommandOptions.VALID_OPT_FILTER,
                CheckCommandOptions.VALID_OPT_SERVER }, out string error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string strType = cla.ReadArgument();
            string name = cla.ReadArgument();
            string script = cla.ReadArgument();

            // All three arguments are required; e.g. giving only a type and a name prints the
            // usage and returns 1.
            if (string.IsNullOrEmpty(strType) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(script))
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            if (!TriggerTypeParser.Parse(strType, out EnumTriggerType type, out EnumTriggerEventType eventType))
            {
                NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.TriggerNotValid, strType));
                return 1;
            }

            // Read separately so that a missing position can default to 0, while a given one is
            // validated and throws for values such as -1 or "abc".
            string position = cla[CheckCommandOptions.VALID_OPT_POSITION];

            // Filter stays null when the option is absent, and nothing here checks its form.
            TriggerInfo trigger = new TriggerInfo
            {
                Type = type,
                EventType = eventType,
                Name = name,
                Path = script,
                Filter = cla[CheckCommandOptions.VALID_OPT_FILTER],
                Position = position == null ? 0 : CheckValidPosition(position),
            };

            Trigger.Create(trigger, GetServerNameOrDefault(cla[CheckCommandOptions.VALID_OPT_SERVER], UnityOrgResolver));
            return 0;
        }
    }
}
