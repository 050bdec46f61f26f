// Stand-in for the vendor's client library: file information rows, download results, update report lines, and path resolution.
namespace Codice.Client.BaseCommands.Fileinfo
{
    using Codice.CM.Common;

    /// <summary>What "fileinfo" tells about one workspace item.</summary>
    public class FileInfo
    {
        public string ClientPath { get; set; }
        public string RelativePath { get; set; }
        public string ServerPath { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public string Owner { get; set; }
        public long RevisionHeadChangeset { get; set; } = -1;
        public long RevisionChangeset { get; set; } = -1;
        public string Status { get; set; }
        public string Type { get; set; }
        public string Changelist { get; set; }

        public bool IsLocked { get; set; }
        public string LockedBy { get; set; }
        public string LockedWhere { get; set; }

        public bool IsXlink { get; set; }
        public string XlinkName { get; set; }
        public bool XlinkRelative { get; set; }
        public bool XlinkWritable { get; set; }
        public string XlinkTarget { get; set; }

        public bool IsUnderXlink { get; set; }
        public string UnderXlinkPath { get; set; }
        public bool UnderXlinkRelative { get; set; }
        public bool UnderXlinkWritable { get; set; }
        public string UnderXlinkTarget { get; set; }
    }
}

namespace Codice.Client.BaseCommands.Download
{
    using Codice.CM.Common;

    /// <summary>Result of downloading one revision's content to a file; error is null on success.</summary>
    public class DownloadFileInfo
    {
        public RepositorySpec repSpec;
        public RevisionInfo revInfo;
        public string outputFile;
        public string error;

        public DownloadFileInfo() { }

        public DownloadFileInfo(RepositorySpec repSpec, RevisionInfo revInfo, string outputFile, string error)
        {
            this.repSpec = repSpec;
            this.revInfo = revInfo;
            this.outputFile = outputFile;
            this.error = error;
        }
    }
}

namespace Codice.CM.Common
{
    /// <summary>Severity of an update report line; Error sorts above Warning.</summary>
    public enum ReportSeverity
    {
        Info = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>A message about one item reported by an update.</summary>
    public class ReportLine
    {
        public ReportSeverity Severity { get; set; }
        public string ItemPath { get; set; }
        public string Message { get; set; }

        public ReportLine() { }

        public ReportLine(ReportSeverity severity, string itemPath, string message)
        {
            Severity = severity;
            ItemPath = itemPath;
            Message = message;
        }
    }

    /// <summary>Turns a command-line path into a full path (optionally following a symlink).</summary>
    public class PathResolver
    {
        public string GetPath(string path, bool bFollowSymlink)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string fullPath = System.IO.Path.GetFullPath(path);
            if (!bFollowSymlink)
                return fullPath;
            System.IO.FileSystemInfo info = System.IO.Directory.Exists(fullPath)
                ? (System.IO.FileSystemInfo)new System.IO.DirectoryInfo(fullPath)
                : new System.IO.FileInfo(fullPath);
            if (info.LinkTarget == null)
                return fullPath;
            System.IO.FileSystemInfo target = info.ResolveLinkTarget(true);
            return target == null ? fullPath : target.FullName;
        }

        public string GetPath(string path)
        {
            return GetPath(path, false);
        }
    }
}
