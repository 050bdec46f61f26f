/*
 * Rewrites a user format that names fields as {id} and {guid} into a composite format with {0} and
 * {1}, so the caller can pass the ID and GUID by position; <id> and <guid> become the bare digits
 * 0 and 1. For example, "{id}-<guid>" becomes "{0}-1".
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Cm.Commands
{
    internal class CodeReviewFormatter
    {
        internal CodeReviewFormatter()
        {
            mFields.Add("id", 0);
            mFields.Add("guid", 1);
        }

        internal string GetFormatString(string formatString)
        {
            if (string.IsNullOrEmpty(formatString))
                return string.Empty;

            string result = formatString;

            foreach (string key in mFields.Keys)
            {
                result = result.Replace("{" + key + "}", "{" + mFields[key].ToString() + "}");
                result = result.Replace("<" + key + ">", mFields[key].ToString());
            }

            return result;
        }

        internal bool IsGuidUsed(string formatString)
        {
            // Expects a string already converted by GetFormatString, since only "{1" is searched
            // for; an unconverted "{guid}" would give false.
            return formatString.IndexOf("{" + mFields["guid"].ToString()) >= 0;
        }

        Dictionary<string, int> mFields = new Dictionary<string, int>();
    }
}
