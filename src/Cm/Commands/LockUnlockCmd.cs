/*
 * Releases the locks named on the command line, each given as a lock guid or a path. It first
 * checks that no option and at least one argument were given.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LockUnlockCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LOCK_UNLOCK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LOCK_UNLOCK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LOCK_UNLOCK");
        }

        /// <summary>"&lt;guid | path&gt;...": releases each lock.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            List<string> items = new List<string>();
            string item;
            // All arguments are collected before unlocking, so a call with none fails before any
            // lock is touched.
            while ((item = cla.ReadArgument()) != null)
                items.Add(item);

            if (items.Count == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // One LockCmdImpl serves every item, taken in order. If an Unlock throws, the items
            // after it are not attempted.
            LockCmdImpl impl = new LockCmdImpl();
            foreach (string guidOrPath in items)
                impl.Unlock(guidOrPath);
            return 0;
        }
    }
}
