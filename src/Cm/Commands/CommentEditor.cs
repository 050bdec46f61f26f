/*
 * Obtains a comment by writing a localized prompt to a random temp file, opening it with the
 * external program named by EDITOR, and reading the edited text back. ProcessFileContent is the
 * override that turns the edited file into the comment, dropping every line that starts with '#'.
 */
using System.IO;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;

namespace Codice.Client.Cm.Commands
{
    internal class CommentEditor : ExternalEditor
    {
        internal CommentEditor(ICmdNotifier notifier) : base(notifier)
        {
        }

        internal string CreateComment()
        {
            string commentsFile = Path.Combine(
                Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                using (StreamWriter sw = new StreamWriter(commentsFile))
                {
                    sw.Write(string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SetCommentAsEditor)));
                }

                return GetFromExternalProgram(EDITOR, commentsFile, false);
            }
            finally
            {
                // Runs in finally, so the temp file is removed even when the editor call throws.
                BaseServices.DeleteTmpFile(commentsFile);
            }
        }

        protected override string ProcessFileContent(string commentsFile)
        {
            using (StreamReader sr = new StreamReader(commentsFile))
            {
                StringBuilder comment = new StringBuilder();
                string line = sr.ReadLine();
                while (line != null)
                {
                    // Lines starting with '#' are skipped, so a file holding '# hint' and 'fix
                    // typo' yields 'fix typo' plus a newline.
                    if (!line.StartsWith("#"))
                        comment.AppendLine(line);

                    line = sr.ReadLine();
                }

                return comment.ToString();
            }
        }

        /// <summary>
        /// Public and static, and passed to GetFromExternalProgram as the name of the program to
        /// open.
        /// </summary>
        public static string EDITOR = "PLASTICEDITOR";
    }
}
