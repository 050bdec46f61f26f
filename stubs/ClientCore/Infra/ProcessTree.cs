// Stand-in for the vendor's client library: the chain of ancestor processes (read from /proc on Linux) and the application identifiers.
using System.Diagnostics;
using System.IO;

namespace Codice.Client.Common.EventTracking
{
    /// <summary>The tool that launched the client.</summary>
    public enum ApplicationIdentifier
    {
        CommandLine,
        Eclipse,
        Rider,
        IntelliJ,
        Fisheye,
        Bamboo,
        TeamCity,
        Polarion,
        Maven,
        GoCD,
        FMOD,
        Unreal4,
        UnrealEditor,
        Wwise,
        VisualStudioCode,
        Blender,
        VisualStudio,
    }
}

namespace Codice.Client.Common.ProcessTree
{
    public class ProcessTreeNode
    {
        public ProcessTreeNode(int id, string processName, string command)
        {
            Id = id;
            ProcessName = processName ?? string.Empty;
            Command = command ?? string.Empty;
        }

        public int Id { get; private set; }
        public string ProcessName { get; private set; }
        public string Command { get; private set; }
    }

    /// <summary>The ancestors of the current process, nearest first.</summary>
    public static class ProcessTree
    {
        const int MAX_DEPTH = 64;

        public static List<ProcessTreeNode> Get()
        {
            List<ProcessTreeNode> result = new List<ProcessTreeNode>();
            HashSet<int> seen = new HashSet<int>();
            int pid = ProcessInfo.GetParentId(Environment.ProcessId);
            while (pid > 0 && result.Count < MAX_DEPTH && seen.Add(pid))
            {
                ProcessTreeNode node = ProcessInfo.GetNode(pid);
                if (node == null)
                    break;
                result.Add(node);
                pid = ProcessInfo.GetParentId(pid);
            }
            return result;
        }
    }

    public static class ParentProcess
    {
        /// <summary>The parent of the current process, or null when it cannot be read.</summary>
        public static ProcessTreeNode Get()
        {
            int parent = ProcessInfo.GetParentId(Environment.ProcessId);
            return parent > 0 ? ProcessInfo.GetNode(parent) : null;
        }
    }

    static class ProcessInfo
    {
        /// <summary>The parent id from /proc/&lt;pid&gt;/stat (0 when unknown).</summary>
        internal static int GetParentId(int pid)
        {
            // Only Linux has /proc/<pid>/stat, so on other systems this returns 0, which makes
            // ProcessTree.Get return an empty list and ParentProcess.Get return null.
            try
            {
                string statPath = string.Format("/proc/{0}/stat", pid);
                if (!File.Exists(statPath))
                    return 0;
                string stat = File.ReadAllText(statPath);
                // Format: pid (comm) state ppid ...; comm may hold spaces and parentheses.
                int close = stat.LastIndexOf(')');
                if (close < 0)
                    return 0;
                string[] fields = stat.Substring(close + 1).Trim().Split(' ');
                int ppid;
                return fields.Length > 1 && int.TryParse(fields[1], out ppid) ? ppid : 0;
            }
            catch
            {
                return 0;
            }
        }

        internal static ProcessTreeNode GetNode(int pid)
        {
            try
            {
                string name = null;
                string command = null;
                string procDir = string.Format("/proc/{0}", pid);
                if (Directory.Exists(procDir))
                {
                    string commPath = Path.Combine(procDir, "comm");
                    if (File.Exists(commPath))
                        name = File.ReadAllText(commPath).Trim();
                    string cmdPath = Path.Combine(procDir, "cmdline");
                    if (File.Exists(cmdPath))
                        command = File.ReadAllText(cmdPath).Replace('\0', ' ').Trim();
                }
                else
                {
                    using (Process process = Process.GetProcessById(pid))
                        name = process.ProcessName;
                }

                if (name == null)
                    return null;
                return new ProcessTreeNode(pid, name, command);
            }
            catch
            {
                return null;
            }
        }
    }
}
