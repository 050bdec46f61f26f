/*
 * Four flags carried by an add request, each defaulting to false.
 */
namespace Codice.Client.Api.Model
{
    public class AddRequestOptions
    {
        public bool Recurse { get; set; }
        public bool AddPrivateParents { get; set; }
        public bool CheckoutParent { get; set; }
        public bool IgnoreFailed { get; set; }
    }
}
