/*
 * Result of applying a shelveset, listing its conflicts as strings.
 */
using System.Collections.Generic;

namespace Codice.Client.Api.Model
{
    public class ApplyShelvesetOperationResult
    {
        public List<string> Conflicts { get; set; }
    }
}
