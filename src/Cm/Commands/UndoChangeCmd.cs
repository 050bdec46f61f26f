/*
 * Undoes the changes on the given paths through UndoChangeCmdImpl, with this command as its
 * notifier. mResult starts as OK. It becomes GENERAL_ERROR when a CmException is caught or when
 * NotifyException is called, so a single reported item failure makes the exit code fail. Results
 * are printed with a format whose {0} is the object. Errors use {0} for the object and {1} for the
 * message.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
  [TestFriendlyClass]
  internal class UndoChangeCmd : BaseConsoleCmd
  {
    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_UNDOCHANGE);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_UNDOCHANGE);
    }

    protected override string DoGetHelp()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_UNDOCHANGE);
    }

    public override int Execute(CommandLineArguments cla)
    {
      ICmdNotifier notifier = this;
      // The field is reset on every run because it lives on the instance and not in a single
      // Execute call.
      mResult = (int)Status.OK;

      string errorString;

      const string VALID_OPT_ERROR = "--errorformat";

      string[] opts = new string[] {
        CheckCommandOptions.VALID_OPT_RECURSIVE_WRONGWAY,
        CheckCommandOptions.VALID_OPT_RECURSIVE,
        CheckCommandOptions.VALID_OPT_RECURSIVE_ALIAS,
        CheckCommandOptions.VALID_OPT_OUTPUT_FORMAT,
        VALID_OPT_ERROR
      };

      if (!CheckCommandOptions.Check(cla, opts, out errorString))
      {
        notifier.NotifyError(errorString);
        return (int)Status.GENERAL_ERROR;
      }

      mOutputFormat = FormatString.GetInfoFormatString(
          cla[CheckCommandOptions.VALID_OPT_OUTPUT_FORMAT],
          BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FORMAT_ITEM_AS_MERGE),
          "path", 0);

      // The default "{1}" prints only the error message, without the path.
      mErrorFormat = FormatString.GetInfoFormatString(
                cla[VALID_OPT_ERROR],
                "{1}",
                "path", "exception");

      string[] paths = cla.GetPathsFromArguments();

      // GetPathsFromArguments has already consumed the arguments, so this count checks that at
      // least one path was given.
      if (cla.ArgumentReadCount() < 1)
      {
        notifier.NotifyError(GetUsage(cla));
        return (int)Status.GENERAL_ERROR;
      }

      try
      {
        UndoChangeCmdImpl cmd = new UndoChangeCmdImpl(this);

        cmd.UndoChange(paths);
      }
      catch (CmException e)
      {
        notifier.NotifyError(e.Message);
        mResult = (int)Status.GENERAL_ERROR;
      }

      return mResult;
    }

    /// <summary>
    /// The second format argument is always 0.
    /// </summary>
    protected override void DoDisplayObject(object obj)
    {
      NotifyMessage(string.Format(mOutputFormat, obj, 0));
    }

    /// <summary>
    /// The run is marked as failed, but nothing is thrown. The message is passed through
    /// GetCorrectExceptionMessage and then formatted with the affected object as {0}.
    /// </summary>
    public override void NotifyException(Exception ex, object obj)
    {
      string errorMsg =
        Localization.GetCorrectExceptionMessage(ex.Message);

      mResult = (int)Status.GENERAL_ERROR;

      NotifyError(String.Format(mErrorFormat, obj, errorMsg));
    }

    private string mOutputFormat;
    private string mErrorFormat;

    private int mResult;
  }
}
