/*
 * Parses the options of a fast-export run. It resolves the repository from the first positional
 * argument and builds a FastExportCmdImpl for it, honouring --nodata. It then either calls Run,
 * writing to the second positional argument or fast-export.dat, or, when --diff is given, calls
 * Diff with four values parsed from that option. Missing or empty --branch and --branchseparator
 * values fall back to no branch filter and "-".
 */
using Codice.Client.BaseCommands.FastExport;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class FastExportCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Internal so that FastImportCmd falls back to the same separator; an export and an import
        /// that both use the default therefore agree.
        /// </summary>
        internal const string DEFAULT_BRANCH_SEPARATOR = "-";

        const string DEFAULT_EXPORT_FILE_NAME = "fast-export.dat";

        protected override string DoGetDescription() { return CmHelpLocalization.GetString("CMD_DESCRIPTION_FASTEXPORT"); }

        protected override string DoGetUsage() { return CmHelpLocalization.GetString("CMD_USAGE_FASTEXPORT"); }

        protected override string DoGetHelp() { return CmHelpLocalization.GetString("CMD_HELP_FASTEXPORT"); }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
                {
                    "--check", "--nodata", "--diff", "--simple", "--from", "--to", "--branch",
                    "--export-marks", "--import-marks", "--branchseparator"
                };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string specification = cla.ReadArgument();
            SpecGenerator specGenerator = new SpecGenerator();

            RepositorySpec repSpec = specGenerator.GenRepositorySpec(
                false, specification, UnityOrgResolver);

            if (repSpec == null)
                specGenerator.ExceptIncorrectSpec(specification);

            var repInfo = new SpecResolver().GetRepInfo(repSpec);

            var impl = new FastExportCmdImpl(this, repInfo, cla["--nodata"] != null);

            // Filled from --branch (space-separated names); empty means no branch filter.
            var branchesName = new System.Collections.Generic.List<string>();
            // For example, --branch "main  dev" yields main and dev; RemoveEmptyEntries drops the
            // empty piece left by the double space.
            if (!string.IsNullOrEmpty(cla["--branch"]))
                branchesName.AddRange(cla["--branch"].Split(
                    new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries));

            // Read after the repository spec, so the export file must be the second positional
            // argument.
            string exportFileName = cla.ReadArgument();
            if (string.IsNullOrEmpty(exportFileName))
                exportFileName = DEFAULT_EXPORT_FILE_NAME;

            string branchSeparator = cla["--branchseparator"];
            if (string.IsNullOrEmpty(branchSeparator))
                branchSeparator = DEFAULT_BRANCH_SEPARATOR;

            // Without --diff, --from and --to are packed into a FastExportRange, and the --check
            // and --simple options become booleans by presence alone.
            if (cla["--diff"] == null)
            {
                impl.Run(
                    exportFileName, branchSeparator, cla["--import-marks"], cla["--export-marks"],
                    branchesName, cla["--check"] != null, cla["--simple"] != null,
                    new FastExportCmdImpl.FastExportRange(cla["--from"], cla["--to"])
                    );
            }
            else
            {
                // --diff must hold exactly four space-separated tokens: number, text, number,
                // text. For example, "12 a 15 b" gives Diff(12, "a", 15, "b"). Split here keeps
                // empty entries, so a double space shifts the positions. Fewer than four tokens
                // throws IndexOutOfRangeException, and a non-numeric first or third token throws
                // FormatException.
                string[] parts = cla["--diff"].Split(' ');
                impl.Diff(long.Parse(parts[0]), parts[1], long.Parse(parts[2]), parts[3]);
            }

            return 0;
        }
    }
}
