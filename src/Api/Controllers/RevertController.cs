/*
 * Reverts a workspace path to its state in a given changeset and reports the paths touched.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Api.Attributes;
using Codice.Client.Api.Model;

namespace Codice.Client.Api.Controllers
{
    /// <summary>
    /// minlength(1) on the catch-all means an empty path never matches this route.
    /// </summary>
    [Route("api/v1/wkspaces/{wkName}/revert/{*path:minlength(1)}")]
    public class RevertController : ControllerBase
    {
        readonly IBaseCommandsApi mBaseCommands;
        public RevertController(IBaseCommandsApi baseCommands) 
        {
            mBaseCommands = baseCommands;
        }

        [Route("")]
        [HttpPut]
        [CheckForNullParameters]
        [ValidateModelState]
        public WorkspaceOperationResult Revert(
            [FromRoute] string wkName, 
            [FromRoute] string path,
            [FromBody] ApiRevert revertInfo)
        {
            // Changeset is read through .Value, so the body must carry it; a missing value throws
            // InvalidOperationException.
            List<string> affectedFiles = mBaseCommands.Revert(wkName, path, revertInfo.Changeset.Value);

            return new WorkspaceOperationResult
            {
                AffectedPaths = affectedFiles
            };
        }
    }
}
