/*
 * Lists triggers on a server: all of them, or only one type-event pair given as the single
 * positional argument. Execute chooses the query and a default line layout, then PrintTriggers
 * fills the format once per trigger. The arguments, in index order, are position, name, path,
 * owner name, "event-type" text and filter. A format supplied by the user replaces the default and
 * is filled with the same indices {0} to {5}.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;


namespace Codice.Client.Cm.Commands
{
  internal class TriggerListCmd : BaseConsoleCmd
  {
    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_TRIGGER_LIST);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_TRIGGER_LIST);
    }

    protected override string DoGetHelp()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_TRIGGER_LIST);
    }

    public override int Execute(CommandLineArguments cla)
    {
      string errorMsg;

      ICmdNotifier notifier;
      TriggerInfo[] triggers;
      EnumTriggerType type;
      EnumTriggerEventType eventType;

      string strType;
      string server;
      string strFormatInfo;
      IBaseCommands cmds;

      string[] opts = new string[] {
          CheckCommandOptions.VALID_OPT_SERVER,
          CheckCommandOptions.VALID_OPT_FORMAT };
      notifier = this;

      if (!CheckCommandOptions.Check(cla, opts, out errorMsg))

      {
        notifier.NotifyError(errorMsg);
        notifier.NotifyError(GetUsage(cla));
        return 1;
      }

      strType = cla.ReadArgument();
      server = GetServerNameOrDefault(cla[CheckCommandOptions.VALID_OPT_SERVER], UnityOrgResolver);
      // A missing format option is normalized to an empty string rather than null before it
      // reaches GetInfoFormatString.
      strFormatInfo = cla[CheckCommandOptions.VALID_OPT_FORMAT] != null ?
        cla[CheckCommandOptions.VALID_OPT_FORMAT] : string.Empty;

      cmds = new BaseCommandsImpl();

      // An unfiltered list mixes types, so its default layout includes the type column {4}. The
      // filtered branch below uses TRIGGER_FORMAT, which leaves that column out because every row
      // shares it.
      if (strType == null)
      {
        // Query all triggers
        triggers = cmds.QueryTrigger(server);

        // if format empty make default format info
        strFormatInfo = FormatString.GetInfoFormatString(strFormatInfo, TRIGGER_FORMAT_WITH_TYPE,
            FormatString.KEY_POSITION, FormatString.KEY_NAME, "/path",
            FormatString.KEY_OWNER, FormatString.KEY_TYPE, FormatString.KEY_FILTER);
      }
      else
      {
        // A type that fails to parse reports TriggerNotValid and returns 1 without querying the
        // server.
        if (!TriggerTypeParser.Parse(strType,
            out type, out eventType))
        {
          notifier.NotifyError(BaseCommandsLocalization.GetString(
              BaseCommandsLocalization.Name.TriggerNotValid, strType));
          return 1;
        }
        // Query all triggers filtered by type
        triggers = cmds.QueryTrigger(type, eventType, server);

        // if format empty make default format info
        strFormatInfo = FormatString.GetInfoFormatString(strFormatInfo, TRIGGER_FORMAT,
            FormatString.KEY_POSITION, FormatString.KEY_NAME, "/path",
            FormatString.KEY_OWNER, FormatString.KEY_TYPE, FormatString.KEY_FILTER);
      }

      PrintTriggers(notifier, triggers, strFormatInfo);

      return 0;
    }

    private static void PrintTriggers(
      ICmdNotifier notifier, TriggerInfo[] triggers, string format)
    {
      foreach (TriggerInfo triggerInfo in triggers)
      {
        // The owner is resolved to a user name only when set; a null owner prints as an empty
        // column.
        notifier.NotifyMessage(string.Format(format, triggerInfo.Position,
            triggerInfo.Name, triggerInfo.Path,
            triggerInfo.Owner != null ? UserInfo.Get().GetNameFromSeidOnDefaultServer(triggerInfo.Owner) : string.Empty,
            GetStringTriggerType(triggerInfo), triggerInfo.Filter));
      }
    }

    private static string GetStringTriggerType(TriggerInfo info)
    {
      // The event type comes first, then the type, both lowercased and joined by a hyphen. A null
      // info gives an empty string.
      return (info != null) ?
        string.Format("{0}-{1}", info.EventType.ToString().ToLower(), info.Type.ToString().ToLower())
        : string.Empty;
    }

    /// <summary>
    /// The position is right-aligned in 6 characters, name and path are left-aligned in 15, and the
    /// owner takes 10. This layout skips {4}, and string.Format ignores the unused argument.
    /// </summary>
    private const string TRIGGER_FORMAT =
    "{0, 6} {1, -15} {2, -15} {3,-10} {5} ";
    private const string TRIGGER_FORMAT_WITH_TYPE =
    "{0, 6} {1, -15} {2, -15} {3,-10} {4} {5} ";
  }
}
