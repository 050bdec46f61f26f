/*
 * Works out which host application launched the current process by inspecting the process tree.
 * Get takes a snapshot of the tree, logs it at debug level and classifies it, falling back to
 * CommandLine on any exception. GetFromProcessTree runs a fixed sequence of product checks and
 * returns the first match, so check order settles any overlap. Most checks match a process name
 * case-insensitively, and the Java-based products look for a marker in a java process's command
 * line. Visual Studio is the only check judged from the direct parent process rather than the
 * tree.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.ProcessTree;
using Codice.LogWrapper;

using ApplicationIdentifier = Codice.Client.Common.EventTracking.ApplicationIdentifier;

namespace Codice.CM.EventTracking
{
    public static class ShellApplicationIdentifier
    {
        /// <summary>
        /// Never throws: any failure while reading or classifying the tree is logged, and
        /// CommandLine is returned.
        /// </summary>
        internal static ApplicationIdentifier Get()
        {
            try
            {
                List<ProcessTreeNode> processTree = ProcessTree.Get();
                LogProcessTree(processTree);
                return GetFromProcessTree(processTree);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error determining the application identifier: {0}", ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return ApplicationIdentifier.CommandLine;
        }

        /// <summary>
        /// The first matching check wins: a tree holding both rider64 and idea64 reports Rider, and
        /// one holding both UE4Editor and an UnrealEditor-prefixed process reports Unreal4. The
        /// final Visual Studio check reads the live parent process, not the list passed in, so the
        /// result can depend on the real process even for a constructed tree.
        /// </summary>
        public static ApplicationIdentifier GetFromProcessTree(
            List<ProcessTreeNode> processTree)
        {
            if (IsEclipse(processTree))
                return ApplicationIdentifier.Eclipse;
            if (IsRider(processTree))
                return ApplicationIdentifier.Rider;
            if (IsIntelliJ(processTree))
                return ApplicationIdentifier.IntelliJ;
            if (IsCrucible(processTree))
                return ApplicationIdentifier.Fisheye;
            if (IsBamboo(processTree))
                return ApplicationIdentifier.Bamboo;
            if (IsTeamCity(processTree))
                return ApplicationIdentifier.TeamCity;
            if (IsPolarion(processTree))
                return ApplicationIdentifier.Polarion;
            if (IsMaven(processTree))
                return ApplicationIdentifier.Maven;
            if (IsGoCD(processTree))
                return ApplicationIdentifier.GoCD;
            if (IsFmod(processTree))
                return ApplicationIdentifier.FMOD;
            if (IsUnreal4(processTree))
                return ApplicationIdentifier.Unreal4;
            if (IsUnrealEditor(processTree))
                return ApplicationIdentifier.UnrealEditor;
            if (IsWwise(processTree))
                return ApplicationIdentifier.Wwise;
            if (IsVisualStudioCode(processTree))
                return ApplicationIdentifier.VisualStudioCode;
            if (IsBlender(processTree))
                return ApplicationIdentifier.Blender;
            if (IsVisualStudio())
                return ApplicationIdentifier.VisualStudio;

            return ApplicationIdentifier.CommandLine;
        }

        static bool IsEclipse(List<ProcessTreeNode> processTree)
        {
            return ProcessExists("eclipse", processTree);
        }

        static bool IsRider(List<ProcessTreeNode> processTree)
        {
            // Checks the native launcher names first, then any java process whose command line
            // carries the Rider marker.
            if (ProcessExists("rider", processTree) ||
                ProcessExists("rider64", processTree))
                return true;

            if (ProcessContainsTextInCommand("java", "jetbrains.rider", processTree))
                return true;

            return false;
        }

        static bool IsIntelliJ(List<ProcessTreeNode> processTree)
        {
            if (ProcessExists("idea", processTree) ||
                ProcessExists("idea64", processTree))
                return true;

            if (ProcessContainsTextInCommand("java", "com.intellij.idea", processTree))
                return true;

            return false;
        }

        static bool IsCrucible(List<ProcessTreeNode> processTree)
        {
            if (ProcessExists("fecru32", processTree) ||
                ProcessExists("fecru64", processTree))
                return true;

            if (ProcessContainsTextInCommand("java", "fisheyeboot.jar", processTree))
                return true;

            return false;
        }

        static bool IsBamboo(List<ProcessTreeNode> processTree)
        {
            // Both markers must appear, though not necessarily in the same java process, since
            // each ProcessContainsTextInCommand call scans the whole tree on its own.
            if (ProcessContainsTextInCommand(
                    "java", "org.apache.catalina.startup.Bootstrap", processTree) &&
                ProcessContainsTextInCommand("java", "bamboo", processTree))
                return true;

            return false;
        }

        static bool IsTeamCity(List<ProcessTreeNode> processTree)
        {
            // A native service name is also accepted here. Bamboo is tested first, so a tree
            // matching both reports Bamboo.
            if (ProcessExists("TeamCityService", processTree))
                return true;

            if (ProcessContainsTextInCommand(
                    "java", "org.apache.catalina.startup.Bootstrap", processTree) &&
                ProcessContainsTextInCommand("java", "teamcity", processTree))
                return true;

            return false;
        }

        static bool IsPolarion(List<ProcessTreeNode> processTree)
        {
            return false;
        }

        static bool IsMaven(List<ProcessTreeNode> processTree)
        {
            if (ProcessContainsTextInCommand("java", "maven.home", processTree))
                return true;

            return false;
        }

        static bool IsGoCD(List<ProcessTreeNode> processTree)
        {
            if (ProcessContainsTextInCommand("java", "go.jar", processTree))
                return true;

            return false;
        }

        static bool IsFmod(List<ProcessTreeNode> processTree)
        {
            if (ProcessExists("FMOD Studio", processTree))
                return true;

            return false;
        }

        static bool IsUnreal4(List<ProcessTreeNode> processTree)
        {
            return ProcessExists("UE4Editor", processTree);
        }

        static bool IsUnrealEditor(List<ProcessTreeNode> processTree)
        {
            // Prefix match, so any process name that begins with UnrealEditor counts, whatever
            // follows it.
            return ProcessStartingWithNameExists("UnrealEditor", processTree);
        }

        /// <summary>
        /// Whole-name ordinal comparison that ignores case: "code" matches "Code", but a name with
        /// anything appended, such as "Code.exe", does not.
        /// </summary>
        static bool ProcessExists(string name, List<ProcessTreeNode> processTree)
        {
            foreach (ProcessTreeNode node in processTree)
            {
                if (node.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        static bool ProcessStartingWithNameExists(string name, List<ProcessTreeNode> processTree)
        {
            foreach (ProcessTreeNode node in processTree)
            {
                if (node.ProcessName.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks only at the immediate parent from ParentProcess.Get, not at the tree; a null
        /// parent gives false.
        /// </summary>
        static bool ParentExist(string name)
        {
            ProcessTreeNode parent = ParentProcess.Get();

            if (parent is null) return false;

            if (parent.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        static bool IsWwise(List<ProcessTreeNode> processTree)
        {
            return ProcessExists("Wwise", processTree);
        }

        static bool IsVisualStudioCode(List<ProcessTreeNode> processTree)
        {
            return ProcessExists("Code", processTree);
        }

        static bool IsBlender(List<ProcessTreeNode> processTree)
        {
            return ProcessExists("blender", processTree);
        }

        static bool IsVisualStudio()
        {
            return ParentExist("devenv");
        }

        /// <summary>
        /// Only nodes whose name equals processName are searched, and null or empty commands are
        /// skipped. The text must appear after the first character, since IndexOf returns 0 when
        /// the command starts with it and that does not count. Example: "java -Dmaven.home=/opt"
        /// has maven.home at a positive index, so IsMaven returns true.
        /// </summary>
        static bool ProcessContainsTextInCommand(string processName, string text, List<ProcessTreeNode> processTree)
        {
            foreach (ProcessTreeNode node in processTree)
            {
                if (!node.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (string.IsNullOrEmpty(node.Command))
                    continue;
                if (node.Command.IndexOf(text, StringComparison.OrdinalIgnoreCase) > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Logging failures are caught here, so they cannot stop Get before classification.
        /// </summary>
        static void LogProcessTree(List<ProcessTreeNode> processTree)
        {
            try
            {
                // Builds entries such as "java(1234)", which are joined with commas into one
                // summary line.
                List<string> listProcesses = new List<string>();
                foreach (ProcessTreeNode node in processTree)
                    listProcesses.Add(string.Format("{0}({1})", node.ProcessName, node.Id));

                mLog.DebugFormat(
                    "Started by {0}",
                    string.Join(", ", listProcesses));

                mLog.Debug("Detailed process info:");
                foreach (ProcessTreeNode node in processTree)
                {
                    mLog.DebugFormat(
                        "{0}",
                        string.Format("* {0}({1}): [{2}]", node.ProcessName, node.Id, node.Command));
                }
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error logging the process tree: {0}", ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Shell");
    }
}
