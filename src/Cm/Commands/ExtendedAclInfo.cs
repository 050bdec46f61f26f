/*
 * Data shapes for the extended ACL view: an ACL with its creator, per-user permission strings, and
 * the ACLs it inherits from, nested recursively.
 */
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands
{
    public class ExtendedAclInfo
    {
        public long AclId;
        public string CreatorObject;
        public List<UserPermissions> Users;
        /// <summary>
        /// Stays null when the ACL inherits nothing.
        /// </summary>
        public List<ExtendedAclInfo> InheritedFrom;
    }
    public class UserPermissions
    {
        public string UserName;
        public string Allowed;
        public string Denied;
        public string OverrideAllowed;
        public string OverrideDenied;
    }
}
