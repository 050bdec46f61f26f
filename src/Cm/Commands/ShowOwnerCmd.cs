/*
 * Prints the owner of each object spec given as an argument, one line per spec, in argument order.
 * Each spec is resolved through AclSpecHelper against the current workspace's repository. The
 * owner's security id is then turned into a printable name for the server named in the extended
 * spec.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShowOwnerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            // Any option is rejected. Here only the offending option is printed, without the usage
            // text.
            if (!CheckCommandOptions.Check(cla, null, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            // At least one spec is required.
            if (cla.PeekArgument() == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Looked up once before the loop and used as the base for every spec.
            RepositoryInfo currentRep = GetCurrentRepository();
            string spec;
            while ((spec = cla.ReadArgument()) != null)
            {
                ExtendedObjSpec objSpec = AclSpecHelper.GetExtendedObjectSpec(
                    currentRep, spec, UnityOrgResolver);

                ObjectInfo objectInfo = AclSpecHelper.GetObjectInfo(currentRep, objSpec.ObjSpec);
                // An unresolvable spec stops the command with an exception. Owners already printed
                // for earlier specs stay printed, and later specs are not processed.
                if (objectInfo == null)
                    throw new CmClientException("INCORRECTSPEC", spec);

                notifier.NotifyMessage(AclSeidName.GetPrintableSeidName(objSpec.Server, objectInfo.Owner));
            }

            return 0;
        }
    }
}
