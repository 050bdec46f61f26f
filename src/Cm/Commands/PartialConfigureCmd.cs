using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Loads paths into a partial workspace or unloads them from it: "+path" loads, "-path"
    /// unloads, and a plain path loads.
    /// </summary>
    internal class PartialConfigureCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_CONFIGURE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_CONFIGURE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_CONFIGURE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] options =
            {
                "--silent",
                "--ignorecase",
                "--ignorefailed"
            };

            string unknownArg;
            if (!CheckCommandOptions.Check(cla, options, out unknownArg))
            {
                notifier.NotifyError(unknownArg);
                notifier.NotifyError(GetUsage(cla));
                return (int)CommandStatus.CommandFailed;
            }

            List<ConfiguredPath> configuredPaths = ReadPaths(cla);

            if (configuredPaths.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)CommandStatus.CommandFailed;
            }

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(configuredPaths[0].Path);

            bool bSilent = cla["--silent"] != null;

            PartialConfigureCmdImpl cmdImpl = new PartialConfigureCmdImpl(
                bSilent ? null : notifier, new UpdateProgress());

            cmdImpl.PartialConfigure(
                wkInfo,
                cla["--ignorecase"] != null,
                configuredPaths,
                cla["--ignorefailed"] != null);

            return (int)CommandStatus.CommandSuccess;
        }

        /// <summary>
        /// Reads every remaining argument as a path to load ("+path" or "path") or to unload
        /// ("-path"); the paths come back as full paths.
        /// </summary>
        internal static List<ConfiguredPath> ReadPaths(CommandLineArguments cla)
        {
            List<ConfiguredPath> result = new List<ConfiguredPath>();

            string argument;
            while ((argument = cla.ReadArgument()) != null)
            {
                bool bLoad = true;
                string path = argument;

                if (argument.StartsWith(LOAD_PREFIX))
                {
                    path = argument.Substring(LOAD_PREFIX.Length);
                }
                else if (argument.StartsWith(UNLOAD_PREFIX))
                {
                    bLoad = false;
                    path = argument.Substring(UNLOAD_PREFIX.Length);
                }

                if (string.IsNullOrEmpty(path))
                    continue;

                result.Add(new ConfiguredPath(GetFullPath(path), bLoad));
            }

            return result;
        }

        /// <summary>
        /// A path that starts with "/" and is in no workspace names an item of the current
        /// directory's workspace ("/src" is the src folder at its root).
        /// </summary>
        static string GetFullPath(string path)
        {
            string fullPath = Path.GetFullPath(path);
            if (!path.StartsWith("/") || GetWorkspaceInfo.FromPath(fullPath) != null)
                return fullPath;

            WorkspaceInfo wkInfo = GetWorkspaceInfo.FromPath(CurrentDirectory.Get());
            return wkInfo == null ? fullPath : Path.GetFullPath(Path.Combine(wkInfo.ClientPath, path.TrimStart('/')));
        }

        const string LOAD_PREFIX = "+";
        const string UNLOAD_PREFIX = "-";
    }
}
