/*
 * One entry of an item's history on a branch, built from a history revision, its branch and the
 * repository name. It is later given absolute links to the revision, changeset, branch and
 * repository through BuildUris.
 */
using Codice.CM.Common;
using Microsoft.AspNetCore.Http;
using System;

namespace Codice.Client.Api.Model
{
    public class ApiRevisionHistory
    {
        public long RevisionId { get; set; }
        public string Type { get; set; }
        public ApiOwner Owner { get; set; }
        public DateTime CreationDate { get; set; }
        public string Comment { get; set; }
        public string RevisionLink { get; set; }
        public long ChangesetId { get; set; }
        public string ChangesetLink { get; set; }
        public string BranchName { get; set; }
        public string BranchLink { get; set; }
        public string RepositoryName { get; set; }
        public string RepositoryLink { get; set; }

        public ApiRevisionHistory() { }

        public ApiRevisionHistory(
            HistoryRevision revision,
            HistoryBranch branch,
            string repName)
        {
            RevisionId = revision.Id;
            // Uses the same readable type names as ApiRevision, so text and binary stay apart
            // here.
            Type = ApiRevision.GetReadableRevisionType(revision.Type);
            CreationDate = revision.UtcTimeStamp;
            Comment = revision.Comment;
            Owner = new ApiOwner(revision.Owner);
            ChangesetId = revision.ChangeSet;
            BranchName = branch.Name;
            RepositoryName = repName;
        }

        // This function depends on the controller HttpContext.
        public void BuildUris(HttpRequest request)
        {
            // Without a repository name, all the links stay null.
            if (string.IsNullOrEmpty(RepositoryName))
                return;

            // For example, repository code, revision 7 and changeset 3 give
            // {scheme}://{host}/api/v1/repos/code, then .../revisions/7 and .../changesets/3.
            RepositoryLink =
                $"{request.Scheme}://{request.Host}";
            RepositoryLink = string.Format("{0}/api/v1/repos/{1}",
                RepositoryLink, RepositoryName);
            RevisionLink = string.Format("{0}/revisions/{1}",
                RepositoryLink, RevisionId);
            ChangesetLink = string.Format("{0}/changesets/{1}",
                RepositoryLink, ChangesetId);
            // No slash is added before the branch name, so /main/task1 yields
            // .../branches/main/task1.
            BranchLink = string.Format("{0}/branches{1}",
                RepositoryLink, BranchName);
        }
    }
}
