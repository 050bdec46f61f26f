/*
 * Sets the owner of one or more objects to a user or a group. Exactly one of --user and --group
 * must be given, followed by at least one object spec. Each spec is resolved against the current
 * repository, and the owner name is looked up on the server the spec names. That server's security
 * handler then sets the owner. Specs are handled in order, and the first unknown object or owner
 * throws, leaving earlier objects already changed.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class SetOwnerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SETOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SETOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SETOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, new string[] { "--user", "--group" }, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            string user = cla["--user"];
            string group = cla["--group"];
            // Equal null-ness means both options or neither were given. Either case, or no spec
            // left, prints usage and returns 1.
            if ((user == null) == (group == null) || cla.PeekArgument() == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            RepositoryInfo currentRep = GetCurrentRepository();
            string spec;
            while ((spec = cla.ReadArgument()) != null)
            {
                ExtendedObjSpec objSpec = AclSpecHelper.GetExtendedObjectSpec(
                    currentRep, spec, UnityOrgResolver);

                ObjectInfo objectInfo = AclSpecHelper.GetObjectInfo(currentRep, objSpec.ObjSpec);
                if (objectInfo == null)
                    throw new CmClientException("INCORRECTSPEC", spec);

                // The last argument is true exactly when the name came from --group.
                SEID owner = UserInfo.Get().GetSeidFromNameOnServer(
                    objSpec.Server, user ?? group, user == null);
                if (owner == null)
                    throw new CmException("SECURITY_USER_GROUP_UNKNOWN", user ?? group);

                CmConnection.Get().GetSecurityHandler(objSpec.Server).SetOwner(objectInfo, owner);
            }

            return 0;
        }
    }
}
