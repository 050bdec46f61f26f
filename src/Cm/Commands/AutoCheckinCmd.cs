/*
 * Checks in the local changes under the given paths by reusing the checkin flow of CheckinCmd.
 * Execute accepts only the comment options. It reads the paths and the conflict-resolution flag
 * through PartialCheckinArguments and builds the apply options from them. It then finds the
 * workspace from the first path and calls the inherited Checkin.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common.Checkin.Partial;

namespace Codice.Client.Cm.Commands
{
    internal class AutoCheckinCmd : CheckinCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_AUTOCHECKIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_AUTOCHECKIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_AUTOCHECKIN");
        }

        /// <summary>Checks in every local change under the paths (changed, moved, deleted and private).</summary>
        public override int Execute(CommandLineArguments cla)
        {
            string error;
            // -c and --comment are listed because GetComment reads them further down.
            if (!CheckCommandOptions.Check(cla, new List<string> { "-c", "--comment" }, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            bool bSuggestConflictResolution;
            // The out flag is passed straight into the apply options built next.
            List<string> sources = PartialCheckinArguments.ReadPathsFromArguments(
                cla, false, out bSuggestConflictResolution);

            ApplyLocalChangesOptions applyOptions = ApplyLocalChangesOptionsFromArguments.Get(
                bSuggestConflictResolution, false, cla);

            // GetWorkspaceFromPath with one argument throws ISNOT_WK when the first path is in no
            // workspace. The comment may come from the editor when input is interactive.
            return Checkin(GetWorkspaceFromPath(sources[0]), sources, GetComment(cla), applyOptions, true, true);
        }
    }
}
