/*
 * Carries a branch as an API object. It is either an empty placeholder with invalid ids or a copy
 * of a BranchInfo plus optional repository info, with owner and repository wrapped in their own
 * API types when present.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Codice.CM.Common;

namespace Codice.Client.Api.Model
{
    public class ApiBranch
    {
        [Required]
        public string Name { get; set; }

        public long Id { get; set; }
        public long ParentId { get; set; }
        public long LastChangeset { get; set; }
        public string Comment { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid Guid { get; set; }

        public ApiOwner Owner { get; set; }
        public ApiRepository Repository { get; set; }

        /// <summary>
        /// Id, ParentId and LastChangeset start at ChangesetInfo.INVALID_ID rather than 0, so an
        /// unset branch is not mistaken for a real id. CreationDate keeps DateTime's default.
        /// </summary>
        public ApiBranch()
        {
            Name = null;
            Id = ChangesetInfo.INVALID_ID;
            ParentId = ChangesetInfo.INVALID_ID;
            LastChangeset = ChangesetInfo.INVALID_ID;
            Guid = Guid.Empty;
            Comment = null;
            Owner = null;
            Repository = null;
        }

        /// <summary>
        /// branchInfo must not be null, but Owner and Repository stay null when branchInfo.Owner or
        /// repInfo is null. CreationDate takes the UTC timestamp.
        /// </summary>
        public ApiBranch(
            BranchInfo branchInfo,
            RepositoryInfo repInfo)
        {
            Name = branchInfo.BranchName;
            Id = branchInfo.BranchId;
            ParentId = branchInfo.ParentBranch;
            Guid = branchInfo.GUID;
            LastChangeset = branchInfo.Changeset;
            Comment = branchInfo.Comment;
            CreationDate = branchInfo.UtcTimeStamp;
            if (branchInfo.Owner != null)
                Owner = new ApiOwner(branchInfo.Owner);
            if (repInfo != null)
                Repository = new ApiRepository(repInfo);
        }
    }
}
