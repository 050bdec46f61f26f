/*
 * Implements "attribute create": it takes the attribute spec as the only positional argument and
 * creates the attribute in the current repository, with an optional comment. A missing spec or an
 * unknown option prints the usage and exits with 1.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AttributeCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            // The three accepted options are the ones GetComment reads the comment from.
            if (!CheckCommandOptions.Check(cla, new string[] { "-c", "--comment", "--commentsfile" }, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string attributeSpec = cla.ReadArgument();

            // Without a spec there is nothing to create, so the usage is printed.
            if (attributeSpec == null)
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // The comment comes from the base command's GetComment, which reads it from the
            // options accepted above.
            new AttributeCmdImpl(this).CreateAttribute(GetCurrentRepository(), attributeSpec, GetComment(cla), UnityOrgResolver);
            return 0;
        }
    }
}
