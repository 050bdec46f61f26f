/*
 * Prints the trigger type names as lowercase "event-type" pairs, built from the names of
 * EnumTriggerType and EnumTriggerEventType. Execute prints a header and a blank line, then
 * PrintTriggerTypes writes one tab-indented line per combination. Two type names get special
 * handling in place of the full cross product.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;


namespace Codice.Client.Cm.Commands
{
  internal class TriggerShowTypesCmd : BaseConsoleCmd
  {
    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_TRIGGER_SHOWTYPES);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_TRIGGER_SHOWTYPES);
    }

    protected override string DoGetHelp()
    {
      return string.Empty;
    }

    public override int Execute(CommandLineArguments cla)
    {
      string errorMsg;

      ICmdNotifier notifier;

      notifier = this;

      if (!CheckCommandOptions.Check(cla, null, out errorMsg))

      {
        notifier.NotifyError(errorMsg);
        return 1;
      }

      notifier.NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.TriggerTypes));
      notifier.NotifyMessage(string.Empty);

      PrintTriggerTypes(notifier);

      return 0;
    }

    private static void PrintTriggerTypes(ICmdNotifier notifier)
    {
      string[] triggerTypeNames = System.Enum.GetNames(typeof(EnumTriggerType));
      string[] triggerEventTypeNames = System.Enum.GetNames(typeof(EnumTriggerEventType));

      foreach (string triggerTypeName in triggerTypeNames)
      {
        // The comparison is against the exact, case-sensitive enum name, so these branches match
        // only members named exactly "merge" and "security".
        if (triggerTypeName == "merge")
        {
          // Merge gets a single line with the BEFORE hint instead of one line per event type.
          notifier.NotifyMessage("\t" + TriggerEventTypeHint.BEFORE + "-" + triggerTypeName.ToLower());
        }
        else if (triggerTypeName == "security")
        {
          // security only annotated after
          notifier.NotifyMessage(string.Format("\t{1} ({0}-{1})", TriggerEventTypeHint.AFTER,
                                                                          triggerTypeName.ToLower()));
        }
        else
        {
          // Every other type is printed once per event type name, each pair lowercased.
          foreach (string triggerEventTypeName in triggerEventTypeNames)
          {
            notifier.NotifyMessage(string.Format("\t{0}-{1}", 
              triggerEventTypeName.ToLower(),
              triggerTypeName.ToLower()));
          }
        }
      }
    }
  }
}
