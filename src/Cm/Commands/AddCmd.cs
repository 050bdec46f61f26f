/*
 * Implements the add command: it validates the options, collects every path argument, builds an
 * AddOptions from the flags and passes the paths to AddCmdImpl, which reports through the same
 * notifier. Output uses two format strings, one for added items and one for errors, and --silent
 * drops the info one. After the add, errors skipped under --ignorefailed are listed, and a failed
 * trigger is rethrown.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class AddCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_ADD");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_ADD");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_ADD");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
            {
                "--format",
                "--errorformat",
                "--coparent",
                "-R",
                "-r",
                "--recursive",
                "--noinfo",
                "--silent",
                "--addprivateparents",
                "--parents",
                "--filetypesfile",
                "--ignorefailed",
                "--skipcontentcheck"
            };

            string error;
            if (!CheckCommandOptions.Check(cla, validOptions, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // The info format accepts the message and code placeholders and falls back to the
            // localized added-item message when --format is absent.
            string infoString = FormatString.GetInfoFormatString(
                cla["--format"],
                Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.Name.AddedItemInfoMsg),
                new string[] { "message", "code" });

            // No default text is given for errors; --errorformat may use the item and message
            // placeholders.
            string errorString = FormatString.GetInfoFormatString(
                cla["--errorformat"],
                null,
                new string[] { "item", "message" });

            List<string> inputPaths = new List<string>();
            string path;

            while ((path = cla.ReadArgument()) != null)
            {
                inputPaths.Add(path);
            }

            // All path arguments are read before this check, so zero means no path was given at
            // all.
            if (cla.ArgumentReadCount()== 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            bool showInfo = cla["--noinfo"] == null;

            bool bSilent = cla["--silent"] != null; //Silent overrides --format option so it is null
            if (bSilent)
            {
                infoString = null;
            }

            // The calculating-changes notice is printed only when neither --silent nor --noinfo is
            // present.
            if (!bSilent && showInfo)
                notifier.NotifyMessage(Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.Name.CalculatingChangesMsg));

            string fileTypesFile = GetFileTypesFile(cla);

            // The path has already been made absolute; a missing file ends Execute with a
            // CmClientException before anything is added.
            if (!string.IsNullOrEmpty(fileTypesFile)
                && !File.Exists(fileTypesFile))
            {
                throw new CmClientException(
                    "FILE_TYPES_FILE_NOT_FOUND",
                    new object[] { fileTypesFile });
            }

            AddOptions options = new AddOptions();

            // This is set regardless of whether --addprivateparents or --parents was given.
            options.AddPrivateParents = true;

            options.CheckoutParent = cla["--coparent"] != null;
            options.NeedCheckPlatformPath = true;

            options.Recurse = cla.IsRecursive();
            options.FileTypesFile = fileTypesFile;
            options.IgnoreFailed = cla["--ignorefailed"] != null;
            options.SkipFileTypeContentCheck = cla["--skipcontentcheck"] != null;

            options.SearchForPrivatePaths = true;

            // SkipIgnored is on only when at least one argument was a wildcard pattern.
            options.SkipIgnored = cla.GetWildCardArguments().Count > 0;

            AddCmdImpl cmdImpl = new AddCmdImpl(notifier);
            cmdImpl.SetFormatStrings(infoString, errorString);

            IList origSelection;
            WkAddResult addResult = cmdImpl.Add(inputPaths.ToArray(), options, out origSelection);

            // A null result ends the command with 1 and nothing more is printed here.
            if (addResult == null)
            {
                return 1;
            }

            if (options.IgnoreFailed && addResult.SkippedErrors.Count > 0)
            {
                NotifyIgnoredErrors(notifier, addResult.SkippedErrors);
            }

            // The trigger exception is rethrown only after the ignored errors have been listed, so
            // those messages appear first.
            if (addResult.HasTriggerFailed)
            {
                throw addResult.AfterTriggerException;
            }

            // Errors skipped under --ignorefailed do not change the exit code.
            return 0;
        }

        /// <summary>
        /// Formats the localized ignoring-error message with each error's path and exception
        /// message, sending one notifier error per item.
        /// </summary>
        static void NotifyIgnoredErrors(ICmdNotifier notifier, List<ItemError> errors)
        {
            string ignoredErrorMsg = Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.Name.IgnoringErrorAdding);

            foreach(ItemError error in errors)
            {
                string showError = string.Format(ignoredErrorMsg, error.Path, error.Error.Message);
                notifier.NotifyError(showError);
            }
        }

        /// <summary>
        /// Relative paths are made absolute against the process's current directory. Null or empty
        /// is returned unchanged, so the caller can tell that no file was requested.
        /// </summary>
        static string GetFileTypesFile(CommandLineArguments cla)
        {
            string fileTypesFile = cla["--filetypesfile"];
            if (!string.IsNullOrEmpty(fileTypesFile))
            {
                return Path.GetFullPath(fileTypesFile);
            }

            return fileTypesFile;
        }
    }
}
