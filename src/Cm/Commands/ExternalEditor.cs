/*
 * Base class for commands that let the user edit a file in an external program.
 * GetFromExternalProgram takes the editor from an environment variable, or from a platform default
 * when returnDefault is true, and runs it on the file. Only when the file's last-write time has
 * changed does it pass the path to the subclass's ProcessFileContent. It returns null when no
 * editor is found, when the file is unchanged, or when launching or processing throws.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    internal abstract class ExternalEditor
    {
        protected ExternalEditor(ICmdNotifier notifier)
        {
            mCmdNotifier = notifier;
        }

        protected abstract string ProcessFileContent(string path);

        protected string GetFromExternalProgram(
            string variable, string path, bool returnDefault)
        {
            string ret = null;

            // The timestamp is read before the editor starts, so closing the editor without saving
            // leaves the result null.
            DateTime orgTime = File.GetLastWriteTime(path);
            string externalProgram = GetEditor(variable, returnDefault);

            if (string.IsNullOrEmpty(externalProgram))
                return ret;

            try
            {
                // The path is made absolute and wrapped in quotes, so a path containing spaces
                // reaches the editor as a single argument.
                ProcessExecutor.Execute(
                    externalProgram,
                    "\"" + Path.GetFullPath(path) + "\"",
                    true,
                    true);

                if (File.GetLastWriteTime(path) != orgTime)
                    ret = ProcessFileContent(path);
            }
            catch
            {
                // Any exception, including one thrown by ProcessFileContent, is reported with the
                // editor-not-found message, and ret stays null.
                mCmdNotifier.NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.EXT_EDITOR_NOT_FOUND), externalProgram));
            }

            return ret;
        }

        /// <summary>
        /// Returns the variable's value when it is non-empty. Otherwise, with returnDefault false,
        /// it returns that null or empty value, which makes the caller stop; with returnDefault
        /// true it returns notepad.exe on Windows and vi elsewhere.
        /// </summary>
        string GetEditor(string variable, bool returnDefault)
        {
            string editor = Environment.GetEnvironmentVariable(variable);
            if (!string.IsNullOrEmpty(editor))
                return editor;

            if (!returnDefault)
                return editor;

            if (PlatformIdentifier.IsWindows())
                return WIN_DEFAULT_EDITOR;

            return UNIX_DEFAULT_EDITOR;
        }

        protected ICmdNotifier mCmdNotifier;

        protected const string WIN_DEFAULT_EDITOR = "notepad.exe";
        protected const string UNIX_DEFAULT_EDITOR = "vi";
    }
}
