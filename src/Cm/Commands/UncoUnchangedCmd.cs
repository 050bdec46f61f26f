/*
 * Undoes checkouts of files that have no changes. Execute resolves each path argument, following
 * symlinks if asked, and drops cloaked paths. It builds modifier flags from the recursive and
 * silent options and passes them, with the workspace of the current directory, to
 * UncoUnchangedCmdImpl. This command is passed to the impl as its notifier. DoDisplayObject
 * formats string objects with mOutputFormat, which Execute sets before the impl runs.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
  [TestFriendlyClass]
  internal class UncoUnchangedCmd : BaseConsoleCmd
  {
    /// <summary>
    /// The format takes {0} as the message and {1} as the code; DoDisplayObject always passes 0 as
    /// the code.
    /// </summary>
    protected string mOutputFormat;

    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_UNDOCHECKOUTUNCHANGED);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_UNDOCHECKOUTUNCHANGED);
    }

    protected override string DoGetHelp()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_UNDOCHECKOUTUNCHANGED);
    }

    public override int Execute(CommandLineArguments cla)
    {
      ICmdNotifier notifier = this;

      string errorString;

      if (!CheckCommandOptions.Check(cla, GetOptions(), out errorString))
      {
        notifier.NotifyError(errorString);
        return (int)Status.GENERAL_ERROR;
      }

      ReadMachineReadableOptions(cla);

      // Get output format
      mOutputFormat = FormatString.GetInfoFormatString(cla[CheckCommandOptions.VALID_OPT_OUTPUT_FORMAT],
          BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UNCOUNCHANGED_RESULT),
          "message", "code");

      // Get path to uncheck files
      string path;
      bool symlink = cla[CheckCommandOptions.VALID_OPT_SYMLINK] != null;
      List<string> toPaths = new List<string>();

      PathResolver pathResolver = new PathResolver();
      CloakedFilesFilter cloakedFilter = new CloakedFilesFilter(BaseCommands.Config.GlobalConfig.Instance, true);

      while ((path = cla.ReadArgument()) != null)
      {
        path = pathResolver.GetPath(path, symlink);

        // Cloaked paths are dropped without any message. If every argument is cloaked, or none is
        // given, toPaths stays empty and is still passed on.
        if (!cloakedFilter.IsCloaked(path))
          toPaths.Add(path);
      }

      UncoUnchangedModifiers flags = UncoUnchangedModifiers.None;

      if (cla.IsRecursive())
        flags |= UncoUnchangedModifiers.EnableRecursive;

      if (cla[CheckCommandOptions.VALID_OPT_SILENT] != null)
        flags |= UncoUnchangedModifiers.Silent;

      // The workspace is taken from the current directory, not from the given paths.
      WorkspaceInfo wkInfo = GetWorkspaceFromPath(CurrentDirectory.Get());
      UncoUnchangedCmdImpl cmd = new UncoUnchangedCmdImpl(notifier);
      cmd.UncoUnchanged(wkInfo, toPaths, flags);

      return (int)Status.OK;
    }

    protected override void DoDisplayObject(object obj)
    {
      // Objects that are not strings are ignored.
      if (obj is string)
      {
        NotifyMessage(string.Format(mOutputFormat, obj.ToString(), 0));
      }
    }

    static List<string> GetOptions()
    {
      List<string> options = new List<string>
      {
        CheckCommandOptions.VALID_OPT_OUTPUT_FORMAT,
        CheckCommandOptions.VALID_OPT_SILENT,
        CheckCommandOptions.VALID_OPT_UNCO_RECURSIVE_WRONGWAY,
        CheckCommandOptions.VALID_OPT_RECURSIVE,
        CheckCommandOptions.VALID_OPT_RECURSIVE_ALIAS,
        CheckCommandOptions.VALID_OPT_SYMLINK
      };

      // The machine-readable options are appended to the accepted list, to match the
      // ReadMachineReadableOptions call in Execute.
      KnownCommandOptions.MachineReadable.Add(options);

      return options;
    }
  }
}
