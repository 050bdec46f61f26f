/*
 * Implements the applylocal command. It takes the workspace from the first path argument, or uses
 * the current workspace when no path is given. It then builds ApplyLocalChangesOptions from the
 * flags and runs ApplyLocalChangesCmdImpl over the sources. If the run reports dependencies, they
 * are printed and the command returns 1; otherwise the applied changes are printed and it returns
 * 0.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;

namespace Codice.Client.Cm.Commands
{
    internal class ApplyLocalChangesCmd : BaseConsoleCmd
    {
        const ChangeTypes DEFAULT_TYPES_TO_APPLY = (ChangeTypes)280;

        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_APPLYLOCAL");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_APPLYLOCAL");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_APPLYLOCAL");
        }

        /// <summary>
        /// TypesToApply starts as None and gets DEFAULT_TYPES_TO_APPLY only when -a or --all is
        /// given, so a caller of this method alone can receive an empty set.
        /// </summary>
        internal static ApplyLocalChangesOptions GetApplyLocalChangesOptions(CommandLineArguments cla)
        {
            ApplyLocalChangesOptions options = new ApplyLocalChangesOptions();
            options.bIncludeDependencies = cla["--dependencies"] != null;

            options.MatchingOptions = BuildMovedMatchingOptions.FromCla(cla);

            options.TypesToApply = ChangeTypes.None;
            if (cla["-a"] != null ||
                cla["--all"] != null)
                options.TypesToApply |= DEFAULT_TYPES_TO_APPLY;
            return options;
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // With no paths, the current workspace's ClientPath becomes the single source.
            // Otherwise the workspace is the one holding the first path, and all paths are passed
            // on.
            List<string> changesSource = CommandLinePaths.ReadAndFilterPaths(cla, false);

            WorkspaceInfo wkInfo;
            if (changesSource.Count == 0)
            {
                wkInfo = GetCurrentWorkspace(true);
                changesSource.Add(wkInfo.ClientPath);
            }
            else
            {
                wkInfo = GetWorkspaceFromPath(changesSource[0]);
            }

            ReadMachineReadableOptions(cla);

            ApplyLocalChangesOptions applyChangesOptions = ParseOptions(cla);
            ApplyLocalChangesResult result = new ApplyLocalChangesCmdImpl(
                wkInfo, notifier).ApplyLocalChanges(changesSource, applyChangesOptions);

            ApplyChangesPrinter printer = new ApplyChangesPrinter(wkInfo, notifier);
            // Dependencies take precedence: when any are returned, the applied changes are not
            // printed and the exit code is 1.
            if (result.Dependencies != null && result.Dependencies.Count > 0)
            {
                printer.PrintDependencies(result.Dependencies, applyChangesOptions.Operation);
                return 1;
            }

            printer.PrintChanges(result.AppliedChanges);

            return 0;
        }

        /// <summary>
        /// Falls back to DEFAULT_TYPES_TO_APPLY when no types were chosen, so through this command
        /// the types end up as that default with or without -a or --all. Operation is fixed to None
        /// here.
        /// </summary>
        static ApplyLocalChangesOptions ParseOptions(CommandLineArguments cla)
        {
            ApplyLocalChangesOptions options = GetApplyLocalChangesOptions(cla);
            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
            {
                options.TypesToApply = DEFAULT_TYPES_TO_APPLY;
            }

            options.Operation = DependenciesOperation.None;
            return options;
        }

        /// <summary>
        /// The accepted options are the known apply-local set plus the machine-readable ones.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>();

            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            return options;
        }
    }
}
