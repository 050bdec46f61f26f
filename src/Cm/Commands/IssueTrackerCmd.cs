/*
 * Reports the issue-tracker extension configured for a workspace. It reads an action word, which
 * defaults to "status", and an optional workspace path. It looks the extension up by that
 * workspace's client path, then prints either the working mode or whether an extension exists.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Config;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class IssueTrackerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ISSUETRACKER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ISSUETRACKER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ISSUETRACKER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Arguments are positional, and the action comes first. A path given alone is read as
            // the action, so it falls through to the usage.
            string action = cla.ReadArgument() ?? "status";
            string wkPath = cla.ReadArgument();
            // With no path, the current workspace is used.
            WorkspaceInfo wkInfo = wkPath == null ? GetCurrentWorkspace(true) : GetWorkspaceFromPath(wkPath, true);
            IssueTrackerExtension tracker = IssueTrackerExtensionCache.GetIssueTracker(
                GlobalConfig.Instance, wkInfo.ClientPath);

            switch (action)
            {
                case "status":
                    // With no extension, the Off mode name is printed. Otherwise the mode and the
                    // attribute prefix are printed, separated by a space.
                    NotifyMessage(tracker == null ?
                        ExtensionWorkingMode.Off.ToString() :
                        string.Format("{0} {1}", tracker.GetWorkingMode(), tracker.AttributePrefix));
                    return 0;
                case "connection":
                    NotifyMessage((tracker != null).ToString());
                    // The exit code carries the answer: 0 when an extension is found and 1 when
                    // not, alongside the printed True or False.
                    return tracker != null ? 0 : 1;
            }

            // Any action word other than "status" or "connection" ends here with the usage and
            // exit code 1.
            NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
