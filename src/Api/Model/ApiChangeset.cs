/*
 * Represents a changeset for the API, either as an empty placeholder or built from ChangesetInfo
 * with optional branch, owner and repository data.
 */
using System;
using Codice.CM.Common;

namespace Codice.Client.Api.Model
{
    public class ApiChangeset
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string Comment { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid Guid { get; set; }

        public ApiBranch Branch { get; set; }
        public ApiOwner Owner { get; set; }
        public ApiRepository Repository { get; set; }

        public ApiChangeset()
        {
            // Id -1 marks an unset changeset, while ParentId and Branch keep their defaults of 0
            // and null.
            Id = -1;
            Comment = null;
            CreationDate = DateTime.MinValue;
            Guid = Guid.Empty;
            Owner = null;
            Repository = null;
        }

        public ApiChangeset(
            ChangesetInfo csetInfo,
            BranchInfo branchInfo,
            RepositoryInfo repInfo)
        {
            Id = csetInfo.ChangesetId;
            ParentId = csetInfo.ParentId;
            Comment = csetInfo.Comment;
            CreationDate = csetInfo.UtcTimeStamp;
            Guid = csetInfo.GUID;

            // Branch is built only when branchInfo is given, and it reuses repInfo for its own
            // Repository.
            if (branchInfo != null)
                Branch = new ApiBranch(branchInfo, repInfo);

            if (csetInfo.Owner != null)
                Owner = new ApiOwner(csetInfo.Owner);
            // Unlike Branch and Owner, Repository is built with no null check, so repInfo is
            // handed to ApiRepository as is.
            Repository = new ApiRepository(repInfo);
        }
    }
}
