/*
 * Splits branch-qualified URI text into a branch name and a path, and serves a workspace's pending
 * changes over HTTP. ChangesController lists changes, optionally filtered by a comma-separated
 * types query that TryGetTypesList checks before the workspace is queried. It also undoes the
 * changes named in the request body. Both actions pass the work to the injected IBaseCommandsApi
 * and turn a null result into an empty list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Exceptions;

namespace Codice.Client.Api.Controllers
{
    internal class BranchUriSplitter
    {
        internal BranchUriSplitter(string uriBranchName, string separator)
        {
            // Only the first occurrence of the separator counts, and it must be present: otherwise
            // IndexOf returns -1 and Remove(-1) throws ArgumentOutOfRangeException.
            int index = uriBranchName.IndexOf(separator);

            mBranchName = "/" + uriBranchName.Remove(index);
            // With separator "::", "team/x::src/a.cs" gives branch "/team/x" and path "src/a.cs",
            // while "::src/a.cs" leaves just "/", which becomes /main.
            if (mBranchName == "/")
                mBranchName = DEFAULT_BRANCH;

            mPath = uriBranchName.Substring(index + separator.Length);
        }

        internal string BranchName { get { return mBranchName; } }
        internal string Path
        {
            get { return mPath; }
        }

        string mBranchName;
        string mPath;

        const string DEFAULT_BRANCH = "/main";
    }


    [Route("api/v1/wkspaces/{wkName}/changes")]
    public class ChangesController : ControllerBase
    {
        protected IBaseCommandsApi mBaseCommands;

        public ChangesController(IBaseCommandsApi baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        [Route("")]
        [HttpGet]
        public ActionResult<List<Model.ApiChange>> Get(
            [FromRoute] string wkName,
            [FromQuery] string types = null)
        {
            string[] changeTypesFilter;

            // A bad type ends the request with 400 before the workspace is touched, and a missing
            // or empty types string leaves the filter null.
            if (!TryGetTypesList(types, out changeTypesFilter, out string errorMessage))
                return ExceptionsBuilder.BuildBadRequestError(
                    "{0}", errorMessage);

            return mBaseCommands.GetPendingChanges(wkName, changeTypesFilter) ??
                new List<Model.ApiChange>();
        }

        [Route("")]
        [HttpDelete]
        public Model.WorkspaceOperationResult Undo(
            [FromRoute] string wkName,
            [FromBody] Model.UndoChangesData data)
        {
            return new Model.WorkspaceOperationResult
            {
                AffectedPaths = mBaseCommands.UndoPendingChanges(wkName, data)
                    ?? new List<string>()
            };
        }

        bool TryGetTypesList(string typesStr, out string[] types, out string errorMessage)
        {
            types = null;
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(typesStr))
                return true;

            // Only the whole string is trimmed and lower-cased, so in "Added, Moved" the second
            // element keeps its leading space when it is checked.
            types = typesStr.Trim().ToLower().Split(',');

            foreach (string type in types)
            {
                if (ChangeTypesParser.IsValidField(type))
                    continue;

                errorMessage = $"Invalid change type: {type}";
                return false;
            }

            return true;
        }
    }
}
