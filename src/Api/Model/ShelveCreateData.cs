/*
 * Shelve request with a comment and paths, read from the JSON fields comment and paths.
 */
using Newtonsoft.Json;

namespace Codice.Client.Api.Model
{
    public class ShelveCreateData
    {
        [JsonProperty("comment")] public string Comment { get; set; }
        [JsonProperty("paths")] public string[] Paths { get; set; }
    }
}
