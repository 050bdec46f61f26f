/*
 * Creates one label from a label spec and an optional changeset spec. It attaches the comment
 * gathered from the comment options and uses the current workspace and repository. It can apply
 * the label across all xlinked repositories as well.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LabelCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, new string[] { "--allxlinkedrepositories", "-c", "--comment", "--commentsfile" }, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // changesetSpec may be null. It is handed on unchanged, so LabelCmdImpl decides what a
            // missing changeset means.
            string labelSpec = cla.ReadArgument();
            string changesetSpec = cla.ReadArgument();

            // Reading a third argument checks that nothing is left over. For example, "mk lb:a
            // cs:1 extra" fails with the usage.
            if (labelSpec == null || cla.ReadArgument() != null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The xlink flag depends only on whether --allxlinkedrepositories is present.
            new LabelCmdImpl(this).CreateLabel(
                GetCurrentWorkspace(false),
                GetCurrentRepository(),
                labelSpec,
                changesetSpec,
                GetComment(cla),
                cla["--allxlinkedrepositories"] != null,
                UnityOrgResolver);
            return 0;
        }
    }
}
