/*
 * Reverts checked-out and local changes in a workspace. Execute collects the paths, defaulting to
 * the current directory, and builds modifier flags and local-change options from the command line.
 * A workspace whose changeset was deleted becomes a discard-everything operation, which needs a
 * confirmation. DoUndoCheckout then locks the workspace and swaps in a working-branch resolver.
 * Inside one main transaction it applies local changes and runs UndoCheckoutCmdImpl, rolling back
 * on failure. The resolver is restored and the lock released whether the work succeeds, fails or
 * throws.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
  internal class CliUndoDeletedChangesetChangesQuestion
  {
    /// <summary>
    /// Asks a yes/no question on the given console and returns true only for an explicit yes.
    /// </summary>
    internal static bool AllowDiscardAll(
      IConsolePrinter printer, IConsoleReader reader)
    {
      UserAnswer answer = new UserAnswer(printer, reader);
      
      return answer.AskYesNo(BaseCommandsLocalization.GetString(
        BaseCommandsLocalization.Name.DiscardAllChangesConfirmation)) == UserAnswer.Answer.Yes;
    }
  }

  [TestFriendlyClass]
  internal class UndoCheckoutCmd : BaseConsoleCmd
  {
    protected override string DoGetDescription()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_DESCRIPTION_UNDOCHECKOUT);
    }

    protected override string DoGetUsage()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_USAGE_UNDOCHECKOUT);
    }

    protected override string DoGetHelp()
    {
      return CmHelpLocalization.GetString(CmHelpLocalization.Name.CMD_HELP_UNDOCHECKOUT);
    }

    public override int Execute(CommandLineArguments cla)
    {
      string errorString;

      if (!CheckCommandOptions.Check(cla, GetOptions(), out errorString))
      {
        NotifyError(errorString);
        return (int)Status.GENERAL_ERROR;
      }

      ReadMachineReadableOptions(cla);

      bool symlinks = cla[CheckCommandOptions.VALID_OPT_SYMLINK] != null;
      List<string> paths = GetUncoPaths(cla, symlinks);

      // An empty list ends successfully without touching the workspace. For example, a single
      // wildcard argument other than "*" yields no paths.
      if (paths.Count == 0)
        return (int)Status.OK;

      // MetaData is always set; the other modifiers are added below according to the options.
      UndoCheckoutModifiers flags = UndoCheckoutModifiers.MetaData;

      if (cla[CheckCommandOptions.VALID_OPT_SYMLINK] != null)
        flags |= UndoCheckoutModifiers.Symlinks;

      bool silent = cla[CheckCommandOptions.VALID_OPT_SILENT] != null;
      if (silent)
        flags |= UndoCheckoutModifiers.Silent;

      ApplyLocalChangesOptions applyLocalOptions =
        GetApplyLocalOptions(cla);

      // Keeping changes also sets TypesToApply to None. ApplyChanged then skips the local-change
      // step and passes null skipped locks on.
      if (cla.ContainsOption("-k")
          || cla.ContainsOption(CheckCommandOptions.VALID_OPT_KEEP))
      {
        flags |= UndoCheckoutModifiers.KeepChanges;
        applyLocalOptions.TypesToApply = ChangeTypes.None;
      }

      string path;
      path = paths[0];

      // The workspace comes from the first path only, and the other paths are not checked against
      // it here.
      WorkspaceInfo wkInfo = GetWorkspaceFromPath(path);

      // Dynamic workspaces cannot keep changes, so this combination prints usage and fails.
      if (wkInfo.IsDynamic
          && UndoCheckoutModifiers.KeepChanges == (flags & UndoCheckoutModifiers.KeepChanges))
      {
        NotifyError(BaseCommandsLocalization.GetString(
            BaseCommandsLocalization.Name.KeepChangesNotSupported));
        NotifyError(GetUsage(cla));
        return (int)Status.GENERAL_ERROR;
      }

      if (IsWorkspaceChangesetDeleted.Check(wkInfo))
      {
        // Discarding without a question needs both the silent and the all options. Otherwise a
        // question is required. If input is redirected and interactive mode is not forced, no
        // question can be asked and the command fails.
        bool allDiscardingConfirmed = silent && cla[CheckCommandOptions.VALID_OPT_ALL] != null;
        bool isInteractiveMode = cla[CheckCommandOptions.VALID_OPT_FORCE_INTERACTIVE] != null ||
          !IsInputRedirected;

        if (!allDiscardingConfirmed && !isInteractiveMode)
        {
          NotifyError(BaseCommandsLocalization.GetString(
            BaseCommandsLocalization.Name.CannotUndoChangesetChanges));
          return (int)Status.GENERAL_ERROR;
        }

        // Declining the question is not an error: the command returns OK with nothing undone.
        if (!allDiscardingConfirmed && !CliUndoDeletedChangesetChangesQuestion.AllowDiscardAll(
          GetConsolePrinter(), GetConsoleReader()))
        {
          return (int)Status.OK;
        }

        // Discarding replaces the given paths with the workspace root and resets the flags. This
        // drops Keep, Silent and Symlinks, and limits the applied change types to
        // deleted-changeset and deleted items.
        paths.Clear();
        paths.Add(wkInfo.ClientPath);
        flags = UndoCheckoutModifiers.DeleteChangeset | UndoCheckoutModifiers.MetaData;
        applyLocalOptions.TypesToApply = ChangeTypes.DeletedChangeset |
          ChangeTypes.LocalDeleted | ChangeTypes.PrivateDeleted;
      }

      if (!DoUndoCheckout(this, wkInfo, paths, flags, applyLocalOptions))
        return (int)Status.GENERAL_ERROR;

      return (int)Status.OK;
    }

    public static List<string> GetUncoPaths(CommandLineArguments cla, bool bProcessSymlinks)
    {
      List<string> uncoPaths = CommandLinePaths.ReadAndFilterPaths(cla, bProcessSymlinks);

      List<CommandLineArguments.WildcardArgument> wildcardPaths = 
        cla.GetWildCardArguments();

      foreach (CommandLineArguments.WildcardArgument wildcardArg in wildcardPaths)
      {
        // If the parameter is "*" then the recursive parameter is treated as ON
        // and everything is unchecked recursively from the current directory
        if (wildcardArg.Wildcard != "*")
          continue;

        // A bare "*" adds its directory, so the undo covers everything under that directory.
        uncoPaths.Add(CommandLinePaths.GetPath(wildcardArg.Directory, bProcessSymlinks));      
      }

      // The current-directory fallback applies only when no plain path and no wildcard argument at
      // all were given. A non-"*" wildcard on its own therefore returns an empty list.
      if (uncoPaths.Count > 0 || wildcardPaths.Count > 0)
        return uncoPaths;

      // If no arguments then use current path without cloaked files
      uncoPaths.Add(CommandLinePaths.GetPath(CurrentDirectory.Get(), bProcessSymlinks));

      return uncoPaths;
    }

    bool DoUndoCheckout(
      ICmdNotifier notifier,
      WorkspaceInfo wkInfo,
      List<string> paths,
      UndoCheckoutModifiers flags,
      ApplyLocalChangesOptions applyLocalOptions)
    {
      ITransactionManager transactionManager = TransactionManager.Get();

      // The lock is taken before anything else and is released only by the outermost finally, so
      // every return and exception below unlocks the workspace.
      transactionManager.LockWorkspace(wkInfo, LockingOperationType.Undo);

      try
      {
        // The resolver that was previously set is kept so that the finally block can put it back.
        IWorkingBranchIdResolver workingBranchResolver =
          WorkingBranchResolverProvider.SetCustomWorkingBranchResolver(
            wkInfo, new WorkingWithoutBranchResolver());

        try
        {
          transactionManager.CreateMainWorkspaceTransaction(wkInfo, LockingOperationType.Undo);
          try
          {
            List<string> skippedLocks;
            if (!ApplyChanged(notifier, wkInfo,
                paths, applyLocalOptions, out skippedLocks))
            {
              // A failed apply is rolled back explicitly and reported as false. The outer finally
              // blocks still restore the resolver and unlock the workspace.
              transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
              return false;
            }

            UndoCheckoutCmdImpl undoCheckoutCmd = new UndoCheckoutCmdImpl(
                wkInfo, notifier, null);

            undoCheckoutCmd.UndoCheckout(paths, skippedLocks, flags);

            // Local changes and the undo checkout are committed together as one transaction.
            transactionManager.CommitMainWorkspaceTransaction(wkInfo);
          }
          catch
          {
            // Any exception rolls back the transaction and is rethrown unchanged.
            transactionManager.RollbackMainWorkspaceTransaction(wkInfo);
            throw;
          }
        }
        finally
        {
          WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(
            wkInfo, workingBranchResolver);
        }

        // The update runs after the commit and after the resolver is restored, but still under the
        // workspace lock.
        if (UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.Update))
        {
          // When an update is not allowed, the undo itself still counts as successful and true is
          // returned. The error text is shown only when the run is not silent.
          if (!UndoCheckoutCmdImpl.IsAllowedUpdateOnDeletedObject(
                wkInfo, mbMachineReadable))
          {
            if (!UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.Silent))
            {
              notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.WorkspaceChangesetWasDeleted));
            }

            return true;
          }

          // The overall result then depends only on whether the update reported errors.
          return UpdateWorkspace(wkInfo, flags, notifier);
        }

        return true;
      }
      finally
      {
        transactionManager.UnlockWorkspace(wkInfo);
      }
    }

    static bool UpdateWorkspace(
      WorkspaceInfo wkInfo,
      UndoCheckoutModifiers flags,
      ICmdNotifier notifier)
    {
      UpdateFlags updateFlags = UpdateFlags.None;

      if (UndoCheckoutCmdImpl.IsFlagEnabled(flags, UndoCheckoutModifiers.Silent))
        updateFlags |= UpdateFlags.Silent;

      UpdateResult updateResult = new UpdateLauncher(
        wkInfo, updateFlags, notifier).Launch(wkInfo.ClientPath);

      return !updateResult.HasErrors();
    }

    static ApplyLocalChangesOptions GetApplyLocalOptions(CommandLineArguments cla)
    {
      ApplyLocalChangesOptions applyLocalOptions = ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);
      // The options are marked as an undo, so the shared ApplyLocalChanges option parsing is
      // adapted to this command.
      applyLocalOptions.bTmpChangesToUndo = true;
      applyLocalOptions.Operation = DependenciesOperation.Undo;
      return applyLocalOptions;
    }

    static bool ApplyChanged(
            ICmdNotifier notifier,
            WorkspaceInfo wkInfo,
            List<string> paths,
            ApplyLocalChangesOptions options,
            out List<string> skippedLocks)
    {
      // An empty TypesToApply skips applying changes entirely and reports success with a null
      // skipped-locks list.
      if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
      {
        skippedLocks = null;
        return true;
      }

      List<ItemError> skippedItemErrors;
      // Skipped item errors are not used; only the skipped locks are passed on to the undo
      // checkout.
      return ApplyChanges.Apply(wkInfo, paths, options,
        notifier, out skippedLocks, out skippedItemErrors);
    }

    static List<string> GetOptions()
    {
      List<string> options = new List<string>
      {
        CheckCommandOptions.VALID_OPT_SYMLINK,
        CheckCommandOptions.VALID_OPT_SILENT,
        CheckCommandOptions.VALID_OPT_FORCE_INTERACTIVE,
        "-k",
        CheckCommandOptions.VALID_OPT_KEEP,
      };

      // The shared local-change and machine-readable options are appended, so the option check in
      // Execute accepts them.
      KnownCommandOptions.ApplyLocalChanges.Add(options);
      KnownCommandOptions.MachineReadable.Add(options);

      return options;
    }
  }
}
