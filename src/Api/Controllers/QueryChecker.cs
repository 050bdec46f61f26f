/*
 * Checks a user-supplied query condition before it reaches the command layer. It returns false,
 * with a message, for the first rule the query breaks.
 */
using System;
using System.Text.RegularExpressions;

namespace Codice.Client.Api.Controllers
{
    internal static class QueryChecker
    {
        internal static bool IsValid(string query, out string message)
        {
            message = string.Empty;

            // Null or empty passes, with an empty message.
            if (String.IsNullOrEmpty(query))
                return true;

            query = query.Trim();

            if (HasInvalidQueryStart(query))
            {
                message = $"Invalid query format: {query}";
                return false;
            }

            if (IsRepositoryKeywordPresent(query))
            {
                message = "Query cannot affect the target repository";
                return false;
            }

            return true;
        }

        private static bool HasInvalidQueryStart(string query)
        {
            string lowercaseQuery = query.ToLowerInvariant();

            // This is a plain prefix test after trimming and lower-casing, so "Where owner='x'"
            // and even "findings = 1" are rejected.
            return lowercaseQuery.StartsWith("find") || lowercaseQuery.StartsWith("where");
        }

        private static bool IsRepositoryKeywordPresent(string query)
        {
            // This check ignores case and accepts any whitespace around "on".
            return Regex.IsMatch(query, @"(^|\s)on\s+repositor(y|ies)",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
