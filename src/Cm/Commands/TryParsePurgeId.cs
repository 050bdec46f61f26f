/*
 * Parses a purge id with Guid.TryParse, leaving value as Guid.Empty on failure.
 */
using System;

namespace Codice.Client.Cm.Commands
{
    internal static class TryParsePurgeId
    {
        internal static bool TryParse(string str, out Guid value)
        {
            return Guid.TryParse(str, out value);
        }
    }
}
