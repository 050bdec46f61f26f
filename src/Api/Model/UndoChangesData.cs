/*
 * Request body carrying an array of paths whose changes are to be undone.
 */
namespace Codice.Client.Api.Model
{
    public class UndoChangesData
    {
        public string[] Paths { get; set; }
    }
}
