/*
 * Implements the shelve console command by handing the work to one of three shelveset commands.
 * With --delete it removes the named shelve, with --apply it applies it, and with neither it
 * creates a new shelve from the remaining arguments. Each delegate copies this command's console
 * printer and reader, so its output and prompts use the same console. The delegate's exit code
 * becomes this command's result.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShelveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;

            // Any option outside GetOptions is reported as an error with exit code 1 before
            // anything is dispatched.
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);

                return 1;
            }

            // Delete is checked first, so when both --delete and --apply carry values only the
            // delete runs.
            string shelveToDelete = cla["--delete"];
            if (!string.IsNullOrEmpty(shelveToDelete))
            {
                ShelvesetDeleteCmd shelvesetDeleteCmd =
                    new ShelvesetDeleteCmd();

                shelvesetDeleteCmd.CopyConsolePrinter(this);
                shelvesetDeleteCmd.CopyConsoleReader(this);

                return shelvesetDeleteCmd.DeleteShelveset(
                    shelveToDelete, UnityOrgResolver);
            }

            string shelveToApply = cla["--apply"];
            if (!string.IsNullOrEmpty(shelveToApply))
            {
                ShelvesetApplyCmd shelvesetApplyCmd = new ShelvesetApplyCmd();

                shelvesetApplyCmd.CopyConsolePrinter(this);
                shelvesetApplyCmd.CopyConsoleReader(this);

                return shelvesetApplyCmd.ApplyShelveset(
                    shelveToApply, cla, UnityOrgResolver);
            }

            ShelvesetCreateCmd shelvesetCreateCmd = new ShelvesetCreateCmd();
            shelvesetCreateCmd.CopyConsolePrinter(this);
            shelvesetCreateCmd.CopyConsoleReader(this);
            return shelvesetCreateCmd.CreateShelveset(cla);
        }

        static List<string> GetOptions()
        {
            // The base list is extended with the merge encoding, merge comparison and
            // apply-local-changes option names, because --apply passes the full argument set on to
            // the apply command.
            List<string> options = new List<string>()
            {
                "--delete",
                "--apply",
                "--preview",
                "--summaryformat"
            };

            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);
            KnownCommandOptions.ApplyLocalChanges.Add(options);
            return options;
        }
    }
}
