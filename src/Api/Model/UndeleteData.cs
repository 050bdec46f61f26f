/*
 * Undelete request: a required revision spec and a required path, read from the JSON fields
 * revSpec and path.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class UndeleteData
    {
        [Required]
        [JsonProperty("revSpec")] public string RevSpec { get; set; }
        [Required]
        [JsonProperty("path")] public string Path { get; set; }
    }
}
