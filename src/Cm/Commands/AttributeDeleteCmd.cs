/*
 * Implements "attribute delete": it takes the attribute spec as the only positional argument and
 * deletes that attribute from the current repository. Any option, or a missing spec, prints the
 * usage and exits with 1.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AttributeDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            // Passing null allows no options at all.
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Only the first positional argument is read, and any further ones are ignored.
            string attributeSpec = cla.ReadArgument();

            if (attributeSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The spec is resolved against the current repository before the attribute is deleted.
            new AttributeCmdImpl(this).DeleteAttribute(GetCurrentRepository(), attributeSpec, UnityOrgResolver);
            return 0;
        }
    }
}
