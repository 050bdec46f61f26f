/*
 * Defines the request body for creating a label and the API form of an existing label. The API
 * form is built from a MarkerInfo with optional branch, owner and repository.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Codice.CM.Common;

namespace Codice.Client.Api.Model
{
    public class ApiNewLabel
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Changeset is nullable so that [Required] rejects a body that omits it, which a plain
        /// long defaulting to 0 would not. The custom validator also runs on the value.
        /// </summary>
        [Required]
        [CustomValidation(typeof(FieldValidator), "ValidateGreaterOrEqualToZero")]
        public long? Changeset { get; set; }
        public string Comment { get; set; }
        public bool ApplyToXlinks { get; set; }
    }

    public class ApiLabel
    {
        [Required]
        public string Name { get; set; }
        public long Id { get; set; }
        public long Changeset { get; set; }
        public string Comment { get; set; }
        public DateTime CreationDate { get; set; }

        public ApiBranch Branch { get; set; }
        public ApiOwner Owner { get; set; }
        public ApiRepository Repository { get; set; }

        /// <summary>
        /// Ids start at the INVALID_ID constants and CreationDate at DateTime.MinValue to mark an
        /// empty label.
        /// </summary>
        public ApiLabel()
        {
            Name = null;
            Id = MarkerInfo.INVALID_ID;
            Changeset = ChangesetInfo.INVALID_ID;
            Branch = null;
            Comment = null;
            CreationDate = DateTime.MinValue;
            Repository = null;
            Owner = null;
        }

        public ApiLabel(
            MarkerInfo label,
            BranchInfo branchInfo,
            RepositoryInfo repInfo)
        {
            Name = label.Name;
            Id = label.Id;
            Changeset = label.Changeset;
            
            // Branch is built only when branchInfo is given, and Owner only when the label has
            // one. Repository is built with no null check on repInfo.
            if (branchInfo != null)
                Branch = new ApiBranch(branchInfo, repInfo);

            Comment = label.Comment;
            CreationDate = label.UtcTimeStamp;
            Repository = new ApiRepository(repInfo);

            if (label.Owner != null)
                Owner = new ApiOwner(label.Owner);
        }
    }
}
