/*
 * Keeps the set of field names that --fields accepts and answers whether a given name is in it.
 * Lookups ignore case, so "size", "SIZE" and "Size" all match.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands.Fileinfo
{
    /// <summary>
    /// The field names the fileinfo command knows, as given to --fields.
    /// </summary>
    internal static class FileInfoFields
    {
        internal static bool IsKnownField(string field)
        {
            return mKnownFields.Contains(field);
        }

        /// <summary>
        /// The ordinal ignore-case comparer makes matching independent of the current culture. The
        /// set is built once per type and only read afterwards.
        /// </summary>
        static readonly HashSet<string> mKnownFields = new HashSet<string>(
            StringComparer.OrdinalIgnoreCase)
        {
            "ClientPath", "RelativePath", "ServerPath", "Size", "Hash", "Owner",
            "RevisionHeadChangeset", "RevisionChangeset", "Status", "Type", "Changelist",
            "IsLocked", "LockedBy", "LockedWk", "IsUnderXlink", "UnderXlinkTarget",
            "UnderXlinkPath", "UnderXlinkWritable", "UnderXlinkRelative", "IsXlink",
            "XlinkTarget", "XlinkName", "XlinkWritable", "XlinkRelative", "RepSpec"
        };
    }
}
