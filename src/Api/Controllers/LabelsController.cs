/*
 * Lists, reads, creates, renames and deletes a repository's labels, and reads file content or
 * history as of a label. Every call goes to the injected IBaseCommandsApi with a static org
 * resolver. Rename and delete look the label up first, so a missing label yields a 404 before
 * anything changes. Null results from create or rename become server errors that name what was
 * involved.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Model;
using Codice.Client.Api.Attributes;
using Codice.Client.Api.Exceptions;
using Codice.CM.Common;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/repos/{repName}/labels")]
    public class LabelsController : ControllerBase
    {
        /// <summary>
        /// Resolved once for the type and shared across all requests.
        /// </summary>
        static IUnityOrgResolver mUnityOrgResolver = CmConnection.Get().UnityOrgResolver;

        protected IBaseCommandsApi mBaseCommands;

        public LabelsController(IBaseCommandsApi baseCommands) 
        {
            mBaseCommands = baseCommands;
        }

        [Route("")]
        [HttpGet]
        public ActionResult<List<Model.ApiLabel>> GetAllLabels([FromRoute] string repName,
            [FromQuery] string q = null)
        {
            // With no query the unfiltered overload is used. Only a non-empty q is checked by
            // QueryChecker, and a rejected query returns 400 with its message.
            if (string.IsNullOrEmpty(q))
                return mBaseCommands.GetAllLabels(repName, mUnityOrgResolver);

            if (!QueryChecker.IsValid(q, out string message))
                return ExceptionsBuilder.BuildBadRequestError("{0}", message);

            return mBaseCommands.GetAllLabels(repName, q, mUnityOrgResolver)
                ?? new List<ApiLabel>();
        }

        [Route("{labelName}")]
        [HttpGet]
        public ActionResult<Model.ApiLabel> Get([FromRoute] string repName,
                                                [FromRoute] string labelName)
        {
            var result = mBaseCommands.GetLabel(labelName, repName, mUnityOrgResolver);

            // A found label is returned directly; otherwise a 404 names both the label and the
            // repository.
            if (result != null)
                return result;

            return ExceptionsBuilder.BuildNotFoundError(
                            "Label '{0}' not found in repository '{1}'.", labelName, repName);
        }

        [Route("{labelName}/contents/{*path}")]
        [HttpGet]
        public Model.ApiRevisionContent GetRevision(
            [FromRoute] string repName,
            [FromRoute] string labelName,
            [FromRoute] string path)
        {
            // A leading slash is added because the catch-all segment omits it: "docs/readme.txt"
            // becomes "/docs/readme.txt".
            Model.ApiRevisionContent result = mBaseCommands.GetRevisionFromLabel(
                "/" + path, labelName, repName, mUnityOrgResolver);

            result.BuildContentsUri(HttpContext.Request);
            return result;
        }

        [Route("{labelName}/history/{*path}")]
        [HttpGet]
        public List<Model.ApiRevisionHistory> GetRevisionHistory(
            [FromRoute] string repName,
            [FromRoute] string labelName,
            [FromRoute] string path)
        {
            List<Model.ApiRevisionHistory> result = mBaseCommands.GetHistoryFromLabel(
                "/" + path, labelName, repName, mUnityOrgResolver);

            // Each history entry gets its URIs from the current request, as the content result
            // does above.
            foreach (Model.ApiRevisionHistory history in result)
                history.BuildUris(HttpContext.Request);

            return result;
        }

        [Route("")]
        [HttpPost]
        [CheckForNullParameters]
        [ValidateModelState]
        public ActionResult<Model.ApiLabel> Create(
            [FromRoute] string repName, [FromBody] ApiNewLabel label)
        {
            // label.Name and label.Changeset from the body also feed the error message if creation
            // yields null.
            Model.ApiLabel result = mBaseCommands.CreateLabel(label, repName, mUnityOrgResolver);

            if (result != null)
                return result;

            return ExceptionsBuilder.BuildServerError(
                    "Unable to create label '{0}' on changeset {1} in repository {2}.",
                    label.Name, label.Changeset, repName);
        }

        [Route("{labelName}")]
        [HttpPatch]
        [CheckForNullParameters]
        [ValidateModelState]
        public ActionResult<Model.ApiLabel> Rename(
            [FromRoute] string repName,
            [FromRoute] string labelName, [FromBody] Model.ApiLabel renamedLabel)
        {
            // Looking up the route name gives the label object that RenameLabel needs, and only
            // Name is read from the body.
            Model.ApiLabel label = mBaseCommands.GetLabel(labelName, repName, mUnityOrgResolver);

            if (label == null)
                return ExceptionsBuilder.BuildNotFoundError(
                    "Label '{0}' not found in repository '{1}'.", labelName, repName);

            Model.ApiLabel result = mBaseCommands.RenameLabel(label, renamedLabel.Name);

            if (result != null)
                return result;

            return ExceptionsBuilder.BuildServerError(
                    "Unable to rename label '{0}' to '{1}' in repository {2}.",
                    labelName, renamedLabel.Name, repName);
        }

        [Route("{labelName}")]
        [HttpDelete]
        public IActionResult Remove([FromRoute] string repName,
                              [FromRoute] string labelName)
        {
            Model.ApiLabel label = mBaseCommands.GetLabel(labelName, repName, mUnityOrgResolver);

            if (label == null)
                return ExceptionsBuilder.BuildNotFoundError(
                            "Label '{0}' not found in repository '{1}'.", labelName, repName);
            // The fetched label, not the route name, is what gets removed, and success answers 204
            // with no body.
            mBaseCommands.RemoveLabel(label);

            return NoContent();
        }
    }
}
