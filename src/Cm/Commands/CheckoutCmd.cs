/*
 * Checks out the items named on the command line. Execute validates the options, builds the
 * per-item message format and the result suffix format, turns the switches into CheckoutModifiers,
 * and passes everything to Checkout. Checkout calls BaseCommandsImpl.CheckOut once for all paths,
 * prints one line per checked-out node unless output was silenced, reports each skipped item as an
 * error, and rethrows a failed trigger. A CmException from any of these steps becomes an error
 * message and exit code 1.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CheckoutCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKOUT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHECKOUT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHECKOUT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            List<string> knownOptions = new List<string>
                { "--format", "--resultformat", "--coparent",
                  "--noinfo", "--silent", "--symlink",
                  "-R", "-r", "--recursive", "--ignorefailed"};
            KnownCommandOptions.MachineReadable.Add(knownOptions);

            string errorMessage;
            if (!CheckCommandOptions.Check(
                cla, knownOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // --format, when given, replaces the localized checkout-ok text that each node line is
            // built from.
            string outputFormat = FormatString.GetInfoFormatString(
                cla["--format"],
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BaseCmd_CheckOut_Ok),
                new string[] { "message" });

            // The default "{0}" receives string.Empty in Checkout, so without --resultformat
            // nothing is appended to each line.
            string resultFormat = FormatString.GetInfoFormatString(
                cla["--resultformat"],
                "{0}",
                new string[] { "message", "code"});

            string[] itemNames = cla.GetPathsFromArguments();

            // At least one path argument is required; with none the usage text is shown and the
            // command fails.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Fills mbMachineReadable, so it has to run before bPrintInfo reads that field.
            ReadMachineReadableOptions(cla);

            // Machine-readable output suppresses the start message just as --noinfo does.
            bool bPrintInfo = !cla.ContainsOption("--noinfo") && !mbMachineReadable;
            bool bBeSilent = cla.ContainsOption("--silent");

            CheckoutModifiers options = CheckoutModifiers.None;

            if (cla["--symlink"] != null)
                options |= CheckoutModifiers.SymLink;

            if (cla["--ignorefailed"] != null)
                options |= CheckoutModifiers.IgnoreFailed;

            // A null format is what Checkout tests to leave out the per-node lines.
            if (bBeSilent)
                outputFormat = null;

            if (!bBeSilent && bPrintInfo)
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GuiCheckout_StartCheckout));

            return Checkout(
                notifier,
                itemNames,
                outputFormat,
                resultFormat,
                options);
        }

        static int Checkout(
            ICmdNotifier notifier,
            string[] itemNames,
            string outputFormat,
            string resultFormat,
            CheckoutModifiers options)
        {
            IBaseCommands baseCmd = new BaseCommandsImpl();

            try
            {
                WkCheckoutResult checkoutResult = baseCmd.CheckOut(
                    itemNames,
                    options);

                // With --silent only the per-node lines are left out.
                foreach (WorkspaceTreeNode wkNode in outputFormat == null
                    ? new List<WorkspaceTreeNode>() : checkoutResult.WkNodes)
                {
                    // With the default formats and a node named "a.txt", the message is the
                    // localized text with "a.txt" in place of {0} and the result part is "", so
                    // only the message is printed.
                    string formatedMessage = string.Format(outputFormat, wkNode.Name);
                    string formatedResult = string.Format(resultFormat, string.Empty, 0);
                    string consoleOutput = formatedMessage + formatedResult;
                    notifier.NotifyRawMessage(consoleOutput, wkNode.Name, string.Empty, 0);
                }

                // Skipped items are reported with code 1 but do not change the exit code, which
                // stays 0 unless a trigger failed or a CmException is thrown.
                foreach (ItemError skippedError in checkoutResult.SkippedErrors)
                    notifier.NotifyRawError(
                        skippedError.Error.Message, skippedError.Path, skippedError.Error.Message, 1);

                // This runs after the node lines and skipped errors have been printed; when the
                // stored exception is a CmException the catch below turns it into an error and
                // exit code 1.
                if (checkoutResult.HasTriggerFailed)
                    throw checkoutResult.AfterTriggerException;

                return 0;
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return 1;
            }
        }
    }
}
