/*
 * Sets, or with --delete removes, the permissions of a secured path: a path of a repository,
 * optionally limited to some branches. The repository comes from the spec or else the default one,
 * and the branch list comes from the ACL parameters. Setting reuses an existing secured path or
 * creates one, and then AclCmdImpl applies the permissions to it.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Acl
{
    /// <summary>
    /// Sets the permissions of a secured path (a path of a repository, optionally restricted to
    /// some branches), creating it the first time it is given; with --delete it is removed.
    /// </summary>
    internal class SecuredPathCmd
    {
        internal SecuredPathCmd(
            ICmdNotifier notifier,
            RepositoryInfo defaultRepInfo,
            string rawSecuredPathSpec,
            SecuredPathSpec spec,
            string server,
            AclParams aclParams,
            IUnityOrgResolver unityOrgResolver)
        {
            mNotifier = notifier;
            mDefaultRepInfo = defaultRepInfo;
            mRawSecuredPathSpec = rawSecuredPathSpec;
            mSpec = spec;
            mServer = server;
            mAclParams = aclParams;
            mUnityOrgResolver = unityOrgResolver;
        }

        /// <summary>
        /// The repository named in the spec wins; otherwise the default one is used, and if neither
        /// exists the raw spec is reported in a CmException.
        /// </summary>
        internal void Execute()
        {
            ISecurityHandler securityHandler =
                CmConnection.Get().GetSecurityHandler(mServer);

            RepositoryInfo repInfo = mSpec.repSpec != null ?
                new BaseCommandsImpl().GetRepositoryInfo(mSpec.repSpec.ToString(), mUnityOrgResolver) :
                mDefaultRepInfo;

            if (repInfo == null)
                throw new CmException("ISNOT_WK", mRawSecuredPathSpec);

            string[] branches = GetBranches(mAclParams.Branches);

            // Deletion goes straight to the handler without first checking that the secured path
            // exists.
            if (mAclParams.Delete)
            {
                securityHandler.DeleteSecuredPath(repInfo, mSpec.Path, branches);
                return;
            }

            // Get-or-create: the lookup uses the same repository, path and branches that a new
            // secured path would be created with.
            ObjectInfo securedPath = securityHandler.GetSecuredPath(
                repInfo, mSpec.Path, branches);

            if (securedPath == null)
            {
                securedPath = securityHandler.CreateSecuredPath(
                    repInfo, mSpec.Path, branches);
            }

            // Permissions are applied in the same way to a secured path that existed before and to
            // one just created.
            new AclCmdImpl(mNotifier).SetPermissionsToObject(securedPath, mServer, mAclParams);
        }

        /// <summary>
        /// The --branches value is a comma-separated list of branch names; none means every
        /// branch.
        /// </summary>
        static string[] GetBranches(string branchesArg)
        {
            // Null or empty yields an empty array; otherwise "main,task1" gives ["main", "task1"],
            // while spaces after commas stay part of the names.
            if (string.IsNullOrEmpty(branchesArg))
                return new string[0];

            return branchesArg.Split(',');
        }

        readonly ICmdNotifier mNotifier;
        readonly RepositoryInfo mDefaultRepInfo;
        readonly string mRawSecuredPathSpec;
        readonly SecuredPathSpec mSpec;
        readonly string mServer;
        readonly AclParams mAclParams;
        readonly IUnityOrgResolver mUnityOrgResolver;
    }
}
