/*
 * HTTP content that streams a file and deletes that file when the content is disposed.
 */
using System.IO;
using System.Net.Http;

using Codice.Client.BaseCommands;

namespace Codice.Client.Api.Responses
{
    public class TempFileStreamContent : StreamContent
    {
        public TempFileStreamContent(string filePath) : base(File.OpenRead(filePath))
        {
            mFilePath = filePath;
        }

        protected override void Dispose(bool disposing)
        {
            // The stream is disposed first so the file is closed before it is deleted.
            base.Dispose(disposing);
            BaseServices.DeleteTmpFile(mFilePath);
        }

        string mFilePath;
    }
}
