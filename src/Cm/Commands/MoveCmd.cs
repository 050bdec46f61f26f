/*
 * Moves a controlled item. It checks the options, reads a source and a destination path, and asks
 * the base commands layer for a controlled move. It then reports the result through the console
 * notifier. Both paths are turned into full paths against the current directory, once for the move
 * and again for the success message. An option error, a missing argument or a CmException prints
 * an error and returns 1; success returns 0.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class MoveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_MOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_MOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_MOVE");
        }

        /// <summary>"&lt;source&gt; &lt;destination&gt;": moves on disk and records the move.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            List<string> options = new List<string> { "--format", "--errorformat", "--nomoveddetection" };
            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Source and destination are positional. If either is missing, usage is printed and 1
            // is returned before anything on disk changes.
            string src = cla.ReadArgument();
            string dst = cla.ReadArgument();
            if (src == null || dst == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The keyword names are listed in the same order that string.Format later receives the
            // full source and destination paths.
            string format = FormatString.GetInfoFormatString(
                cla["--format"],
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MOVED_FROM_TO),
                new string[] { "source", "destination" });
            string errorFormat = FormatString.GetInfoFormatString(
                cla["--errorformat"], "{0}: {1}", new string[] { "item", "message" });

            try
            {
                BuildBaseCommands().Move(Path.GetFullPath(src), Path.GetFullPath(dst), MoveModifiers.Controlled);
            }
            catch (CmException ex)
            {
                // The error names the source as typed, not its full path, and no success message
                // follows.
                NotifyError(string.Format(errorFormat, src, ex.Message));
                return 1;
            }

            NotifyMessage(string.Format(format, Path.GetFullPath(src), Path.GetFullPath(dst)));
            return 0;
        }
    }
}
