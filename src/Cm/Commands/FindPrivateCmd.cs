/*
 * Looks for private items under a directory, which is the first argument or else the current
 * directory. The path is normalized and must exist as a directory. FindPrivateCmdImpl then gets
 * the recursion flag, whether --exclusions is present, and a fixed true.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class FindPrivateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FINDPRIVATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FINDPRIVATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FINDPRIVATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
                { "-R", "-r", "--recursive", "--exclusions" };
            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }
            
            string path = cla.ReadArgument();
            if (path == null)
                path = CurrentDirectory.Get();

            path = Platform.GetPath(path);

            // An existing file is rejected too, because only directories pass this check.
            if (!Directory.Exists(path))
                throw new CmException("CMD_GENERIC_ITEMDOESNOTEXIST", path);

            FindPrivateCmdImpl impl = new FindPrivateCmdImpl(notifier);
            impl.FindPrivate(
                path,
                cla.IsRecursive(),
                cla["--exclusions"] != null,
                true);
            return 0;
        }
    }
}
