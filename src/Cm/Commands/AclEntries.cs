/*
 * Groups flat permission rows by user for XML output. AclEntries takes PermissionEntry objects,
 * buckets them by user in a dictionary, and copies the buckets into its public List.
 */
using System.Collections;
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands
{
    public class AclEntries
    {
        public long AclId;
        public List<PermissionList> List;

        Dictionary<string, PermissionList> mList;

        /// <summary>
        /// The parameterless constructor leaves List and the private dictionary null.
        /// </summary>
        public AclEntries() { }

        /// <summary>
        /// Every element of list must be a PermissionEntry, because the foreach casts each one. For
        /// example, two rows for "alice" and one for "bob" produce two PermissionList objects
        /// holding two rows and one row.
        /// </summary>
        public AclEntries(long aclId, ICollection list)
        {
            AclId = aclId;

            mList = new Dictionary<string, PermissionList>();

            foreach (PermissionEntry entry in list)
            {
                if (!mList.ContainsKey(entry.User))
                {
                    mList[entry.User] = new PermissionList();
                    mList[entry.User].UserName = entry.User;
                }

                mList[entry.User].Permissions.Add(entry);
            }

            List = new List<PermissionList>();
            foreach (PermissionList entry in mList.Values)
            {
                List.Add(entry);
            }
        }
    }

    public class PermissionList
    {
        public string UserName;
        public List<PermissionEntry> Permissions = new List<PermissionEntry>();
    }

    public class PermissionEntry
    {
        public string Permission;
        public bool Allowed;
        public bool Denied;
        public string InheritedFrom;

        /// <summary>
        /// This property if just for internal use. It's not in the XML output!
        /// </summary>
        internal string User;

        public PermissionEntry() { }

        public PermissionEntry(string user, string permission, bool granted,
            bool denied, bool inherited, string inheritedFrom)
        {
            User = user;
            Permission = permission;
            Allowed = granted;
            Denied = denied;

            if (inherited)
            {
                InheritedFrom = inheritedFrom;
            }
            else
            {
                // A non-inherited row gets "--" and ignores inheritedFrom. The ACL table prints
                // this value, and it is also part of its de-duplication key.
                InheritedFrom = "--";
            }
        }
    }
}
