/*
 * Creates a shelve from the pending changes of the given paths, or of the current workspace root
 * when no path is given. Execute checks the options against the list GetOptions builds, then hands
 * over to CreateShelveset. CreateShelveset picks the workspace and, with --all, first turns local
 * changes into pending changes. It then passes the paths to CreateShelve.Create as a recursive
 * checkin-style request carrying the comment and the current local time. The exit code is 1 for
 * bad options and 0 once Create returns.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Shelves the pending changes of the given paths, or of the whole current workspace.
    /// </summary>
    internal class ShelvesetCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            // GetOptions appends the apply-local-changes and machine-readable option sets to its
            // own list, so those options are accepted here too.
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return CreateShelveset(cla);
        }

        /// <summary>
        /// The options are checked by the caller; the remaining arguments are the paths to shelve.
        /// </summary>
        internal int CreateShelveset(CommandLineArguments cla)
        {
            ReadMachineReadableOptions(cla);

            bool bSymlink = cla["--symlink"] != null;

            // --symlink changes how the paths are read. When no paths are given, the list comes
            // back empty and the workspace root is used below instead.
            List<string> paths = CommandLinePaths.ReadPaths(cla, bSymlink);

            WorkspaceInfo wkInfo;

            if (paths.Count == 0)
            {
                wkInfo = GetCurrentWorkspace(true);
                paths.Add(wkInfo.ClientPath);
            }
            else
            {
                // Only the first path decides which workspace the whole operation uses.
                wkInfo = GetWorkspaceFromPath(paths[0]);
            }

            // With --all the local changes become pending changes first, so they are shelved too.
            if (cla["--all"] != null || cla["-a"] != null)
            {
                ApplyLocalChangesOptions options =
                    ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);

                // An empty set of change types is replaced by DEFAULT_TYPES_TO_APPLY, so --all
                // with no type options still applies something.
                if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                    options.TypesToApply = DEFAULT_TYPES_TO_APPLY;

                // Dependencies are not followed for this apply step.
                options.Operation = DependenciesOperation.None;

                new ApplyLocalChangesCmdImpl(wkInfo, this).ApplyLocalChanges(paths, options);
            }

            // Recursive makes each path cover everything beneath it. The time is local, not UTC.
            CheckinParams ciParams = new CheckinParams
            {
                paths = paths.ToArray(),
                flags = CheckinFlags.Recursive,
                comment = GetComment(cla),
                time = DateTime.Now
            };

            // --summaryformat prints only the spec of the created shelve.
            CreateShelve.Create(ciParams, this, cla["--summaryformat"] != null);

            return 0;
        }

        static List<string> GetOptions()
        {
            List<string> options = new List<string>()
            {
                "-c",
                "--comment",
                "--commentsfile",
                "--all",
                "-a",
                "--dependencies",
                "--symlink",
                "--summaryformat"
            };

            // The accepted set is the union of the eight names above and these two shared lists.
            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);
            return options;
        }

        /// <summary>
        /// Change types applied by --all when none were given on the command line.
        /// </summary>
        const ChangeTypes DEFAULT_TYPES_TO_APPLY = (ChangeTypes)280;
    }
}
