/*
 * Deletes one or more labels named by spec on the current repository. Every remaining argument is
 * collected first, and each label is then deleted in turn.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class LabelDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_DELETE");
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

            // All specs are read before any deletion, so an empty list fails with the usage before
            // anything changes.
            List<string> labelSpecs = new List<string>();

            string spec;
            while ((spec = cla.ReadArgument()) != null)
                labelSpecs.Add(spec);

            if (labelSpecs.Count == 0)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Labels go in argument order, with a new LabelCmdImpl for each. If one call throws,
            // the later labels are not attempted, while the earlier ones stay deleted.
            foreach (string labelSpec in labelSpecs)
                new LabelCmdImpl(this).DeleteLabel(GetCurrentRepository(), labelSpec, UnityOrgResolver);

            return 0;
        }
    }
}
