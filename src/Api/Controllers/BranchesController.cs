/*
 * Serves the branch endpoints of one repository by turning the catch-all route value into a full
 * branch name and passing it, with the repository name and a shared org resolver, to the injected
 * IBaseCommandsApi. Route values arrive without a leading slash, so each handler adds one after
 * stripping any action suffix. Query and item inputs are checked before any command runs, and null
 * list results become empty lists. Content and history results get absolute links built from the
 * current request before they are returned.
 */
using Codice.Client.Api.Attributes;
using Codice.Client.Api.Model;
using Codice.Client.Common;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Codice.Client.Api.Controllers
{
    /// <summary>
    /// Branch endpoints for one repository. Branch names hold slashes, so catch-all routes with
    /// regex suffixes pick the action, and Order settles overlaps: history, then history/path, then
    /// contents, then contents/path, then the plain branch. The first "/contents/" or "/history/"
    /// ends the branch name, so the item path after it may end in any of the suffixes.
    /// </summary>
    [Route("api/v1/repos/{repName}/branches")]
    public class BranchesController : ControllerBase
    {
        /// <summary>
        /// The commands object is injected here and kept for the life of the controller; every
        /// endpoint goes through it.
        /// </summary>
        public BranchesController(
            IBaseCommandsApi baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        [HttpGet]
        [Route("")]
        public ActionResult<List<ApiBranch>> GetAllBranches(
            [FromRoute] string repName,
            [FromQuery] string q = null)
        {
            // An invalid query gets a 400 carrying the checker's message before the repository is
            // touched.
            if (!QueryChecker.IsValid(q, out var error))
            {
                return ExceptionsBuilder.BuildBadRequestError("{0}", error);
            }

            List<ApiBranch> branchList;
            // Without a query the unfiltered overload is used; with one, the query text is passed
            // through as given.
            if (q == null)
                branchList = mBaseCommands.GetAllBranches(repName, mUnityOrgResolver);
            else
                branchList = mBaseCommands.GetAllBranches(repName, q, mUnityOrgResolver);

            // A null result becomes an empty list, so the response body is always a JSON array.
            return branchList ?? new List<ApiBranch>();
        }

        /// <summary>
        /// This route has no Order, so it keeps the default. The lookahead rejects names that hold
        /// /contents/ or /history/, so main/contents/a/changesets goes to the contents handlers and
        /// not here.
        /// </summary>
        [HttpGet]
        [Route("{*branchName:regex(^(?!.*/(contents|history)/).*/changesets$)}")]
        public ActionResult<List<ApiChangeset>> GetBranchChangesets(
            [FromRoute] string repName,
            [FromRoute] string branchName,
            [FromQuery] string q = null)
        {
            // The route guarantees the /changesets suffix, so cutting that many characters leaves
            // the branch: main/task1/changesets becomes /main/task1.
            string branchSpec = "/" + branchName.Remove(
                branchName.Length - "/changesets".Length);
            // The same query check as the branch list, done after the name is trimmed.
            if (!QueryChecker.IsValid(q, out var error))
            {
                return ExceptionsBuilder.BuildBadRequestError("{0}", error);
            }

            List<ApiChangeset> branchChangesetsList =
                mBaseCommands.GetBranchChangesets(branchSpec, repName, q,
                mUnityOrgResolver);
            // Null becomes an empty list, as in GetAllBranches.
            return branchChangesetsList ?? new List<ApiChangeset>();
        }

        [HttpGet]
        [Route("{*branchName:regex(^(?!.*/(contents|history)/).*/diff$)}")]
        public List<ApiDiff> GetBranchDiff(
            [FromRoute] string repName,
            [FromRoute] string branchName)
        {
            // The trimming is the same as for changesets, so main/diff gives /main; the diff list
            // is returned as the commands object produced it.
            string branchSpec = "/" + branchName.Remove(
                branchName.Length - "/diff".Length);

            return
                mBaseCommands.GetBranchDiff(
                    branchSpec, repName, mUnityOrgResolver);
        }

        [HttpGet]
        [Route("{*branchname:regex(^.*/contents/.*$)}", Order = 3)]
        public ApiRevisionContent GetRevision(
            [FromRoute] string repName,
            [FromRoute] string branchName)
        {
            // The splitter separates the branch name from the item path that follows /contents;
            // both are passed on to DoGetRevision.
            BranchUriSplitter branchUriSplit =
                new BranchUriSplitter(branchName, "/contents");

            return DoGetRevision(repName, branchUriSplit.BranchName,
                branchUriSplit.Path, mUnityOrgResolver);
        }

        [HttpGet]
        [Route("{*branchname:regex(^(?!.*/(contents|history)/).*/contents$)}", Order = 2)]
        public ActionResult<ApiRevisionContent> GetRootRevision(
            [FromRoute] string repName,
            [FromRoute] string branchName,
            [FromQuery] string item)
        {
            // A missing or empty item means the branch root.
            if (string.IsNullOrEmpty(item))
                item = "/";

            // Relative paths are refused: ?item=src/a.cs gets 400, while ?item=/src/a.cs is
            // served.
            if (!item.StartsWith("/"))
                return ExceptionsBuilder.BuildBadRequestError(
                    "Item path must be absolute.");

            // The route puts /contents at the very end, so cutting at its last occurrence gives
            // the branch: main/task1/contents becomes /main/task1.
            return
                DoGetRevision(repName,
                    GetBranchNameRemovingSuffix(branchName, "/contents"),
                    item, mUnityOrgResolver);
        }

        [HttpGet]
        [Route("{*branchname:regex(^(?!.*/(contents|history)/).*/history$)}", Order = 0)]
        public ActionResult<List<ApiRevisionHistory>> GetRootRevisionHistory(
            [FromRoute] string repName,
            [FromRoute] string branchName,
            [FromQuery] string item)
        {
            // Same defaulting and absolute-path check as GetRootRevision.
            if (string.IsNullOrEmpty(item))
                item = "/";

            if (!item.StartsWith("/"))
                return ExceptionsBuilder.BuildBadRequestError(
                    "Item path must be absolute.");

            return DoGetRevisionHistory(repName,
                GetBranchNameRemovingSuffix(branchName, "/history"), item);
        }

        [HttpGet]
        [Route("{*branchname:regex(^((?!/contents/).)*/history/.*$)}", Order = 1)]
        public List<ApiRevisionHistory> GetRevisionHistory(
            [FromRoute] string repName,
            [FromRoute] string branchName)
        {
            // The route regex keeps /contents/ out of everything before /history/, so a contents
            // URL is never read as history.
            BranchUriSplitter branchUriSplit =
                new BranchUriSplitter(branchName, "/history");
            return DoGetRevisionHistory(repName,
                branchUriSplit.BranchName, branchUriSplit.Path);
        }

        [HttpGet]
        [Route("{*branchName:minlength(1)}", Order = 4)]
        public ApiBranch GetSingleBranch(
            [FromRoute] string repName,
            [FromRoute] string branchName)
        {
            // Names come without the leading slash: main/task1 is looked up as /main/task1.
            return GetBranchInfo("/" + branchName, repName, mUnityOrgResolver);
        }

        [HttpPost]
        [Route("")]
        [CheckForNullParameters]
        [ValidateModelState]
        public ActionResult<ApiBranch> Create(
            [FromRoute] string repName,
            [FromBody] ApiNewBranch newBranch)
        {
            // Only a changeset origin is checked here; a negative id from GetOriginChangesetId
            // gives 400 before anything is created.
            if (newBranch.OriginType == "changeset")
            {
                if (newBranch.GetOriginChangesetId() < 0)
                    return ExceptionsBuilder.BuildBadRequestError(
                        "Incorrect changeset number: {0}", newBranch.Origin);
            }

            ApiBranch apiBranch = mBaseCommands.CreateBranch(
                newBranch, repName, mUnityOrgResolver);

            // A null result from CreateBranch is reported as a server error naming the branch, the
            // origin type and value, and the repository.
            if (apiBranch != null)
                return apiBranch;

            return ExceptionsBuilder.BuildServerError(
                "Unable to create branch '{0}' from {1} {2} in repository {3}.",
                newBranch.Name, newBranch.OriginType, newBranch.Origin, repName);
        }

        [HttpPatch]
        [Route("{*branchName:minlength(1)}")]
        [CheckForNullParameters]
        [ValidateModelState]
        public ActionResult<ApiBranch> Rename(
            [FromRoute] string repName,
            [FromRoute] string branchName,
            [FromBody] ApiBranch newBranchData)
        {
            // The stored branch supplies the current full name that is compared and renamed from.
            ApiBranch apiBranch = GetBranchInfo(
                "/" + branchName, repName, mUnityOrgResolver);

            // Only the last segment may change. /main/task1 to /main/task2 keeps the parent /main
            // and passes, while /other/task2 has the parent /other and gets 400.
            if (GetBranchParent(apiBranch.Name) !=
                GetBranchParent(newBranchData.Name))
            {
                return
                    ExceptionsBuilder.BuildBadRequestError(
                    "Branch hierarchy of branch '{0}' cannot be altered ({1}).",
                    apiBranch.Name, newBranchData.Name);
            }

            ApiBranch renamedBranch = mBaseCommands.RenameBranch(
                apiBranch.Name, newBranchData.Name, repName, mUnityOrgResolver);

            // A null from RenameBranch is reported as not found.
            if (renamedBranch == null)
            {
                return ExceptionsBuilder.BuildNotFoundError(
                    "Unable to rename branch '{0}' to '{1}' in repository '{2}'",
                    apiBranch.Name, newBranchData.Name, repName);
            }

            return renamedBranch;
        }

        [HttpDelete]
        [Route("{*branchName:minlength(1)}")]
        public IActionResult Delete(
            [FromRoute] string repName,
            [FromRoute] string branchName)
        {
            // The branch is looked up by its full name first, and the returned object is what gets
            // deleted; the reply is 204 with no body.
            ApiBranch apiBranch = GetBranchInfo(
                "/" + branchName, repName, mUnityOrgResolver);
            mBaseCommands.DeleteBranch(apiBranch);
            return NoContent();
        }

        List<ApiRevisionHistory> DoGetRevisionHistory(
            string repName, string branchName, string itemPath)
        {
            // History entries come back without links, and each one is given absolute links built
            // from the current request.
            List<ApiRevisionHistory> historyList =
                mBaseCommands.GetHistoryFromBranch(
                    itemPath, branchName, repName, mUnityOrgResolver);

            foreach (ApiRevisionHistory revHistory in historyList)
            {
                revHistory.BuildUris(HttpContext.Request);
            }

            return historyList;
        }

        ApiRevisionContent DoGetRevision(
            string repName, string branchName, string itemPath, Codice.CM.Common.IUnityOrgResolver unityOrgResolver)
        {
            ApiRevisionContent apiRevContent =
                mBaseCommands.GetRevisionFromBranch(
                    itemPath, branchName, repName, unityOrgResolver);

            // Fills in blob links for the revision and, for a listed directory, for its direct
            // children.
            apiRevContent.BuildContentsUri(HttpContext.Request);
            return apiRevContent;
        }

        string GetBranchNameRemovingSuffix(string branchName, string expectedSuffix)
        {
            // Cuts at the last occurrence, which the callers' routes place at the very end of the
            // value.
            int rewriteSuffixPos = branchName.LastIndexOf(expectedSuffix);
            return "/" + branchName.Remove(rewriteSuffixPos);
        }

        string GetBranchParent(string fullBranchName)
        {
            // Null or empty names have no parent.
            if (string.IsNullOrEmpty(fullBranchName))
                return string.Empty;

            // For example, /main/task1 gives /main, while /main gives the empty string, the same
            // as a name with no slash at all.
            int parentPos = fullBranchName.LastIndexOf("/");

            if (parentPos < 0)
                return string.Empty;

            return fullBranchName.Remove(parentPos);
        }

        ApiBranch GetBranchInfo(
            string fullBranchName, string repName, Codice.CM.Common.IUnityOrgResolver unityOrgResolver)
        {
            ApiBranch apiBran = mBaseCommands.GetBranch(fullBranchName, repName, unityOrgResolver);
            return apiBran;
        }

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        protected IBaseCommandsApi mBaseCommands;
        /// <summary>
        /// Static, so the resolver is read from the connection once, when the class is first used,
        /// and is shared by all requests.
        /// </summary>
        static Codice.CM.Common.IUnityOrgResolver mUnityOrgResolver = Codice.Client.Common.CmConnection.Get().UnityOrgResolver;
    }
}
