/*
 * Request body for creating a branch, validated through data annotations, with a helper that reads
 * Origin as a changeset number.
 */
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class ApiNewBranch
    {
        /// <summary>
        /// The name needs at least one character and may contain none of @ # / : " ? '.
        /// </summary>
        [Required]
        [RegularExpression("^[^@#/:\"?']+$",
                           ErrorMessage = "New branch names cannot contain any of these characters: @#/:\"?\'")]
        public string Name { get; set; }

        [Required]
        public string Origin { get; set; }

        /// <summary>
        /// The pattern is anchored and case-sensitive, so only the exact lowercase words pass.
        /// </summary>
        [Required]
        [RegularExpression(@"^(changeset|label|branch)$",
                           ErrorMessage = "Origin type must be one of [changeset, label, branch]")]
        public string OriginType { get; set; }

        public string Comment { get; set; }

        public bool TopLevel { get; set; }

        /// <summary>
        /// Returns -1 when Origin is not a whole number. For example, "42" gives 42, while a branch
        /// or label name gives -1.
        /// </summary>
        public long GetOriginChangesetId()
        {
            if (!long.TryParse(Origin, out long changeset))
                return -1;
            return changeset;
        }
    }
}
