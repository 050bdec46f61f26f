// Stand-in for the vendor's client library: file-system reading, paths, platform helpers and small services.
using System.Diagnostics;
using System.IO;
using Codice.Client.BaseCommands.Config;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>Reads file-system entries (the base reader); the workspace metadata folder is not listed.</summary>
    public class FsNodeReader
    {
        public virtual FsNode GetFsNodeFromPath(string path)
        {
            return FsNode.FromPath(path);
        }

        public virtual IList<FsNode> GetNodes(string directory)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(directory);
                if (!dir.Exists)
                    return null;
                List<FsNode> result = new List<FsNode>();
                foreach (FileSystemInfo info in dir.EnumerateFileSystemInfos()
                    .Where(i => i.Name != Store.WorkspaceStore.METADATA_FOLDER))
                    result.Add(FsNode.FromInfo(info));
                result.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
                return result;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    /// <summary>A reader that remembers the directory listings it has read.</summary>
    public class CachedFsNodeReader : FsNodeReader
    {
        public override IList<FsNode> GetNodes(string directory)
        {
            IList<FsNode> result;
            if (mCache.TryGetValue(directory, out result))
                return result == null ? null : new List<FsNode>(result);
            result = base.GetNodes(directory);
            mCache[directory] = result;
            return result == null ? null : new List<FsNode>(result);
        }

        readonly Dictionary<string, IList<FsNode>> mCache =
            new Dictionary<string, IList<FsNode>>(PathHelper.GetPathComparer());
    }
}

namespace Codice.Client.Common
{
    /// <summary>One file-system entry.</summary>
    public class FsNode
    {
        public static readonly FsNode Missing = new FsNode(string.Empty, false, false, true, 0, DateTime.MinValue, -1);

        public FsNode(string name, bool isDir, bool isSymlink, bool isMissing,
            long size, DateTime lastModifiedUtc, int protection)
        {
            Name = name;
            IsDir = isDir;
            IsSymlink = isSymlink;
            IsMissing = isMissing;
            Size = size;
            LastModifiedUtc = lastModifiedUtc;
            Protection = protection;
        }

        public string Name { get; private set; }
        public bool IsDir { get; private set; }
        public bool IsFile { get { return !IsDir && !IsMissing; } }
        public bool IsSymlink { get; private set; }
        public bool IsMissing { get; private set; }
        public long Size { get; private set; }
        public DateTime LastModifiedUtc { get; private set; }
        /// <summary>Unix permission bits (e.g. 0x1ED = rwxr-xr-x), -1 when unknown.</summary>
        public int Protection { get; private set; }

        public static FsNode FromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return Missing;

            FileSystemInfo info = Directory.Exists(path)
                ? new DirectoryInfo(path)
                : (FileSystemInfo)new FileInfo(path);

            if (!info.Exists && info.LinkTarget == null)
                return Missing;

            return FromInfo(info);
        }

        public static FsNode FromInfo(FileSystemInfo info)
        {
            bool isSymlink = info.LinkTarget != null;
            bool isDir = info is DirectoryInfo;
            long size = 0;
            if (!isDir && info.Exists)
                size = ((FileInfo)info).Length;

            int protection = -1;
            try
            {
                if (!OperatingSystem.IsWindows())
                    protection = (int)info.UnixFileMode;
            }
            catch (IOException) { }

            return new FsNode(info.Name, isDir, isSymlink, false, size,
                info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue, protection);
        }
    }

    public class FsReader
    {
        public FsReader() : this(new Codice.Client.Common.FsNodeReaders.FsNodeReader()) { }

        public FsReader(Codice.Client.Common.FsNodeReaders.FsNodeReader reader)
        {
            mReader = reader ?? new Codice.Client.Common.FsNodeReaders.FsNodeReader();
        }

        public FsNode GetFsNodeFromPath(string path)
        {
            return mReader.GetFsNodeFromPath(path);
        }

        /// <summary>The entries of directory sorted by name, or null when it cannot be read.</summary>
        public IList<FsNode> GetNodes(string directory)
        {
            return mReader.GetNodes(directory);
        }

        readonly Codice.Client.Common.FsNodeReaders.FsNodeReader mReader;
    }

    public static class CurrentDirectory
    {
        public static string Get()
        {
            return Directory.GetCurrentDirectory();
        }
    }

    public static class Platform
    {
        /// <summary>The full path with symlinks in it resolved.</summary>
        public static string GetPath(string path)
        {
            string full = GetSymLinkPath(path);
            try
            {
                FileSystemInfo info = Directory.Exists(full)
                    ? new DirectoryInfo(full) : (FileSystemInfo)new FileInfo(full);
                if (info.LinkTarget != null)
                {
                    FileSystemInfo target = info.ResolveLinkTarget(true);
                    if (target != null)
                        return target.FullName;
                }
                string parent = Path.GetDirectoryName(full);
                if (!string.IsNullOrEmpty(parent) && parent != full)
                {
                    string resolvedParent = GetPath(parent);
                    return Path.Combine(resolvedParent, Path.GetFileName(full));
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return full;
        }

        /// <summary>The full path of the item itself (a symlink is not followed).</summary>
        public static string GetSymLinkPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return CurrentDirectory.Get();
            return PathHelper.RemoveLastSlash(Path.GetFullPath(path), Path.DirectorySeparatorChar);
        }

        public static bool TryGetSymlinkTargetAndResolveFinalPath(
            string path, out string target, out string finalPath)
        {
            target = null;
            finalPath = null;
            try
            {
                FileSystemInfo info = Directory.Exists(path)
                    ? new DirectoryInfo(path) : (FileSystemInfo)new FileInfo(path);
                if (info.LinkTarget == null)
                    return false;
                target = info.LinkTarget;
                FileSystemInfo final = info.ResolveLinkTarget(true);
                if (final == null || !final.Exists)
                    return false;
                finalPath = final.FullName;
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    public static class PathHelper
    {
        public static bool IsCaseSensitive()
        {
            return !OperatingSystem.IsWindows() && !OperatingSystem.IsMacOS();
        }

        public static StringComparison GetPathComparison()
        {
            return IsCaseSensitive() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public static StringComparer GetPathComparer()
        {
            return IsCaseSensitive() ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        }

        /// <summary>'/' for server paths (starting with '/'), the platform separator otherwise.</summary>
        public static char GetDirectorySeparatorChar(string path)
        {
            if (!string.IsNullOrEmpty(path) && path[0] == '/')
                return '/';
            return Path.DirectorySeparatorChar;
        }

        public static string RemoveLastSlash(string path, char separator)
        {
            if (string.IsNullOrEmpty(path) || path.Length == 1)
                return path;
            if (path.Length == 3 && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
                return path;
            string trimmed = path.TrimEnd(separator, '/');
            return trimmed.Length == 0 ? separator.ToString() : trimmed;
        }

        public static string GetPathWithSlash(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "/";
            return path.EndsWith("/") ? path : path + "/";
        }

        static string Clean(string path)
        {
            if (path == null)
                return null;
            return RemoveLastSlash(path.Replace('\\', '/'), '/');
        }

        public static bool IsSamePath(string path1, string path2)
        {
            if (path1 == null || path2 == null)
                return path1 == path2;
            return string.Equals(Clean(Path.GetFullPath(path1)), Clean(Path.GetFullPath(path2)), GetPathComparison());
        }

        public static bool IsSameCleanPath(string path1, string path2)
        {
            return string.Equals(Clean(path1), Clean(path2), GetPathComparison());
        }

        public static bool DoPathsMatch(string path1, string path2)
        {
            return IsSameCleanPath(path1, path2);
        }

        /// <summary>True when path is parent itself or lies under it.</summary>
        public static bool IsContainedOn(string path, string parent)
        {
            if (path == null || parent == null)
                return false;
            string p = Clean(path);
            string d = Clean(parent);
            if (string.Equals(p, d, GetPathComparison()))
                return true;
            string prefix = d.EndsWith("/") ? d : d + "/";
            return p.StartsWith(prefix, GetPathComparison());
        }

        /// <summary>True when child lies strictly under parent.</summary>
        public static bool IsParentOf(string parent, string child)
        {
            return IsContainedOn(child, parent) && !IsSameCleanPath(child, parent);
        }

        /// <summary>Drops every path lying under another path of the list.</summary>
        public static string[] FilterPathsForRecursiveOperation(string[] paths)
        {
            if (paths == null)
                return new string[0];
            List<string> result = new List<string>();
            foreach (string path in paths.OrderBy(p => p.Length))
            {
                if (result.Any(r => IsContainedOn(path, r)))
                    continue;
                result.Add(path);
            }
            return result.ToArray();
        }
    }

    public static class FindExecutable
    {
        /// <summary>The full path of fileName in a PATH directory, or null.</summary>
        public static string LocateInPathEnvironentVariable(string fileName)
        {
            string pathVar = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string dir in pathVar.Split(Path.PathSeparator))
            {
                if (string.IsNullOrEmpty(dir))
                    continue;
                string candidate = Path.Combine(dir, fileName);
                if (File.Exists(candidate))
                    return candidate;
            }
            return null;
        }
    }
}

namespace Codice.Utils
{
    public static class PlatformIdentifier
    {
        public static bool IsWindows()
        {
            return OperatingSystem.IsWindows();
        }
    }

    public static class ProcessExecutor
    {
        /// <summary>Runs program with arguments; waits for it when bWait. Returns the exit code (0 when not waited).</summary>
        public static int Execute(string program, string arguments, bool bWait, bool bUseShell)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments ?? string.Empty);
            // This stub always sets UseShellExecute to false, so the bUseShell argument has no
            // effect here, whereas the library's executor takes that flag into account when
            // starting the process; with shell execution off, program has to name an executable
            // file rather than a document or URL.
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                if (process == null || !bWait)
                    return 0;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public static class BaseServices
    {
        public static string GetTmpFilePath()
        {
            return GetTmpFilePathWithExtension(string.Empty);
        }

        public static string GetTmpFilePathWithExtension(string extension)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cm-tmp");
            Directory.CreateDirectory(dir);
            string name = Guid.NewGuid().ToString("N");
            if (!string.IsNullOrEmpty(extension))
                name += extension.StartsWith(".") ? extension : "." + extension;
            return Path.Combine(dir, name);
        }

        public static void DeleteTmpFile(string path)
        {
            DeleteFile(path);
        }

        public static void DeleteTmpFiles(IEnumerable paths)
        {
            if (paths == null)
                return;
            foreach (object path in paths)
                DeleteFile(path as string);
        }

        public static void DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static bool IsReadOnly(string path)
        {
            return File.Exists(path) &&
                (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        public static void WriteFile(string path, byte[] content)
        {
            File.WriteAllBytes(path, content ?? new byte[0]);
        }

        /// <summary>"/a/b" for wkPath + "/a/b" (the path relative to the workspace root, with '/').</summary>
        public static string GetItemServerPath(string wkPath, string fullPath)
        {
            string relative = Path.GetRelativePath(wkPath, fullPath).Replace('\\', '/');
            if (relative == ".")
                return "/";
            return "/" + relative.TrimStart('/');
        }

        public static string GetFileSizeStr(long size)
        {
            SizeConverter.EnumUnitSize unit = SizeConverter.GetSuitableUnit(size);
            return SizeConverter.ConvertToSizeString_NoUnit(size, unit) + " " + SizeConverter.GetUnitString(unit);
        }
    }


}

namespace Codice.Client.Common
{
    public static class SizeConverter
    {
        public enum EnumUnitSize { Bytes, KB, MB, GB, TB }

        public static EnumUnitSize GetSuitableUnit(long size)
        {
            long abs = Math.Abs(size);
            if (abs >= 1L << 40) return EnumUnitSize.TB;
            if (abs >= 1L << 30) return EnumUnitSize.GB;
            if (abs >= 1L << 20) return EnumUnitSize.MB;
            if (abs >= 1L << 10) return EnumUnitSize.KB;
            return EnumUnitSize.Bytes;
        }

        public static string ConvertToSizeString_NoUnit(long size, EnumUnitSize unit)
        {
            if (unit == EnumUnitSize.Bytes)
                return size.ToString(System.Globalization.CultureInfo.InvariantCulture);
            double value = size / Math.Pow(1024, (int)unit);
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetUnitString(EnumUnitSize unit)
        {
            return unit == EnumUnitSize.Bytes ? "bytes" : unit.ToString();
        }
    }
}

namespace Codice.Client.BaseCommands.Unix
{
    public static class UnixBaseServices
    {
        public static long ConvertToUnixTime(DateTime date)
        {
            DateTime utc = date.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(date, DateTimeKind.Local).ToUniversalTime()
                : date.ToUniversalTime();
            return new DateTimeOffset(utc).ToUnixTimeSeconds();
        }
    }
}

namespace Codice.Client.BaseCommands.BranchExplorer
{
    /// <summary>Tells binary files from text ones by their first bytes.</summary>
    public class FileTypeChecker
    {
        /// <summary>
        /// This stub's constructor ignores all three arguments: the global configuration, the
        /// workspace information and the cache flag are never stored. IsBinary therefore always
        /// decides by scanning the file's first bytes for a zero byte, whereas the library's
        /// checker takes those settings into account.
        /// </summary>
        public FileTypeChecker(GlobalConfig globalConfig, WorkspaceInfo wkInfo, bool bUseCache)
        {
        }

        public bool IsBinary(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    byte[] buffer = new byte[8000];
                    int read = fs.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < read; i++)
                        if (buffer[i] == 0)
                            return true;
                    return false;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
