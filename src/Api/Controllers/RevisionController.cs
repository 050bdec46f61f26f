/*
 * Serves repository revisions by numeric id, either as metadata with content or as a raw file
 * download. For the download, the command layer writes the revision to a local file. A null file
 * gives 400 because the revision is not a file. Otherwise the file is streamed back with a content
 * type chosen from the revision type.
 */
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Attributes;
using Codice.Client.Api.Exceptions;
using Codice.CM.Common;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/repos/{repName}")]
    public class RevisionController : ControllerBase
    {
        protected IBaseCommandsApi mBaseCommands;

        public RevisionController(IBaseCommandsApi baseCommands) 
        { 
            mBaseCommands = baseCommands;
        }

        [Route("revisions/{revId:long}")]
        [HttpGet]
        public Model.ApiRevisionContent Get([FromRoute] string repName, [FromRoute] long revId)
        {
            return mBaseCommands.GetRevision(revId, repName, mUnityOrgResolver);
        }

        [Route("revisions/{revId:long}/blob")]
        [HttpGet]
        [DeleteResponseFile]
        public IActionResult GetRevisionContents([FromRoute] string repName, [FromRoute] long revId)
        {
            string file = mBaseCommands.DownloadRevisionContentToFile(
                revId,
                repName,
                mUnityOrgResolver,
                out EnumRevisionType revisionType);

            if (file == null)
                return ExceptionsBuilder.BuildBadRequestError(
                    "Revision {0} in repository {1} does not belong to a file.", revId, repName);

            // The stream from OpenRead is handed to the file result, which ASP.NET Core disposes
            // after writing the response, and the download takes the local file's name.
            return File(System.IO.File.OpenRead(file), GetMimeType(revisionType), System.IO.Path.GetFileName(file));
        }

        static string GetMimeType(EnumRevisionType revisionType)
        {
            // If the revision type is Text file, return text/plain content-type to force the client
            // to open the file with a text editor. Otherwise, the client might offer the option to open/save
            // as other binary types.
            if (revisionType == EnumRevisionType.Txt)
                return "text/plain";

            // Every type other than Txt is sent as generic bytes.
            return "application/octet-stream";
        }

        /// <summary>
        /// Declared last, but as a static initializer it is set before the type's first use, and it
        /// is shared by all requests.
        /// </summary>
        static IUnityOrgResolver mUnityOrgResolver = CmConnection.Get().UnityOrgResolver;
    }
}
