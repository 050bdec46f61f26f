/*
 * Response model for one merge source: MergeType holds the name of the merge change type, and
 * SourceChangeset holds the changeset the merge comes from.
 */
using Newtonsoft.Json;

namespace Codice.Client.Api.Model
{
    public class ApiMerge
    {
        public string MergeType { get; set; }
        public ApiChangeset SourceChangeset { get; set; }

        public ApiMerge() { }
        public ApiMerge(Codice.CM.Common.MergeChangeType type, ApiChangeset sourceChangeset)
        {
            MergeType = type.ToString();
            SourceChangeset = sourceChangeset;
        }
    };
}
