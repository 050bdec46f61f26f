/*
 * Removes items. Each path argument becomes a full path, and its workspace status is read. The
 * item is then either deleted from disk directly or recorded as deleted through the base commands
 * layer. An optional leading "private" or "controlled" word chooses the form; the private form
 * touches only private or ignored items and skips all others. Each handled path is reported with
 * the format string, but skipped paths are not. Option errors or no paths return 1; otherwise 0 is
 * returned.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class RmCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REMOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REMOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REMOVE");
        }

        /// <summary>
        /// "[controlled | private] &lt;path&gt;...": controlled items are recorded as deleted; private
        /// ones are deleted from disk with the private form or --private.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            List<string> options = new List<string>
                { "-R", "-r", "--recursive", "--private", "--nodisk", "--format" };
            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The form word is only peeked, and it is consumed only when it is private or
            // controlled. Any other first argument stays in place as a path.
            string form = cla.PeekArgument();
            bool bOnlyPrivate = form == "private";
            if (form == "private" || form == "controlled")
                cla.ReadArgument();

            // --private lets the plain and controlled forms also delete private items from disk.
            bool bPrivate = bOnlyPrivate || cla["--private"] != null;
            // --nodisk applies only to items passed to baseCommands.Delete, not to private items
            // deleted directly.
            DeleteModifiers modifiers = cla["--nodisk"] != null ? DeleteModifiers.KeepOnDisk : DeleteModifiers.None;
            string format = FormatString.GetInfoFormatString(
                cla["--format"],
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.REMOVED),
                new string[] { "path" });

            List<string> paths = new List<string>();
            string path;
            while ((path = cla.ReadArgument()) != null)
                paths.Add(Path.GetFullPath(path));

            if (paths.Count == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            IBaseCommands baseCommands = BuildBaseCommands();
            foreach (string fullPath in paths)
            {
                Status status = new WkTreeNodeStatusCmdImpl(this).GetStatus(fullPath);
                // Ignored items are treated the same as private ones here.
                bool bIsPrivate = status == Status.Private || status == Status.Ignored;

                // Example: with "rm private a b", where a is private and b is controlled, a is
                // deleted from disk and b is skipped, and only a is reported. Without the private
                // word or --private, a private path goes to baseCommands.Delete instead.
                if (bIsPrivate && bPrivate)
                {
                    if (Directory.Exists(fullPath))
                        Directory.Delete(fullPath, true);
                    else
                        File.Delete(fullPath);
                }
                else if (bOnlyPrivate)
                {
                    continue;
                }
                else
                {
                    baseCommands.Delete(fullPath, modifiers);
                }

                NotifyMessage(string.Format(format, fullPath));
            }
            return 0;
        }
    }
}
