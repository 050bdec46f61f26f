/*
 * Request body for creating a workspace: Name and Path must be present, and Repository may be left
 * out.
 */
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class ApiNewWorkspace
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Path { get; set; }

        public string Repository { get; set; }

        public ApiNewWorkspace()
        {
            Name = null;
            Path = null;
            Repository = null;
            
        }
    }
}
