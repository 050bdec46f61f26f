/*
 * Request body for partial workspace configuration: a required list of instructions, each pairing
 * a required path with a Load or Unload action.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Converters;

namespace Codice.Client.Api.Model
{
    public class ApiPartialConfigureInfo
    {
        [Required]
        public List<PartialConfiguration> Instructions { get; set; }

        public ApiPartialConfigureInfo()
        {
        }

        public class PartialConfiguration
        {
            [Required]
            public string Path { get; set; }

            /// <summary>
            /// The converter attribute marks the action to be carried as its name, Load or Unload.
            /// </summary>
            [Required]
            [JsonConverter(typeof(StringEnumConverter))]
            public PartialConfigureAction Action { get; set; }
        }
        public enum PartialConfigureAction
        {
            Load,
            Unload
        }
    }
}
