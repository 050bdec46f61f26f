/*
 * Result of a workspace operation, listing the affected paths.
 */
using System.Collections.Generic;

namespace Codice.Client.Api.Model
{
    public class WorkspaceOperationResult
    {
        public List<string> AffectedPaths { get; set; }
    }
}
