/*
 * Implements the command that adds or removes ignore patterns. It reads the scope from the options
 * and resolves a workspace where one is needed. It then collects the remaining arguments as
 * patterns and passes them to FilterWriter with the CmIgnore filter type. --allworkspaces selects
 * server mode; otherwise the patterns apply to one workspace, taken from --workspace or the
 * current directory. Any exception is caught and shown as a plain message with exit code -1.
 */
using System;
using System.Collections.Generic;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AddIgnorePatternCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            // Description and help are empty; only the usage text is localized for this command.
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_ADDIGNOREPATTERN");
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            // We might have to parse negated patterns (ex: !a*.txt), so don't expand wildcards in the shell
            cla.DontExpandWildcards();

            ICmdNotifier notifier = this;

            string[] validOptions =
            {
                "--workspace",
                "--allworkspaces",
                "--remove"
            };

            try
            {
                string error;
                if (!CheckCommandOptions.Check(cla, validOptions, out error))
                {
                    notifier.NotifyError(error);
                    return 1;
                }

                // --workspace is optional in both modes; in server mode it is still resolved and
                // passed along when given.
                string wkPath = GetWkPath(cla);
                FilterMode mode = GetFilterMode(cla);

                bool shouldRemovePatterns = GetRemovePatterns(cla);

                // Without --allworkspaces and --workspace, the current workspace is used.
                if (mode == FilterMode.Workspace && string.IsNullOrEmpty(wkPath))
                    wkPath = CurrentDirectory.Get();

                WorkspaceInfo wkInfo = GetWorkspaceInfo(wkPath);

                // In workspace mode, when no workspace info is obtained for the path, the command
                // prints the usage text and returns 1.
                if (mode == FilterMode.Workspace && wkInfo == null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }
                
                // Read the new patterns now so that --allworkspaces & --workspace
                // don't throw 'Pattern file cannot be empty.' error because the
                // arg matching the option is interpreted as a pattern
                var patterns = new List<string>();
                string path;
                while ((path = cla.ReadArgument()) != null)
                {    
                    patterns.Add(path);
                }
                
                // --remove sends the same pattern list to removal instead of addition; an empty
                // list is passed on as is.
                if (shouldRemovePatterns)
                {
                    FilterWriter.RemovePatterns(
                        patterns.ToArray(),
                        FilterTypes.CmIgnore,
                        mode,
                        wkInfo);
                    return 0;
                }

                FilterWriter.AddPatterns(
                    patterns.ToArray(),
                    FilterTypes.CmIgnore,
                    mode,
                    wkInfo);

                return 0;
            }
            catch (Exception ex)
            {
                // Failures, including those from FilterWriter, are shown with NotifyMessage rather
                // than NotifyError and return -1, which differs from the 1 used for option and
                // usage errors.
                notifier.NotifyMessage(ex.Message);
                return -1;
            }
        }

        string GetWkPath(CommandLineArguments cla)
        {
            return cla["--workspace"];
        }

        FilterMode GetFilterMode(CommandLineArguments cla)
        {
            if (cla["--allworkspaces"] == null)
                return FilterMode.Workspace;

            return FilterMode.Server;
        }

        /// <summary>
        /// Returns null for a null or empty path; in server mode without --workspace, that null
        /// reaches FilterWriter as the workspace.
        /// </summary>
        WorkspaceInfo GetWorkspaceInfo(string wkPath)
        {
            if (!string.IsNullOrEmpty(wkPath))
                return GetWorkspaceFromPath(wkPath);

            return null;
        }

        bool GetRemovePatterns(CommandLineArguments cla)
        {
            return cla["--remove"] != null;
        }
    }
}
