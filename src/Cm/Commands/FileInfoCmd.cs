/*
 * Prints information about one or more workspace paths. It picks the fields to show from the
 * comma-separated --fields list or a fixed default list of 21 names, and rejects --format combined
 * with --xml. It reads every remaining argument as a path and requires all paths to belong to one
 * workspace. It then fetches the infos through FileInfoCmdImpl with flags derived from the format
 * and the fields, and prints them in one of three ways: the custom format, XML, or the plain
 * listing.
 */
using System.Collections.Generic;
using Codice.Client.BaseCommands.Fileinfo;
using Codice.Client.Cm.Commands.Fileinfo;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.Cm.Commands
{
    internal class FileInfoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FILEINFO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FILEINFO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FILEINFO");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
                {
                    "--format", "--fields", "--xml", "--encoding",
                    "--symlink"
                };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);
            string fileInfoFormat = cla["--format"];

            // Despite its name, this list holds field names, not files.
            List<string> filesToInspect = GetFieldsFilter(cla["--fields"]);

            // Only a null or empty list falls back to the defaults; an input such as "," yields
            // two empty names and no fallback.
            if (filesToInspect == null || filesToInspect.Count == 0)
                filesToInspect = GetDefaultFields();

            // Checked before any path is read, so the incompatible options fail even when no paths
            // were given.
            if (xmlOutputConfig != null && fileInfoFormat != null)
                throw new CmException("FORMAT_AND_XML_MODIFIERS_INCOMPATIBLE");

            List<string> paths = ReadPaths(cla);

            // ReadPaths consumes every remaining argument, so zero paths means none were given;
            // the usage text is printed and the command returns 1.
            if (paths.Count == 0)
            {
                notifier.NotifyError(DoGetUsage());
                return 1;
            }

            // Basic precondition: all the files have to be from the same
            // workspace. We cannot find the info from a file from
            // a workspace and another file from another workspace in
            // the same query
            WorkspaceInfo wkInfo = SingleWorkspaceChecker.Check(paths, "fileinfo");

            // The flags depend on both the format and the field list, so a change to either can
            // change what the implementation fetches.
            FileInfoFlags fileinfoFlags = FileInfoPrinter.GetFlagsFromOutputFormat(
                fileInfoFormat,
                filesToInspect);

            // Get file info..
            IList<FileInfo> fileInfo = new FileInfoCmdImpl(
                wkInfo,
                fileinfoFlags,
                this).GetFileInfos(paths);

            // Because --format and --xml were already rejected together, at most one of these two
            // branches applies; the plain listing runs only when neither option is set.
            if (fileInfoFormat != null)
            {
                FileInfoPrinter.PrintFormat(
                    fileInfo,
                    this,
                    fileInfoFormat);
                return 0;
            }

            if (xmlOutputConfig != null)
            {
                FileInfoPrinter.PrintXml(
                    fileInfo,
                    xmlOutputConfig,
                    filesToInspect);
                return 0;
            }

            // To screen or file in plain format
            FileInfoPrinter.Print(
                fileInfo,
                this,
                filesToInspect);
            return 0;
        }

        /// <summary>
        /// Each path is normalized as it is read. With --symlink it goes through GetSymLinkPath,
        /// otherwise through GetPath. The result keeps the argument order, including duplicates.
        /// </summary>
        static List<string> ReadPaths(CommandLineArguments cla)
        {
            bool isExpandSymbolicLinksEnabled = cla["--symlink"] != null;

            List<string> result = new List<string>();

            string path;
            while ((path = cla.ReadArgument()) != null)
            {
                path = isExpandSymbolicLinksEnabled ?
                    Platform.GetSymLinkPath(path) : Platform.GetPath(path);

                result.Add(path);
            }

            return result;
        }

        /// <summary>
        /// Returns null for a null or empty input; otherwise splits on commas and trims each piece,
        /// so "Size, Hash ,Owner" becomes Size, Hash and Owner.
        /// </summary>
        static List<string> GetFieldsFilter(string fields)
        {
            if (string.IsNullOrEmpty(fields))
                return null;

            List<string> fieldList = new List<string>(fields.Split(','));

            for (int i = 0; i < fieldList.Count; i++)
            {
                fieldList[i] = fieldList[i].Trim();
            }

            return fieldList;
        }

        /// <summary>
        /// A new list is built on each call, so the caller gets its own copy to keep.
        /// </summary>
        static List<string> GetDefaultFields()
        {
            return new List<string>() {
                "ClientPath",
                "RelativePath",
                "ServerPath",
                "Size",
                "Hash",
                "Owner",
                "RevisionChangeset",
                "Status",
                "Type",
                "Changelist",
                "IsUnderXlink",
                "UnderXlinkTarget",
                "UnderXlinkPath",
                "UnderXlinkWritable",
                "UnderXlinkRelative",
                "IsXlink",
                "XlinkTarget",
                "XlinkName",
                "XlinkWritable",
                "XlinkRelative",
                "RepSpec"
            };
        }
    }
}
