/*
 * Turns a server AclInfo and its chain of inherited ACLs into an ExtendedAclInfo tree, then writes
 * that tree as XML or as indented console text. CalcExtendedAclInfo must run before
 * NotifyExtendedAcl, because only it sets the tree that NotifyExtendedAcl outputs. Permission bit
 * masks become space-separated name strings, and empty masks leave their field null.
 */
using System.Collections.Generic;
using System.Text;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    class ExtendedAclDisplayInfo
    {
        ExtendedAclInfo mExtendedAclInfo;
        Client.Commands.XmlOutputConfig mXmlOutputConfig;
        IConsolePrinter mConsolePrinter;
        public ExtendedAclDisplayInfo(
            IConsolePrinter consolePrinter,
            Client.Commands.XmlOutputConfig xmlOutputConfig)
        {
            mXmlOutputConfig = xmlOutputConfig;
            mConsolePrinter = consolePrinter;
        }
        /// <summary>
        /// XML output takes precedence over the console. With neither an XML config nor a printer,
        /// nothing is written. The text tree starts with an indent of 2.
        /// </summary>
        public void NotifyExtendedAcl()
        {
            if (mXmlOutputConfig != null)
            {
                XmlOutputSerializer.Serialize(
                    mXmlOutputConfig,
                    mExtendedAclInfo);
                return;
            }

            if (mConsolePrinter == null)
                return;

            mConsolePrinter.WriteLine(GetAclInfoEntryString(mExtendedAclInfo, 2));
        }
        /// <summary>
        /// Each inherited AclInfo becomes a child through a recursive call. Each of those calls
        /// also assigns mExtendedAclInfo, but the root call assigns it last, so the stored tree is
        /// always the root.
        /// </summary>
        public ExtendedAclInfo CalcExtendedAclInfo(AclInfo info, string server, WorkspaceInfo wkInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            ExtendedAclInfo extendedAclInfo = new ExtendedAclInfo();
            extendedAclInfo.AclId = info.AclId;
            extendedAclInfo.CreatorObject =
                specGenerator.GetSpecFromObjectInfo(server, info.CreatorObject, wkInfo, unityOrgResolver);

            extendedAclInfo.Users = new List<UserPermissions>();
            if (info.Entries != null && info.Entries.Length != 0)
            {
                foreach (AclEntry entry in info.Entries)
                {
                    extendedAclInfo.Users.Add(CalcAclEntry(server, entry));
                }
            }

            // InheritedFrom stays null when there is no inheritance, and the text renderer tests
            // for null to leave out the Inherited section.
            if (info.Inheritance == null || info.Inheritance.Length == 0)
            {
                mExtendedAclInfo = extendedAclInfo;
                return extendedAclInfo;
            }

            extendedAclInfo.InheritedFrom = new List<ExtendedAclInfo>();
            foreach (AclInfo inheritedInfo in info.Inheritance)
            {
                extendedAclInfo.InheritedFrom.Add(
                    CalcExtendedAclInfo(inheritedInfo, server, wkInfo, unityOrgResolver));
            }

            mExtendedAclInfo = extendedAclInfo;
            return extendedAclInfo;
        }

        /// <summary>
        /// Each of the four masks is converted to names only when it is non-zero. Otherwise the
        /// field stays null and GetPermissionsString prints nothing for that category.
        /// </summary>
        UserPermissions CalcAclEntry(string server, AclEntry entry)
        {
            UserPermissions userPermissions = new UserPermissions();
            userPermissions.UserName = AclSeidName.GetPrintableSeidName(server, entry.Seid);

            if (entry.Perm.Granted != 0)
            {
                userPermissions.Allowed = GetString(
                    ClientPermissions.GetPermissionNames(entry.Perm.Granted));
            }

            if (entry.Perm.Denied != 0)
            {
                userPermissions.Denied = GetString(
                    ClientPermissions.GetPermissionNames(entry.Perm.Denied));
            }

            if (entry.Perm.OverrideGranted != 0)
            {
                userPermissions.OverrideAllowed = GetString(
                    ClientPermissions.GetPermissionNames(entry.Perm.OverrideGranted));
            }

            if (entry.Perm.OverrideDenied != 0)
            {
                userPermissions.OverrideDenied = GetString(
                    ClientPermissions.GetPermissionNames(entry.Perm.OverrideDenied));
            }

            return userPermissions;
        }

        /// <summary>
        /// Padding an empty or one-space string to the indent width produces the indentation. With
        /// indent 2, the ACL line starts after 2 spaces and its Creator, Entries and Inherited
        /// lines after 4. Inherited ACLs recurse with 4 + 2, so their ACL line starts after 6
        /// spaces.
        /// </summary>
        string GetAclInfoEntryString(ExtendedAclInfo extendedAclInfo, int indent)
        {
            StringBuilder result = new StringBuilder();

            string formatStr = "{0,-" + indent.ToString() + "}";

            result.Append(string.Format(formatStr + "ACL: {1}\n", "", extendedAclInfo.AclId));

            indent += 2;

            formatStr = "{0,-" + indent.ToString() + "}";

            result.AppendFormat(formatStr + "Creator {1}\n", " ", extendedAclInfo.CreatorObject);

            if (extendedAclInfo.Users.Count > 0)
            {
                result.Append(string.Format(formatStr + "Entries\n", " "));
                foreach (UserPermissions entry in extendedAclInfo.Users)
                {
                    result.Append(
                        GetUserPermissionsString(entry, formatStr));
                }
            }

            if (extendedAclInfo.InheritedFrom == null)
            {
                return result.ToString();
            }

            result.Append(string.Format(formatStr + "Inherited\n", " "));
            foreach (ExtendedAclInfo entry in extendedAclInfo.InheritedFrom)
            {
                result.Append(
                    GetAclInfoEntryString(
                        entry, indent + 2));
            }

            return result.ToString();
        }

        string GetUserPermissionsString(UserPermissions userPermissions, string indentStr)
        {
            StringBuilder result = new StringBuilder();

            // indentStr is a padded {0} field filled with two spaces, and the literal spaces after
            // it push each level further in. With "{0,-4}", user names start after 5 spaces,
            // category labels after 7 and permission names after 8.
            result.Append(string.Format(indentStr + " {1}:\n", "  ", userPermissions.UserName));

            result.Append(
                GetPermissionsString(
                    userPermissions.Allowed, "Allowed", indentStr));

            result.Append(
                GetPermissionsString(
                    userPermissions.Denied, "Denied", indentStr));

            result.Append(
                GetPermissionsString(
                    userPermissions.OverrideAllowed, "Override Allowed", indentStr));

            result.Append(
                GetPermissionsString(
                    userPermissions.OverrideDenied, "Override Denied", indentStr));

            return result.ToString();
        }

        string GetPermissionsString(string permissions, string category, string indentStr)
        {
            if (string.IsNullOrEmpty(permissions))
                return string.Empty;

            return
                string.Format(indentStr + "   {1}:\n", "  ", category)
                + string.Format(indentStr + "    {1}\n", "  ", permissions);
        }

        /// <summary>
        /// Null or empty names are skipped and the rest are joined by single spaces, so ["read",
        /// "", "write"] gives "read write". An empty list gives an empty string.
        /// </summary>
        string GetString(List<string> list)
        {
            if (list.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (string item in list)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                sb.Append(item).Append(" ");
            }

            return sb.ToString().Trim();
        }
    }
}
