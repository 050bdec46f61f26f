/*
 * Writes a zip bundle of the client configuration folder. Execute requires the word "bundle" and
 * takes an optional output file, support.zip in the current directory by default. Every file under
 * the config folder is added under its relative path, except files in the servers subfolder and
 * the output file itself. It then reports how many files went in. The exit code is 1 for option or
 * usage errors.
 */
using System.IO;
using System.IO.Compression;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class SupportCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SUPPORT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SUPPORT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SUPPORT");
        }

        /// <summary>
        /// "bundle [&lt;file&gt;]": a zip of the client's configuration and log files (the config
        /// folder without the stand-in server's state).
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            if (cla.ReadArgument() != "bundle")
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            // Made a full path so it can be compared with the enumerated paths below; e.g.
            // "out.zip" run from /home/x becomes /home/x/out.zip.
            string file = Path.GetFullPath(cla.ReadArgument() ?? "support.zip");
            string folder = ConfigFileLocation.GetConfigFolder();
            int count = 0;

            // Create mode opens the file with FileMode.CreateNew, so an existing file at that path
            // makes this throw rather than be overwritten.
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string name = Path.GetRelativePath(folder, path);
                    // The self-check matters when the output file lies inside the config folder.
                    // The prefix test includes the platform separator, so files inside a "servers"
                    // folder are skipped but a top-level file named "servers" is kept.
                    if (name.StartsWith("servers" + Path.DirectorySeparatorChar) || path == file)
                        continue;

                    zip.CreateEntryFromFile(path, name);
                    count++;
                }
            }

            NotifyMessage(BaseCommandsLocalization.GetString("SUPPORT_BUNDLE_CREATED", count, file));
            return 0;
        }
    }
}
