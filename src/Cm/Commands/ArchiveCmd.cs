/*
 * Implements the archive command: it collects every positional argument as a revision spec and
 * archives each one into the folder given by --file, or restores it when --restore is present. A
 * missing spec or folder, or an unknown option, prints the usage and exits with 1.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ArchiveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ARCHIVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ARCHIVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ARCHIVE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Only --restore, --file and -c are allowed.
            string[] options = { "--restore", "--file", "-c" };
            string unknownOption;
            if (!CheckCommandOptions.Check(cla, options, out unknownOption))
            {
                NotifyError(unknownOption);
                NotifyError(GetUsage(cla));
                return 1;
            }

            List<string> specs = new List<string>();
            string spec;
            // Every remaining positional argument is taken as a revision spec.
            while ((spec = cla.ReadArgument()) != null)
                specs.Add(spec);

            // The archived data needs a place outside the repository.
            string folder = cla["--file"];
            // At least one spec and a non-empty --file value are both required.
            if (specs.Count == 0 || string.IsNullOrEmpty(folder))
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            ArchiveCmdImpl impl = new ArchiveCmdImpl(this);
            // Specs are processed in the order given, all with the same folder and mode.
            foreach (string revSpec in specs)
                impl.Archive(revSpec, folder, cla["--restore"] != null);

            return 0;
        }
    }
}
