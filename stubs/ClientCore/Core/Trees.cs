// Stand-in for the vendor's client library: repository trees (TreeNode, TreeContent), xlink nodes and the tree of pending changes (TreeChangedNode).
using Codice.Client.Commands.Xlinks;
using Newtonsoft.Json;

namespace Codice.CM.Common.Tree
{
    /// <summary>A node of a repository tree at one changeset.</summary>
    public class TreeNode
    {
        public string Name { get; set; }
        public RevisionInfo RevInfo { get; set; }
        /// <summary>Unix mode bits of the item; -1 when none is stored.</summary>
        public int ItemFSProtection { get; set; } = -1;
        public List<TreeNode> Children { get; set; }

        public TreeNode() { }

        public TreeNode(string name, RevisionInfo revInfo)
        {
            Name = name;
            RevInfo = revInfo;
        }

        [JsonIgnore] public bool HasChildren { get { return Children != null && Children.Count > 0; } }
        [JsonIgnore] public int ChildrenCount { get { return Children == null ? 0 : Children.Count; } }

        public virtual bool IsDirectory()
        {
            return RevInfo != null && RevInfo.Type == EnumRevisionType.Directory;
        }

        public List<TreeNode> GetChildrenCopy()
        {
            return Children == null ? new List<TreeNode>() : new List<TreeNode>(Children);
        }

        public void AddChild(TreeNode child)
        {
            if (Children == null)
                Children = new List<TreeNode>();
            Children.Add(child);
        }

        public TreeNode GetChild(string name)
        {
            if (Children == null)
                return null;
            foreach (TreeNode child in Children)
            {
                if (child.Name == name)
                    return child;
            }
            return null;
        }
    }

    /// <summary>A node that links another repository's tree (an xlink).</summary>
    public class XlinkTreeNode : TreeNode
    {
        public ClientXlink Xlink { get; set; }

        public XlinkTreeNode() { }

        public XlinkTreeNode(string name, RevisionInfo revInfo, ClientXlink xlink) : base(name, revInfo)
        {
            Xlink = xlink;
        }

        public override bool IsDirectory() { return true; }

        public static bool IsXlinkNode(TreeNode node)
        {
            return node is XlinkTreeNode;
        }

        public static ClientXlink GetXlink(TreeNode node)
        {
            XlinkTreeNode xlinkNode = node as XlinkTreeNode;
            return xlinkNode == null ? null : xlinkNode.Xlink;
        }
    }
}

namespace Codice.CM.Common
{
    using Codice.CM.Common.Tree;

    /// <summary>Where a repository's tree is mounted inside a selector's tree ("/" for the root one).</summary>
    public class TreeMountPoint
    {
        public string MountPath { get; set; }
        public RepositoryInfo RepInfo { get; set; }

        public TreeMountPoint() { }

        public TreeMountPoint(string mountPath, RepositoryInfo repInfo)
        {
            MountPath = mountPath;
            RepInfo = repInfo;
        }
    }

    /// <summary>A selector's tree at a path, with the repositories mounted in it (more than one under xlinks).</summary>
    public class TreeContent
    {
        public TreeNode Tree { get; set; }
        public List<TreeMountPoint> MountPoints { get; set; } = new List<TreeMountPoint>();

        public TreeContent() { }

        public TreeContent(TreeNode tree, RepositoryInfo rootRepInfo)
        {
            Tree = tree;
            MountPoints.Add(new TreeMountPoint("/", rootRepInfo));
        }

        public List<TreeMountPoint> GetMountPoints()
        {
            return MountPoints;
        }

        /// <summary>The repository of the deepest mount point that contains cmPath.</summary>
        public RepositoryInfo GetRepositoryInfo(string cmPath)
        {
            string path = NormalizeCmPath(cmPath);
            TreeMountPoint best = null;
            foreach (TreeMountPoint mount in MountPoints)
            {
                string mountPath = NormalizeCmPath(mount.MountPath);
                bool contains = mountPath == "/"
                    || path == mountPath
                    || path.StartsWith(mountPath + "/", StringComparison.Ordinal);
                if (!contains)
                    continue;
                if (best == null || mountPath.Length > NormalizeCmPath(best.MountPath).Length)
                    best = mount;
            }
            return best == null ? null : best.RepInfo;
        }

        static string NormalizeCmPath(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return "/";
            string result = cmPath.Replace('\\', '/');
            if (!result.StartsWith("/"))
                result = "/" + result;
            while (result.Length > 1 && result.EndsWith("/"))
                result = result.Substring(0, result.Length - 1);
            return result;
        }
    }
}

namespace Codice.Client.Commands.Tree
{
    using Codice.CM.Common;

    /// <summary>A node of the tree of pending changes of a workspace (what a check-in sends).</summary>
    public class TreeChangedNode
    {
        public string Name { get; set; }
        /// <summary>Path of the item inside the workspace, "/"-separated, starting with "/".</summary>
        public string CmPath { get; set; }
        public RevisionInfo RevInfo { get; set; }
        public List<TreeChangedNode> Children { get; set; }
        public object CheckinData { get; set; }

        public bool Normal { get; set; }
        public bool CheckedOut { get; set; }
        public bool Added { get; set; }
        public bool Deleted { get; set; }
        public bool MovedSrc { get; set; }
        public bool MovedDst { get; set; }
        public bool ReplaceCopied { get; set; }
        public bool SimpleCopied { get; set; }

        [JsonIgnore] public TreeChangedNode MoveReference { get; set; }

        public TreeChangedNode() { }

        public TreeChangedNode(string name, string cmPath)
        {
            Name = name;
            CmPath = cmPath;
        }

        [JsonIgnore] public bool HasChildren { get { return Children != null && Children.Count > 0; } }

        /// <summary>The other end of a move (the source node for a destination, and back).</summary>
        public object GetMoveReference()
        {
            return MoveReference;
        }

        /// <summary>The item's path on disk inside the workspace rooted at wkPath.</summary>
        public string GetClientPath(string wkPath)
        {
            string relative = (CmPath ?? string.Empty).Replace('\\', '/').TrimStart('/');
            if (relative.Length == 0)
                return wkPath;
            return System.IO.Path.Combine(wkPath, relative.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public void AddChild(TreeChangedNode child)
        {
            if (Children == null)
                Children = new List<TreeChangedNode>();
            Children.Add(child);
        }
    }
}

namespace Codice.Client.Commands.WkTree
{
    using Codice.Client.Common;

    /// <summary>A workspace tree node that links another repository (an xlink).</summary>
    public class XlinkWorkspaceTreeNode : WorkspaceTreeNode
    {
        public ClientXlink Xlink { get; set; }

        public static bool IsXlinkWkNode(WorkspaceTreeNode node)
        {
            return node is XlinkWorkspaceTreeNode;
        }

        public static ClientXlink GetXlink(WorkspaceTreeNode node)
        {
            XlinkWorkspaceTreeNode xlinkNode = node as XlinkWorkspaceTreeNode;
            return xlinkNode == null ? null : xlinkNode.Xlink;
        }
    }
}
