/*
 * Wraps a single revision in a one-item list so the list-based RevisionFormatter can format it
 * with the requested fields for the given repository; a new formatter is made on each call.
 */
using System.Collections;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace Codice.Client.Api
{
    internal class RevisionFormatterFactory : IRevisionFormatterFactory
    {
        public RevisionFormatter GetRevisionFormatter(
            RepositoryInfo repInfo,
            RevisionInfo revInfo,
            string[] fields)
        {
            ArrayList revisions = new ArrayList();
            revisions.Add(revInfo);

            return new RevisionFormatter(
                repInfo, null, revisions, fields, null);
        }
    }
}
