/*
 * Prints the ACL of each object spec given on the command line, in short or extended form, as XML
 * or as console text. For each spec, the server and object are resolved and the server calculates
 * the effective ACL, which is then rendered. For secured paths, --branches first turns branch
 * names into ids stored in the spec. The exit code is 1 when any spec had no server name, and
 * usage is shown when no spec was given.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    class ShowAclCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWACL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWACL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWACL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] commandOptions = new string[]
            {
                "--extended",
                "--branches",
                "--xml",
                "--encoding",
            };

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, commandOptions, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            WorkspaceInfo currentWk = GetCurrentWorkspace(false);
            RepositoryInfo currentrep = GetCurrentRepository();

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);

            int iResult = 0;
            string s;
            // A spec that returns 1 does not stop the loop, so later specs are still shown;
            // exceptions are not caught here.
            while ((s = cla.ReadArgument()) != null)
            {
                if (ShowAcl(
                        currentrep,
                        currentWk,
                        s,
                        cla["--extended"] != null,
                        cla["--branches"],
                        xmlOutputConfig,
                        UnityOrgResolver) == 1)
                {
                    iResult = 1;
                }
            }

            // This checks the total argument read count after the loop, so with no specs nothing
            // is shown and the usage error is returned.
            if (cla.ArgumentReadCount() < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return iResult;
        }

        int ShowAcl(RepositoryInfo currentRep, WorkspaceInfo currentWk,
            string s, bool bShowExtended,
            string securedPathBranches,
            Client.Commands.XmlOutputConfig xmlOutputConfig,
            IUnityOrgResolver unityOrgResolver)
        {
            ExtendedObjSpec extendedObjSpec =
                AclSpecHelper.GetExtendedObjectSpec(currentRep, s, unityOrgResolver);

            string serverName = extendedObjSpec.Server;
            ObjectSpec objSpec = extendedObjSpec.ObjSpec;

            // The comma-separated names are split, so "main,task1" becomes two names. These are
            // translated to branch ids and written into the spec before the object is looked up.
            // The branches option has no effect on other spec types.
            if (objSpec is SecuredPathSpec && securedPathBranches != null)
            {
                string[] brancheNames = securedPathBranches.Split(',');
                long[] branchIds = AclSpecHelper.TranslateBranchNamesToIds(
                    currentRep, ((SecuredPathSpec)objSpec).repSpec, brancheNames, unityOrgResolver);

                ((SecuredPathSpec)objSpec).branches = branchIds;
            }

            // A spec that resolves to no server yields 1 without any message.
            if (string.IsNullOrEmpty(serverName))
            {
                return 1;
            }

            ObjectInfo objectInfo = AclSpecHelper.GetObjectInfo(
                currentRep, objSpec);

            // An unresolvable spec throws INCORRECTSPEC with the raw argument text, which ends the
            // whole command.
            if (objectInfo == null)
                throw new CmClientException("INCORRECTSPEC", s);

            ISecurityHandler securityHandler =
                CmConnection.Get().GetSecurityHandler(serverName);

            AclInfo aclInfo;
            AclEntry[] aclEntries;
            bool bInherited;

            securityHandler.CalculateAcl(
                objectInfo, out aclInfo, out aclEntries, out bInherited);

            // The extended view renders the full inheritance tree and then returns, so the short
            // table is not built.
            if (bShowExtended)
            {
                ExtendedAclDisplayInfo extendedAclDisplayInfo =
                    new ExtendedAclDisplayInfo(GetConsolePrinter(), xmlOutputConfig);
                extendedAclDisplayInfo.CalcExtendedAclInfo(
                    aclInfo, serverName, currentWk, unityOrgResolver);

                extendedAclDisplayInfo.NotifyExtendedAcl();
                return 0;
            }

            ShortAclDisplayInfo shortAclDisplayInfo =
                new ShortAclDisplayInfo(GetConsolePrinter(), xmlOutputConfig);

            // The object's own entries are never inherited; only the recursion marks them so.
            shortAclDisplayInfo.CalcAclInfo(
                aclInfo, serverName, currentWk, false, unityOrgResolver);

            shortAclDisplayInfo.NotifyAcl();
            return 0;
        }
    }
}
