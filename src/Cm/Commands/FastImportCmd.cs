/*
 * Imports a data file into a repository. It validates the options, reads the destination
 * repository spec and then the source file, and checks that the file exists and that --madeupdata
 * and --directorydata are not both given. It then resolves the repository, creating it with the
 * FastImport type when the lookup fails or returns null, and calls FastImportCmdImpl.Run with
 * values taken from the options. The branch separator falls back to FastExportCmd's default, so
 * exports and imports that use the default match. Each rejection before Run prints the usage text
 * or an error and returns 1.
 */
using Codice.Client.BaseCommands.FastImport;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class FastImportCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription() { return CmHelpLocalization.GetString("CMD_DESCRIPTION_FASTIMPORT"); }

        protected override string DoGetUsage() { return CmHelpLocalization.GetString("CMD_USAGE_FASTIMPORT"); }

        protected override string DoGetHelp() { return CmHelpLocalization.GetString("CMD_HELP_FASTIMPORT"); }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
                {
                    "--stats", "--import-marks", "--export-marks", "--nodata", "--checktrees",
                    "--madeupdata", "--directorydata", "--ignoremissingchangesets", "--branchseparator",
                    "--mastertomain"
                };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }
            
            var impl = new FastImportCmdImpl(notifier);

            FastImportCmdImpl.Options options = FastImportCmdImpl.Options.None;
            // Stats is the only flag built here; without --stats the value stays None.
            if (cla["--stats"] != null)
                options = FastImportCmdImpl.Options.Stats;

            // Positional order matters: the destination repository comes first, then the source
            // file.
            string dstrep = cla.ReadArgument();
            string srcfile = cla.ReadArgument();

            if (dstrep == null || srcfile == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if (!System.IO.File.Exists(srcfile))
            {
                notifier.NotifyError(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                        Codice.Client.BaseCommands.BaseCommandsLocalization.Name.DATA_FILE_MISSING, srcfile));
                return 1;
            }
            
            // The two data options exclude each other; giving both prints the usage text and
            // returns 1.
            if (cla["--madeupdata"] != null && cla["--directorydata"] != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            var specGenerator = new SpecGenerator();

            RepositorySpec repSpec = specGenerator.GenRepositorySpec(
                false, dstrep, UnityOrgResolver);

            if (repSpec == null)
                specGenerator.ExceptIncorrectSpec(dstrep);

            RepositoryInfo repInfo = null;

            // A failed lookup does not stop the command; repInfo stays null, and the repository is
            // created just below.
            try
            {
                repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            }
            catch (System.Exception ex)
            {
                CmException ce = ex as CmException;
                // REP_NOT_FOUND is the expected case before creation, so it is shown as a normal
                // message naming the repository; any other exception is shown as an error, and
                // creation is still attempted.
                if (ce != null && ce.KeyMessage == "REP_NOT_FOUND")
                {
                    notifier.NotifyMessage(
                        Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                            Codice.Client.BaseCommands.BaseCommandsLocalization.Name.IMPORT_REP_NOT_FOUND, repSpec.Name));
                }
                else
                {
                    notifier.NotifyError(ex.Message);
                }
            }

            // Covers both a lookup that threw and one that returned null.
            if (repInfo == null)
                repInfo = new Client.BaseCommands.RepositoryCmdImpl(notifier).CreateRepository(
                    repSpec, RepositoryType.FastImport);

            string branchSeparator = cla["--branchseparator"];
            if (string.IsNullOrEmpty(branchSeparator))
                branchSeparator = FastExportCmd.DEFAULT_BRANCH_SEPARATOR;

            // commitData is the inverse of --nodata. directoryData receives the option's value
            // string rather than a presence flag, so it is null when --directorydata is absent.
            impl.Run(
                repInfo, 
                srcfile,
                branchSeparator,
                cla["--import-marks"],
                cla["--export-marks"],
                options,
                commitData: cla["--nodata"] == null,
                checkTrees: cla["--checktrees"] != null,
                madeUpData: cla["--madeupdata"] != null,
                directoryData: cla["--directorydata"],
                ignoreMissingChangesets: cla["--ignoremissingchangesets"] != null,
                masterToMain: cla["--mastertomain"] != null);
            return 0;
        }
    }
}
