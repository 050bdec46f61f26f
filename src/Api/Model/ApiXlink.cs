/*
 * Xlink target: the changeset GUID and optional id, with the target repository name and server.
 */
using Codice.CM.Common;
using System;

namespace Codice.Client.Api.Model
{
    public class ApiXlink
    {
        public Guid ChangesetGuid { get; set; }
        public long? ChangesetId { get; set; }
        public string Repository { get; set; }
        public string Server { get; set; }
    }
}
