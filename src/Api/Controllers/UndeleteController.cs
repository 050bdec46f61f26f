/*
 * Restores deleted items into a workspace from a revision spec and path in the request body, and
 * returns the affected paths.
 */
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Model;
using Codice.Client.Api.Attributes;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/wkspaces/{wkName}/undelete")]
    public class UndeleteController : ControllerBase
    {
        protected IBaseCommandsApi mBaseCommands;

        public UndeleteController(IBaseCommandsApi baseCommands) 
        { 
            mBaseCommands = baseCommands;
        }

        [Route("")]
        [HttpPost]
        [CheckForNullParameters]
        [ValidateModelState]
        public WorkspaceOperationResult Undelete(
            [FromRoute] string wkName,
            [FromBody] UndeleteData data)
        {
            return new WorkspaceOperationResult
            {
                AffectedPaths = mBaseCommands.Undelete(
                    wkName, data.RevSpec, data.Path, CmConnection.Get().UnityOrgResolver)
            };
        }
    }
}
