/*
 * Creates a patch between one or two specs with an external diff tool, or applies a patch file to
 * the current workspace with an external patch tool. Execute picks the mode from the presence of
 * --apply. Both paths first resolve the tool through GetExecutable, where --tool overrides any
 * lookup. Creating diffs the specs with TreeDiffer and hands the changeset ids and repository to
 * CreatePatchCmdImpl. The patch is written to --output, or to a temporary file that is echoed to
 * standard output and then deleted. Applying reads the patch path and delegates to
 * ApplyPatchCmdImpl against the workspace root.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class PatchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription() {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PATCH");
        }

        protected override string DoGetUsage() {
            return CmHelpLocalization.GetString("CMD_USAGE_PATCH");
        }

        protected override string DoGetHelp() {
            return CmHelpLocalization.GetString("CMD_HELP_PATCH");
        }

        public override int Execute(CommandLineArguments cla) {
            ICmdNotifier notifier = this;

            // Only the presence of --apply matters here and its value is not used; the patch file
            // comes from the next positional argument in ApplyPatch.
            if (cla["--apply"] == null)
                return CreatePatch(notifier, cla, GetCurrentWorkspace(false), UnityOrgResolver);
            return ApplyPatch(notifier, cla);
        }

        int CreatePatch(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            WorkspaceInfo currentWkInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            string diffExecutable = GetExecutable(cla, "diff");

            // Empty only when --tool was not given and the Windows PATH search found nothing,
            // since other platforms get the bare name back; the command then fails with 1 before
            // any argument is consumed.
            if (string.IsNullOrEmpty(diffExecutable)) {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiffExecutableNotFound));
                return 1;
            }

            // The first positional argument is the source spec and the optional second is the
            // destination; an ArgumentReadCount of zero means not even a source was given.
            string sourceSpec = cla.ReadArgument();
            string destinationSpec = cla.ReadArgument();
            string outputFile = cla["--output"];

            if (cla.ArgumentReadCount() == 0) {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            CreatePatchCmdImpl createPatchCmd = new CreatePatchCmdImpl(notifier);

            TreeDiffer differ = new TreeDiffer(
                GetCurrentRepository(),
                currentWkInfo,
                new TreeDiffer.Flags(),
                notifier);

            // A single spec goes through DiffOneSpec and a second spec switches to DiffTwoSpecs;
            // either yields the source and destination changeset ids plus the repository info used
            // by CreatePatch.
            TreeDiffer.Result diffResult = string.IsNullOrEmpty(destinationSpec) ?
                differ.DiffOneSpec(sourceSpec, unityOrgResolver) :
                differ.DiffTwoSpecs(sourceSpec, destinationSpec, unityOrgResolver);

            // A null diff result surfaces as an exception naming the source spec rather than as an
            // exit code.
            if (diffResult == null)
                throw new CmException("CMD_ITEM_DOES_NOT_EXIST", sourceSpec);

            // Without --output the patch goes to a temporary file so it can be streamed to the
            // console afterwards.
            bool bCreateTmp = string.IsNullOrEmpty(outputFile);
            if (bCreateTmp)
                outputFile = BaseServices.GetTmpFilePath();

            try
            {
                IBaseCommands baseCommands = new BaseCommandsImpl();
                baseCommands.SetNotifier(notifier);

                createPatchCmd.CreatePatch(
                    baseCommands,
                    diffExecutable,
                    diffResult.SrcCsetId,
                    diffResult.DstCsetId,
                    diffResult.RepInfo,
                    outputFile);

                if (bCreateTmp)
                    PrintToStdOut(outputFile);
            }
            finally
            {
                // Runs even when CreatePatch or printing throws, so the temporary file is removed
                // on every path; a user-given --output file is kept.
                if (bCreateTmp)
                    BaseServices.DeleteFile(outputFile);
            }

            return 0;
        }

        int ApplyPatch(ICmdNotifier notifier, CommandLineArguments cla)
        {
            // Uses the same --tool override as creation, so in this mode --tool names the patch
            // program.
            string patchExecutable = GetExecutable(cla, "patch");

            if (string.IsNullOrEmpty(patchExecutable)) {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PatchExecutableNotFound));
                return 1;
            }

            string patchPath = cla.ReadArgument();

            // A missing patch path leaves ArgumentReadCount below 1 and prints usage with exit
            // code 1.
            if (cla.ArgumentReadCount() < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);

            ApplyPatchCmdImpl applyPatchCmd = new ApplyPatchCmdImpl(notifier);

            // The patch is applied against the workspace ClientPath, and the exit code from
            // ApplyPatchCmdImpl is returned unchanged.
            return applyPatchCmd.ApplyPatch(patchPath, patchExecutable, wkInfo.ClientPath);
        }

        static string GetExecutable(
            CommandLineArguments cla,
            string execName)
        {
            // --tool wins on every platform. Outside Windows the bare name such as "diff" is
            // returned unchanged; on Windows "diff.exe" or "patch.exe" is searched for in the PATH
            // variable.
            if (!string.IsNullOrEmpty(cla[TOOL_ARG]))
                return cla[TOOL_ARG];

            if (!PlatformIdentifier.IsWindows())
                return execName;

            return FindExecutable.LocateInPathEnvironentVariable(
                string.Format("{0}.exe", execName));
        }

        static void PrintToStdOut(string outputFile)
        {
            // Copies the file in blocks of BUFFER_LENGTH chars (256 * 1024 = 262,144), so a large
            // patch is never held in memory whole; each write uses the count from ReadBlock, so a
            // short final block writes only what was read.
            char[] buffer = new char[BUFFER_LENGTH];

            using (StreamReader sr = new StreamReader(outputFile))
            {
                while (!sr.EndOfStream)
                {
                    int bytesRead = sr.ReadBlock(buffer, 0, BUFFER_LENGTH);
                    Console.Out.Write(buffer, 0, bytesRead);
                }
            }
        }

        const int BUFFER_LENGTH = 256 * 1024;
        const string TOOL_ARG = "--tool";
    }
}
