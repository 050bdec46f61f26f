/*
 * Writes one revision's content to a new temporary file through IBaseCommands and returns that
 * file's path; a null revision yields null and creates no file.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Api
{
    public class ContentDownloader
    {
        public ContentDownloader(IBaseCommands baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        internal string DownloadRevisionContentToFile(
            RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return null;

            // Nothing in this method deletes the file; that is left to whoever receives the path.
            string result = BaseServices.GetTmpFilePath();

            mBaseCommands.GetRevision(repSpec, result, revInfo);

            return result;
        }

        IBaseCommands mBaseCommands;
    }
}
