/*
 * Checks that a workspace selector parses. Execute validates the options, reads the selector text
 * from the --file path or, without it, from standard input to its end, rejects any positional
 * argument, and hands the text to SelectorManager.ParseSelector. With --spec it then calls
 * PrintWorkspaceSelectorSpec, which turns the parsed selector into a workspace configuration and
 * prints its working mode, working object and repository. A return of 0 means the parse returned;
 * option or argument errors are reported and give 1, while anything the parser throws is not
 * caught here.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Specs.Generators;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.Cm.Commands
{
    internal class CheckSelectorSyntaxCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKSELECTORSYNTAX");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHECKSELECTORSYNTAX");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHECKSELECTORSYNTAX");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            List<string> knownOptions = new List<string>
                { "--file", "--spec" };
            KnownCommandOptions.MachineReadable.Add(knownOptions);

            string errorMessage;
            if (!CheckCommandOptions.Check(
                    cla, knownOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // Sets mbMachineReadable, which is later passed to PrintWorkspaceSelectorSpec, so this
            // call has to come before that one.
            ReadMachineReadableOptions(cla);

            string fileSpec;
            if (cla["--file"] != null)
            {
                fileSpec = SelectorBuilder.GetSelectorFromFile(cla["--file"]);
            }
            else
            {
                using (Stream stdin = Console.OpenStandardInput())
                using (StreamReader reader = new StreamReader(stdin))
                {
                    fileSpec = reader.ReadToEnd();
                }
            }

            // The count check runs after the selector has been read, so standard input is already
            // consumed when a stray argument makes the command fail with the usage text.
            if (cla.ArgumentReadCount() != 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceSelector selector = SelectorManager.ParseSelector(fileSpec);

            if (cla["--spec"] != null)
                PrintWorkspaceSelectorSpec(notifier, selector, mbMachineReadable, UnityOrgResolver);

            return 0;
        }

        static void PrintWorkspaceSelectorSpec(
            ICmdNotifier notifier,
            WorkspaceSelector selector,
            bool machineReadable,
            IUnityOrgResolver unityOrgResolver)
        {
            WorkspaceConfigurationCalculator confCalc =
                new WorkspaceConfigurationCalculator();

            // Must run before the getters below, which read the repository, working mode and
            // working object from what this call computed.
            confCalc.CalculateFromSelector(selector, machineReadable);
            RepositorySpec repSpec = RepositorySpecGenerator.Parse(
                false,
                confCalc.GetRepository(),
                ClientConfig.Get().GetWorkspaceServer(),
                unityOrgResolver);

            string workingMode = confCalc.GetWorkingModeCode();
            string workingModeString = WorkingModeCode.GetWorkingModeString(workingMode);
            string workingObject = confCalc.GetWorkingObject();

            // The first argument is the human text, working mode string, object and repository
            // joined as "mode object@rep"; the remaining arguments pass the raw working mode code
            // instead of its display string, followed by the object and the repository display
            // string.
            notifier.NotifyRawMessage(string.Format(
                "{0} {1}@{2}",
                workingModeString, workingObject, repSpec.ToDisplayString()),
                workingMode, workingObject, repSpec.ToDisplayString());
        }
    }
}
