/*
 * Links a task id to a changeset. The changeset spec and the task id are read as two positional
 * arguments and handed, with the current repository, to ChangesetCmdImpl.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LinkTaskCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LINKTASK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LINKTASK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LINKTASK");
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

            string changesetSpec = cla.ReadArgument();
            string taskId = cla.ReadArgument();

            // Checking only the second argument covers both. If taskId was read, the changeset
            // spec before it was read too.
            if (taskId == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            new ChangesetCmdImpl(this).LinkTask(GetCurrentRepository(), changesetSpec, taskId, UnityOrgResolver);
            return 0;
        }
    }
}
