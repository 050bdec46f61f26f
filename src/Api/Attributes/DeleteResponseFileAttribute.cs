using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using Codice.Client.BaseCommands;

namespace Codice.Client.Api.Attributes
{
    /// <summary>
    /// Deletes the temporary file behind a FileStreamResult once the response has been written.
    /// Any other result, such as a JSON error, is left alone.
    /// </summary>
    public class DeleteResponseFileAttribute : ResultFilterAttribute
    {
        public override void OnResultExecuted(ResultExecutedContext context)
        {
            FileStreamResult fileResult = context.Result as FileStreamResult;

            if (fileResult == null)
                return;

            FileStream fileStream = fileResult.FileStream as FileStream;

            if (fileStream == null)
                return;

            string filePath = fileStream.Name;

            // The result disposes the stream after writing it; disposing again is harmless and
            // also closes it when writing failed, since some platforms can't delete an open file.
            fileStream.Dispose();
            BaseServices.DeleteTmpFile(filePath);
        }
    }
}
