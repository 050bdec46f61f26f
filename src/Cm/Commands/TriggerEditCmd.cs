/*
 * Edits one existing trigger from the command line. It reads a trigger type and the trigger's
 * current position as positional arguments, and finds that trigger on the chosen server. It then
 * overwrites only the fields whose options were given and sends the result back through
 * Trigger.Edit. An option, argument or type error returns 1, a successful edit returns 0, and a
 * trigger that is not found throws.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;


namespace Codice.Client.Cm.Commands
{
  [TestFriendlyClass]
  internal class TriggerEditCmd : BaseConsoleCmd
  {
    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_TRIGGER_EDIT);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_TRIGGER_EDIT);
    }

    protected override string DoGetHelp()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_TRIGGER_EDIT);
    }

    public override int Execute(CommandLineArguments cla)
    {
      string errorMsg;

      ICmdNotifier notifier;
      TriggerInfo trigger;
      EnumTriggerType type;
      EnumTriggerEventType eventType;
      int position = 0;
      string strPosition;
      string path = null;
      string filter = null;
      string name = null;
      string server;
      string strType;

      string[] opts = new string[] {
        CheckCommandOptions.VALID_OPT_NAME,
        CheckCommandOptions.VALID_OPT_SCRIPT,
        CheckCommandOptions.VALID_OPT_POSITION,
        CheckCommandOptions.VALID_OPT_FILTER,
        CheckCommandOptions.VALID_OPT_SERVER };
      notifier = this;

      if (!CheckCommandOptions.Check(cla, opts, out errorMsg))
      {
        notifier.NotifyError(errorMsg);
        notifier.NotifyError(GetUsage(cla));
        return 1;
      }

      strType = cla.ReadArgument();
      strPosition = cla.ReadArgument();
      // Both positional arguments are required; if either is missing, usage is printed and 1 is
      // returned before any server call.
      if (string.IsNullOrEmpty(strType) || string.IsNullOrEmpty(strPosition))
      {
        notifier.NotifyError(GetUsage(cla));
        return 1;
      }

      // The positional position selects which trigger to edit. It is parsed with the same check
      // that trigger creation uses.
      position = TriggerCreateCmd.CheckValidPosition(strPosition);

      filter = cla[CheckCommandOptions.VALID_OPT_FILTER];
      path = cla[CheckCommandOptions.VALID_OPT_SCRIPT];
      name = cla[CheckCommandOptions.VALID_OPT_NAME];
      // strPosition is reused from here on to hold the optional new position, so the positional
      // value must already have been parsed into position above.
      strPosition = cla[CheckCommandOptions.VALID_OPT_POSITION];
      server = GetServerNameOrDefault(cla[CheckCommandOptions.VALID_OPT_SERVER], UnityOrgResolver);

      if (!TriggerTypeParser.Parse(
        strType, out type, out eventType))
      {
        notifier.NotifyError(BaseCommandsLocalization.GetString(
            BaseCommandsLocalization.Name.TriggerNotValid, strType));
        return 1;
      }

      // The lookup key is type, event type and position together.
      trigger = CmConnection.Get().GetTriggerHandler(server).
        GetTrigger(type, eventType, position);

      if (trigger == null)
        throw new CmException("TRIGGER_NOT_EXISTS");

      // A null value means the option was not given, and the field keeps the value fetched from
      // the server.
      if (filter != null)
        trigger.Filter = filter;

      if (name != null)
        trigger.Name = name;

      // The new position goes through the same validation as the lookup position did.
      if (strPosition != null)
        trigger.Position = TriggerCreateCmd.CheckValidPosition(strPosition);

      if (path != null)
        trigger.Path = path;

      Trigger.Edit(trigger, server);

      return 0;
    }
  }
}
