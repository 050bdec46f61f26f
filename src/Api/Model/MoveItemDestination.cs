/*
 * Request body for a move, holding the required destination.
 */
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class MoveItemDestination
    {
        [Required]
        public string Destination { get; set; }
    }
}
