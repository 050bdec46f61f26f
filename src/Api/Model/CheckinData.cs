/*
 * Checkin request: paths, a comment and an optional recurse flag.
 */
namespace Codice.Client.Api.Model
{
    public class CheckinData
    {
        public string[] Paths { get; set; }
        public string Comment { get; set; }
        public bool? Recurse { get; set; }
    }
}
