/*
 * Removes an attribute from an object. It takes the same path as setting one: it reads the
 * attribute spec and the object spec, then calls AttributeCmdImpl.SetAttribute with a null value.
 * It returns 1 for a usage error and 0 otherwise.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AttributeUnsetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_UNSET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_UNSET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_UNSET");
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

            string attributeSpec = cla.ReadArgument();
            string objectSpec = cla.ReadArgument();

            // A null object spec means one or both positional arguments are missing, since they
            // are read in order.
            if (objectSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // A null value is what makes this an unset rather than a set. The set command can
            // never pass null here, because it rejects a missing value.
            new AttributeCmdImpl(this).SetAttribute(GetCurrentRepository(), attributeSpec, objectSpec, null, UnityOrgResolver);
            return 0;
        }
    }
}
