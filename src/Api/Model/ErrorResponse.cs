/*
 * Error payload with a message and a numeric code.
 */
namespace Codice.Client.Api.Model
{
    public class ErrorResponse
    {
        public string Message { get; set; }
        public int Code { get; set; }
    }
}
