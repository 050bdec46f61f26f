/*
 * Prints one client setting, chosen by a single key argument, and returns 0 on success or 1 after
 * reporting an error. Execute validates the options, requires exactly one argument and maps the
 * key through a switch to a value. The value comes from the client config data, the config file
 * path, the workspace config directory, the default repository server or the issue tracker
 * extension of the current workspace. The two extension keys report Off when there is no workspace
 * or no extension, so they never fail for that reason.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetConfigCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETCONFIG");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETCONFIG");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETCONFIG");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string value = cla.ReadArgument();

            // The key is read first and the read count is checked after, so any count other than
            // one prints the usage text and fails with 1.
            if (cla.ArgumentReadCount() != 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string outputMessage;
            // Matching is exact and case-sensitive: "Location" is not "location" and falls to the
            // default branch, which prints usage and returns 1.
            switch (value)
            {
                case "setfileasreadonly":
                    outputMessage = ClientConfig.Get().GetClientConfigData().SetFilesAsReadOnly;
                    break;
                case "location":
                    outputMessage = ClientConfig.Get().GetClientConfigFullPath();
                    break;
                case "extensionworkingmode":
                    // The enum name is printed, so a missing workspace or extension prints "Off".
                    outputMessage = GetExtensionWorkingMode(GetIssueTrackerExtension()).ToString();
                    break;
                case "extensionprefix":
                    outputMessage = GetExtensionPrefix(GetIssueTrackerExtension());
                    break;
                case "defaultrepserver":
                    outputMessage = ResolveServer.ToDisplayString(
                        ClientConfig.Get().GetClientConfigData().WorkspaceServer);
                    break;
                case "wkconfigdir":
                    outputMessage = ClientConfig.Get().GetWkConfigDir();
                    break;
                default:
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
            }

            notifier.NotifyMessage(outputMessage);
            return 0;
        }

        /// <summary>
        /// Not being inside a workspace yields null instead of failing; the lookup uses the
        /// workspace client path, and both callers treat any null as "no extension".
        /// </summary>
        IssueTrackerExtension GetIssueTrackerExtension()
        {
            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

            if (wkInfo == null)
                return null;

            return IssueTrackerExtensionCache.GetIssueTracker(
                GlobalConfig.Instance, wkInfo.ClientPath);
        }

        static ExtensionWorkingMode GetExtensionWorkingMode(IssueTrackerExtension issueTracker)
        {
            if (issueTracker != null)
                return issueTracker.GetWorkingMode();

            return ExtensionWorkingMode.Off;
        }

        static string GetExtensionPrefix(IssueTrackerExtension issueTracker)
        {
            if (issueTracker != null)
                return issueTracker.AttributePrefix;

            // With no extension the prefix key prints the same "Off" text as the working-mode key.
            return ExtensionWorkingMode.Off.ToString();
        }
    }
}
