/*
 * Request body naming the merge source, read from the required JSON field sourceSpec.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Codice.Client.Api.Model
{
    public class ApiMergeRequest
    {
        [Required]
        [JsonProperty("sourceSpec")] public string SourceSpec { get; set; }
    }
}
