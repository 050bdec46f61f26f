/*
 * Flattens an object's ACL and all inherited ACLs into one table with one row per user, permission
 * and source. That table is then printed with aligned columns or serialized as XML through
 * AclEntries. CalcAclInfo must run before NotifyAcl: the first call stores the ACL whose id is
 * shown, and recursion over the inheritance chain fills the shared table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    class ShortAclDisplayInfo
    {
        AclInfo mAclInfo;
        Client.Commands.XmlOutputConfig mXmlOutputConfig;
        IConsolePrinter mConsolePrinter;
        /// <summary>
        /// Keys are user + permission + source concatenated, so rows come out sorted by that
        /// combined string. Repeated rows collapse into a single entry.
        /// </summary>
        SortedList mTable = new SortedList();
        public ShortAclDisplayInfo(
            IConsolePrinter consolePrinter,
            Client.Commands.XmlOutputConfig xmlOutputConfig)
        {
            mXmlOutputConfig = xmlOutputConfig;
            mConsolePrinter = consolePrinter;
        }
        public void CalcAclInfo(AclInfo info, string server, WorkspaceInfo wkInfo, bool isInherited,
            IUnityOrgResolver unityOrgResolver)
        {
            // The first call is the object's own ACL, whose id is shown.
            if (mAclInfo == null)
                mAclInfo = info;

            SpecGenerator specGenerator = new SpecGenerator();

            if (info.Entries != null && info.Entries.Length != 0)
            {
                // The creator object's spec is computed once per ACL that has entries, and it
                // labels the source of each inherited row.
                string specFromObjectInfo = specGenerator.GetSpecFromObjectInfo(
                    server, info.CreatorObject, wkInfo, unityOrgResolver);

                // The order of the four calls matters because Add overwrites both flags on a key
                // that already exists. Override masks add rows with neither flag set; then granted
                // sets Allowed and denied sets Denied. A permission that is both granted and
                // denied ends with Denied true and Allowed false. A permission that appears only
                // in override masks shows empty Allowed and Denied columns.
                foreach (AclEntry entry in info.Entries)
                {
                    CalcPermissions(
                        server, entry, entry.Perm.OverrideGranted,
                        false, false, isInherited, specFromObjectInfo);

                    CalcPermissions(
                        server, entry, entry.Perm.OverrideDenied,
                        false, false, isInherited, specFromObjectInfo);

                    CalcPermissions(
                        server, entry, entry.Perm.Granted,
                        true, false, isInherited, specFromObjectInfo);

                    CalcPermissions(
                        server, entry, entry.Perm.Denied,
                        false, true, isInherited, specFromObjectInfo);
                }
            }

            // Inherited ACLs recurse with isInherited true, so their rows carry the creator spec
            // as the source instead of "--".
            if (info.Inheritance != null && info.Inheritance.Length != 0)
            {
                foreach (AclInfo inheritedInfo in info.Inheritance)
                {
                    CalcAclInfo(inheritedInfo, server, wkInfo, true, unityOrgResolver);
                }
            }
        }
        public void NotifyAcl()
        {
            if (mXmlOutputConfig != null)
            {
                AclEntries aclEntries = new AclEntries(
                    mAclInfo.AclId, mTable.Values);

                XmlOutputSerializer.Serialize(
                    mXmlOutputConfig,
                    aclEntries);
                return;
            }

            if (mConsolePrinter == null)
                return;

            StringBuilder result = new StringBuilder();

            result.AppendLine(string.Format("ACL: {0}", mAclInfo.AclId));

            // The user column is never narrower than its localized heading, so an empty table
            // still lines up under the headings.
            int maximumUserLength = Math.Max(GetMaximumPermissionEntryUserLength(
                mTable.Values), BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CLEARTEXT_USER).Length);

            // User column is padded to the longest user name, or its heading, plus 2; the other
            // columns have fixed widths.
            string formatString = "{0,-" + (maximumUserLength + 2).ToString() + "}"
                + "{1,-19}{2,-9}{3,-8}{4,-15}\n";

            result.Append(
                string.Format(
                    formatString,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_USER),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_PERMISSION),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_ALLOWED),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_DENIED),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_FROM)));

            foreach (PermissionEntry entry in mTable.Values)
            {
                GetEntryString(formatString, result, entry);
            }

            mConsolePrinter.WriteLine(result.ToString());
        }

        void CalcPermissions(
            string server,
            AclEntry entry,
            Permissions permissions,
            bool bGranted,
            bool bDenied,
            bool isInherited,
            string inheritedFrom)
        {
            List<string> permissionNames = ClientPermissions.GetPermissionNames(permissions);
            foreach (string permission in permissionNames)
            {
                PermissionEntry permissionEntry = new PermissionEntry(
                    AclSeidName.GetPrintableSeidName(server, entry.Seid),
                    permission,
                    bGranted,
                    bDenied,
                    isInherited,
                    inheritedFrom);

                Add(permissionEntry);
            }
        }

        /// <summary>
        /// An existing key keeps its first entry object and takes only the new flags, so the later
        /// call decides the row's Allowed and Denied values.
        /// </summary>
        void Add(PermissionEntry entry)
        {
            string strKey = entry.User + entry.Permission + entry.InheritedFrom;
            if (mTable[strKey] == null)
            {
                mTable.Add(strKey, entry);
            }
            else
            {
                ((PermissionEntry)mTable[strKey]).Denied = entry.Denied;
                ((PermissionEntry)mTable[strKey]).Allowed = entry.Allowed;
            }
        }
        /// <summary>
        /// Allowed is checked before Denied, so at most one of the two columns shows the localized
        /// yes text.
        /// </summary>
        static void GetEntryString(string formatString, StringBuilder result, PermissionEntry entry)
        {
            if (entry.Allowed)
            {
                result.Append(
                    string.Format(formatString,
                        entry.User,
                        entry.Permission,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_SI),
                        "",
                        entry.InheritedFrom));
            }
            else if (entry.Denied)
            {
                result.Append(
                    string.Format(formatString,
                        entry.User,
                        entry.Permission,
                        "",
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CLEARTEXT_SI),
                        entry.InheritedFrom));
            }
            else
            {
                result.Append(
                    string.Format(formatString,
                        entry.User,
                        entry.Permission,
                        "",
                        "",
                        entry.InheritedFrom));
            }
        }

        /// <summary>
        /// Returns 0 for an empty collection, and the heading length then sets the width.
        /// </summary>
        static int GetMaximumPermissionEntryUserLength(ICollection permissionEntries)
        {
            int iMaxLen = 0;

            foreach (PermissionEntry entry in permissionEntries)
            {
                iMaxLen = Math.Max(iMaxLen, entry.User.Length);
            }
            return iMaxLen;
        }
    }
}
