/*
 * Revert request; Changeset is nullable so that Required can reject a missing value.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class ApiRevert
    {
        [Required]
        public long? Changeset { get; set; }
    }
}
