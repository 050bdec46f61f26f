/*
 * Converts an ls format string written with named fields into a positional .NET composite format
 * string by mapping each field name to a fixed argument index. For example, "{name} {size}"
 * becomes "{5} {0}" and "<size>" becomes the bare text "0". Call GetFormatString first: PrintGuid
 * looks for numeric placeholders, so it only gives a useful answer on the converted string.
 */
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands.Ls
{
    /// <summary>
    /// Formats a string containing the ls output that follows the input format
    /// </summary>

    internal class LsFormatter
    {
        /// <summary>
        /// The lookup table is filled once here; each formatter instance holds its own copy.
        /// </summary>
        internal LsFormatter()
        {
            InitPairs();
        }

        /// <summary>
        /// Only exact "{key}" and "&lt;key&gt;" tokens are rewritten, so "{size,10}" or "{size:N}"
        /// stays as it is. Because each token includes its delimiters, the short alias "co" never
        /// matches inside "{checkout}". A null or empty format returns an empty string.
        /// </summary>
        internal string GetFormatString(string format)
        {
            if (format == null || format == string.Empty)
                return string.Empty;

            string result = format;

            foreach (string key in mPairs.Keys)
            {
                result = result.Replace("{" + key + "}", "{" + mPairs[key] + "}");
                result = result.Replace("<" + key + ">", "" + mPairs[key]);
            }

            return result;
        }

        /// <summary>
        /// Expects an already converted format; it returns true when "{23" or "{24" appears
        /// anywhere in it, which also matches a longer number such as "{230}".
        /// </summary>
        internal bool PrintGuid(string format)
        {
            int guidIndex = mPairs[mGuid];
            int itemGuidIndex = mPairs[mItemGuid];

            return format.IndexOf("{" + guidIndex.ToString()) >= 0
                || format.IndexOf("{" + itemGuidIndex.ToString()) >= 0;
        }

        /// <summary>
        /// Aliases share an index: checkout/co map to 4, changeset/cset to 6, and fullpath/path to
        /// 7. Each alias must be a distinct key, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        void InitPairs()
        {
            mPairs.Add(mSize, 0);
            mPairs.Add(mDate, 1);
            mPairs.Add(mType, 2);
            mPairs.Add(mLocation, 3);
            mPairs.Add(mCheckout, 4);
            mPairs.Add(mCO, 4);
            mPairs.Add(mName, 5);
            mPairs.Add(mChangeset, 6);
            mPairs.Add(mCset, 6);
            mPairs.Add(mFullPath, 7);
            mPairs.Add(mPath, 7);
            mPairs.Add(mRepSpec, 8);
            mPairs.Add(mOwner, 9);
            mPairs.Add(mFormattedSize, 10);
            mPairs.Add(mRevId, 11);
            mPairs.Add(mParentRevId, 12);
            mPairs.Add(mItemId, 13);
            mPairs.Add(mBrId, 14);
            mPairs.Add(mRepId, 15);
            mPairs.Add(mServer, 16);
            mPairs.Add(mSymlinkTarget, 17);
            mPairs.Add(mHash, 18);
            mPairs.Add(mChmod, 19);
            mPairs.Add(mWkPath, 20);
            mPairs.Add(mBranch, 21);
            mPairs.Add(mNewLocation, 22);
            mPairs.Add(mGuid, 23);
            mPairs.Add(mItemGuid, 24);
        }

        /// <summary>
        /// Maps each lower-case field name to its positional argument index; it is filled by
        /// InitPairs in the constructor.
        /// </summary>
        Dictionary<string, int> mPairs = new Dictionary<string, int>();

        const string mSize = "size";
        const string mDate = "date";
        const string mType = "type";
        const string mLocation = "location";
        const string mCheckout = "checkout";
        const string mCO = "co";
        const string mName = "name";
        const string mChangeset = "changeset";
        const string mCset = "cset";
        const string mFullPath = "fullpath";
        const string mPath = "path";
        const string mRepSpec = "repspec";
        const string mOwner = "owner";
        const string mFormattedSize = "formattedsize";
        const string mRevId = "revid";
        const string mParentRevId = "parentrevid";
        const string mItemId = "itemid";
        const string mBrId = "brid";
        const string mRepId = "repid";
        const string mServer = "server";
        const string mSymlinkTarget = "symlinktarget";
        const string mHash = "hash";
        const string mChmod = "chmod";
        const string mWkPath = "wkpath";
        const string mBranch = "branch";
        const string mNewLocation = "newlocation";
        const string mGuid = "guid";
        const string mItemGuid = "itemguid";
    }
}
