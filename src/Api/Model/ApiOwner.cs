/*
 * Turns an owner id into a display name and a group flag for API responses.
 */
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.Api.Model
{
    public class ApiOwner
    {
        public string Name { get; set; }
        public bool IsGroup { get; set; }

        public ApiOwner()
        {
            IsGroup = false;
            Name = null;
        }

        public ApiOwner(SEID owner)
        {
            IsGroup = owner != null && owner.IsGroup;
            // Any exception from the lookup falls back to the raw owner data, or to the empty
            // string when there is no owner.
            try
            {
                Name = UserInfo.Get().GetNameFromSeidOnDefaultServer(owner);
            }
            catch
            {
                Name = owner != null ? owner.Data : string.Empty;
            }
        }
    }
}
