/*
 * Renames a label. It reads the label spec and the new name as two positional arguments and passes
 * them, with the current repository, to LabelCmdImpl.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LabelRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_RENAME");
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

            string labelSpec = cla.ReadArgument();
            string newName = cla.ReadArgument();

            // Checking only the second argument covers both. If newName was read, the label spec
            // before it was read too, so one argument alone fails.
            if (newName == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            new LabelCmdImpl(this).RenameLabel(GetCurrentRepository(), labelSpec, newName, UnityOrgResolver);
            return 0;
        }
    }
}
