/*
 * Sets permissions on objects, or makes objects inherit another object's ACL, in the current
 * repository context. A non-null -inherit value selects the inheritance path; otherwise every
 * positional argument is treated as an object spec whose permissions are changed. Secured path
 * specs go to SecuredPathCmd and all other specs go to AclCmdImpl; both receive an AclParams built
 * from the same command-line arguments. The LABEL_ACL_SET message is printed once, after all
 * objects have been processed.
 */
using System;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Cm.Commands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    class AclCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] commandOptions = new string[]
                                          {
                                              "-user", "--user",
                                              "-group", "--group",
                                              "-allowed",
                                              "-denied",
                                              "-cut", "-cutncpy",
                                              "-inherit", "--branches",
                                              "--delete",
                                              "-overrideallowed",
                                              "-overridedenied"
                                          };

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, commandOptions, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            string inheritObjStart = cla["-inherit"];

            if (inheritObjStart == null)
            {
                return ChangePermission(notifier, cla, UnityOrgResolver);
            }
            else
            {
                return InheritFromObjSpec(notifier, cla, inheritObjStart, UnityOrgResolver);
            }
        }

        /// <summary>
        /// The -inherit spec is resolved only once, into a server and an object. Every remaining
        /// positional argument is then set to inherit from that object on that spec's server. With
        /// no positional arguments nothing changes, but the success label is still printed and 0 is
        /// returned.
        /// </summary>
        static int InheritFromObjSpec(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            string inheritanceobj,
            IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo currentrep = GetCurrentRepository();

            ExtendedObjSpec extendedInheritanceObjSpec =
                AclSpecHelper.GetExtendedObjectSpec(currentrep, inheritanceobj, unityOrgResolver);

            ObjectInfo inheritanceObj = AclSpecHelper.GetObjectInfo(
                currentrep, extendedInheritanceObjSpec.ObjSpec);

            AclCmdImpl cmdImpl = new AclCmdImpl(notifier);
            string s;
            while ((s = cla.ReadArgument()) != null)
            {
                ObjectInfo objectFrom = AclSpecHelper.GetObjectInfo(
                    currentrep, s, unityOrgResolver);

                cmdImpl.InheritFrom(
                    extendedInheritanceObjSpec.Server,
                    objectFrom,
                    inheritanceObj);
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LABEL_ACL_SET));
            return 0;
        }

        int ChangePermission(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            // The count is taken before the loop so the check below counts only object specs read
            // by this method, not arguments consumed earlier.
            int initialReadCount = cla.ArgumentReadCount();
            string s;
            RepositoryInfo currentRep = GetCurrentRepository();
            while ((s = cla.ReadArgument()) != null)
            {
                // The call context is reset to the default user before each object spec is
                // resolved.
                CmConnection.Get().InitCallContextWithDefaultUser();

                ExtendedObjSpec objSpec = AclSpecHelper.GetExtendedObjectSpec(
                    currentRep, s, unityOrgResolver);

                // The type of the resolved spec, not any option, decides which path runs. For
                // example, --branches is only checked and used when the spec is a secured path.
                if (objSpec.ObjSpec is SecuredPathSpec)
                {
                    ExecuteSecuredPathCommand(
                        notifier, cla, currentRep, s,
                        objSpec.ObjSpec as SecuredPathSpec, objSpec.Server, unityOrgResolver);
                }
                else
                {
                    ExecuteAclCommand(notifier, cla, currentRep, objSpec);
                }
            }

            // This is reached only after the loop has run, so when no object spec is given nothing
            // has been changed by the time the usage error is printed and 1 is returned.
            int bReadParams = cla.ArgumentReadCount() - initialReadCount;
            if (bReadParams < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LABEL_ACL_SET));
            return 0;
        }

        static void ExecuteSecuredPathCommand(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            RepositoryInfo defaultRepInfo,
            string rawSecuredPathSpec,
            SecuredPathSpec spec,
            string server,
            IUnityOrgResolver unityOrgResolver)
        {
            // A trailing comma, as in "main,task1,", throws ERROR_ACL_WRONG_BRANCHES_ARG before
            // anything is sent; a null or empty value passes.
            CheckCorrectBranchesArg(cla["--branches"]);

            AclParams aclParams = new AclParams(notifier, cla);

            SecuredPathCmd securedPathCmd = new SecuredPathCmd(
                notifier,
                defaultRepInfo,
                rawSecuredPathSpec,
                spec,
                server,
                aclParams,
                unityOrgResolver
            );

            securedPathCmd.Execute();
        }

        static void CheckCorrectBranchesArg(string branchesArg)
        {
            if (string.IsNullOrEmpty(branchesArg))
                return;

            if (branchesArg.EndsWith(","))
            {
                throw new
                    CmClientException("ERROR_ACL_WRONG_BRANCHES_ARG");
            }
        }

        static void ExecuteAclCommand(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            RepositoryInfo defaultRepInfo,
            ExtendedObjSpec objSpec)
        {
            // A fresh AclParams and AclCmdImpl are built for every object, each from the same
            // command-line arguments.
            AclParams aclParams = new AclParams(notifier, cla);

            AclCmdImpl cmdImpl = new AclCmdImpl(notifier);

            var objInfo = AclSpecHelper.GetObjectInfo(defaultRepInfo, objSpec.ObjSpec);

            cmdImpl.SetPermissionsToObject(objInfo, objSpec.Server, aclParams);
        }
    }
}
