/*
 * Exposes a repository's changesets over HTTP. It lists them, optionally narrowed by a query that
 * QueryChecker must accept, fetches one by id, reads a file's content or history as of a
 * changeset, and diffs changesets. Every action forwards to the injected IBaseCommandsApi together
 * with one static org resolver taken from the shared connection. Revision results get URIs built
 * from the current request before they are returned.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Model;
using Codice.Client.Api.Exceptions;
using Codice.CM.Common;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/repos/{repName}/changesets")]
    public class ChangesetsController : ControllerBase
    {
        /// <summary>
        /// Set once when the type is first used, then shared by every controller instance and
        /// request.
        /// </summary>
        static IUnityOrgResolver mUnityOrgResolver = CmConnection.Get().UnityOrgResolver;

        protected IBaseCommandsApi mBaseCommands;

        public ChangesetsController(IBaseCommandsApi baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        [Route("")]
        [HttpGet]
        public ActionResult<List<Model.ApiChangeset>> GetAllChangesets([FromRoute] string repName,
            [FromQuery] string q = null)
        {
            // An empty or missing q takes the unfiltered overload, and a null result from either
            // overload becomes an empty list.
            if (string.IsNullOrEmpty(q))
            {
                return mBaseCommands.GetAllChangesets(repName, mUnityOrgResolver) ??
                    new List<Model.ApiChangeset>();
            }

            if (!QueryChecker.IsValid(q, out string message))
                return ExceptionsBuilder.BuildBadRequestError("{0}", message);

            return mBaseCommands.GetAllChangesets(repName, q, mUnityOrgResolver) ??
                new List<Model.ApiChangeset>();
        }

        [Route("{changesetId:long:min(0)}")]
        [HttpGet]
        public Model.ApiChangeset Get([FromRoute] string repName, [FromRoute] long changesetId)
        {
            Model.ApiChangeset result = mBaseCommands.GetChangeset(changesetId, repName, mUnityOrgResolver);

            // A missing changeset surfaces as an exception rather than as a null body.
            if (result == null)
                throw new ChangesetNotFoundException(changesetId, repName);

            return result;
        }

        [Route("{changesetId:long:min(0)}/contents/{*path}")]
        [HttpGet]
        public Model.ApiRevisionContent GetRevision(
            [FromRoute] string repName, 
            [FromRoute] long changesetId, 
            [FromRoute] string path)
        {
            // The catch-all {*path} arrives without its leading slash, so one is prepended:
            // "src/a.cs" is looked up as "/src/a.cs".
            Model.ApiRevisionContent result = 
                mBaseCommands.GetRevisionFromChangeset("/" + path, changesetId, repName, mUnityOrgResolver);

            // URIs are built from the incoming request, which only the controller holds.
            result.BuildContentsUri(HttpContext.Request);
            return result;
        }

        [Route("{changesetId:long:min(0)}/history/{*path}")]
        [HttpGet]
        public List<Model.ApiRevisionHistory> GetRevisionHistory(
            [FromRoute] string repName,
            [FromRoute] long changesetId,
            [FromRoute] string path)
        {
            List<Model.ApiRevisionHistory> result = mBaseCommands.GetHistoryFromChangeset(
                "/" + path, changesetId, repName, mUnityOrgResolver);

            foreach (Model.ApiRevisionHistory history in result)
                history.BuildUris(HttpContext.Request);

            return result;
        }

        // Defines a REST API method for calculating the diff of a changeset against its parent
        [Route("{changesetId:long:min(1)}/diff")]
        [HttpGet]
        public List<Model.ApiDiff> GetDiff([FromRoute] string repName, [FromRoute] long changesetId)
        {
            return mBaseCommands.GetChangesetDiff(changesetId, repName, mUnityOrgResolver);
        }

        // Defines a REST API method for calculating the diff of two changesets
        [Route("{dstCsetId:long:min(1)}/diff/{srcCsetId:long:min(0)}")]
        [HttpGet]
        public List<Model.ApiDiff> GetDiff([FromRoute] string repName,
                                           [FromRoute] long dstCsetId,
                                           [FromRoute] long srcCsetId)
        {
            // The command takes the source id before the destination, the reverse of their order
            // in the route: /changesets/12/diff/10 calls it with 10, then 12.
            return mBaseCommands.GetChangesetDiff(srcCsetId, dstCsetId, repName, mUnityOrgResolver);
        }

    }
}
