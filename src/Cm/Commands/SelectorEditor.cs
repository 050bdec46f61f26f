using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Lets the user edit the selector of a workspace in an external editor and returns the
    /// edited text.
    /// </summary>
    internal class SelectorEditor : ExternalEditor
    {
        internal SelectorEditor(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// Null when the editor is not found, fails, or the file is closed without saving.
        /// </summary>
        internal string EditSelector(WorkspaceInfo wkInfo)
        {
            string selectorFile = Path.Combine(
                Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                string selectorText = CmConnection.Get().GetSelectorHandler().
                    GetSelectorText(wkInfo);

                File.WriteAllText(selectorFile, selectorText ?? string.Empty);

                // Unlike a comment, a selector can always be edited: without the variable the
                // platform's default editor is used.
                return GetFromExternalProgram(EDITOR, selectorFile, true);
            }
            finally
            {
                BaseServices.DeleteTmpFile(selectorFile);
            }
        }

        protected override string ProcessFileContent(string selectorFile)
        {
            return File.ReadAllText(selectorFile);
        }

        public static string EDITOR = "PLASTICEDITOR";
    }
}
