/*
 * Switch target request: an object type and a required object, which for changesets is read as a
 * number.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class SwitchTarget
    {
        [Required]
        [RegularExpression("^(changeset)|(label)|(branch)$",
            ErrorMessage = "Switch target type must be one of [changeset, label, branch]")]
        public string ObjectType { get; set; }
        [Required]
        public string Object { get; set; }

        public long GetTargetChangesetId()
        {
            long csetId;
            // Text that is not a whole number, such as main, gives -1; 42 gives 42.
            if (!long.TryParse(Object, out csetId))
                return -1;

            return csetId;
        }
    }
}
