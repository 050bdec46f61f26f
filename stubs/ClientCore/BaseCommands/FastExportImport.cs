// Stand-in for the vendor's client library: fast-export and fast-import of repositories.
namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>Exports a repository in the fast-import stream format.</summary>
    public class FastExportCmdImpl
    {
        /// <summary>The changesets to export: from and to are changeset specs, either may be null.</summary>
        public class FastExportRange
        {
            public FastExportRange(string from, string to)
            {
                From = from;
                To = to;
            }

            public string From { get; private set; }
            public string To { get; private set; }
        }

        public FastExportCmdImpl(ICmdNotifier notifier, RepositoryInfo repInfo, bool bNoData)
        {
            mNotifier = notifier;
            RepInfo = repInfo;
            NoData = bNoData;
        }

        public RepositoryInfo RepInfo { get; private set; }

        /// <summary>Export the history only, without file contents.</summary>
        public bool NoData { get; private set; }

        public void Run(
            string exportFileName,
            string branchSeparator,
            string importMarksFile,
            string exportMarksFile,
            List<string> branchNames,
            bool bCheck,
            bool bSimple,
            FastExportRange range)
        {
            throw new NotImplementedException();
        }

        /// <summary>Prints the differences between changeset srcCset of srcBranch and dstCset of dstBranch.</summary>
        public void Diff(long srcCset, string srcBranch, long dstCset, string dstBranch)
        {
            throw new NotImplementedException();
        }

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.FastImport
{
    /// <summary>Imports a fast-import stream into a repository.</summary>
    public class FastImportCmdImpl
    {
        [Flags]
        public enum Options
        {
            None = 0,
            /// <summary>Print statistics when the import ends.</summary>
            Stats = 1 << 0
        }

        public FastImportCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public void Run(
            RepositoryInfo repInfo,
            string srcFile,
            string branchSeparator,
            string importMarksFile,
            string exportMarksFile,
            Options options,
            bool commitData = true,
            bool checkTrees = false,
            bool madeUpData = false,
            string directoryData = null,
            bool ignoreMissingChangesets = false,
            bool masterToMain = false)
        {
            throw new NotImplementedException();
        }

        readonly ICmdNotifier mNotifier;
    }
}
