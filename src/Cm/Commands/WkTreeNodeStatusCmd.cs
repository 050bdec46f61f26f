/*
 * Console command that prints, for each path argument, its workspace tree node status as a number,
 * one line per path. It exits with 1 and shows usage when there are no arguments, and with -1 when
 * any step throws.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    class WkTreeNodeStatusCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WKTREENODESTATUS");
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            try
            {
                string path;
                while ((path = cla.ReadArgument()) != null)
                {
                    // The path passed through Platform.GetSymLinkPath is the one whose status is
                    // queried.
                    path = Platform.GetSymLinkPath(path);
                    var status = new WkTreeNodeStatusCmdImpl(this).GetStatus(path);
                    // The status enum is written as its integer value rather than a name.
                    notifier.NotifyMessage(((int)status).ToString());
                }
                // Checked after the loop: no arguments at all shows the usage and returns 1.
                if (cla.ArgumentReadCount() == 0)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                return 0;
            }
            catch (Exception e)
            {
                // Any exception, including one from the middle of a multi-path run, reports only
                // its message and returns -1; lines already printed stay on the output.
                notifier.NotifyError(e.Message);
                return -1;
            }
        }
    }
}
