// Stand-in for the vendor's client library: xlinks created and edited as pending changes of a workspace, stored by check-in as xlink nodes.
using System.IO;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.Store;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.Client.Common.Store
{
    public partial class WorkspaceState
    {
        /// <summary>Xlinks created or edited and not checked in yet, by workspace path.</summary>
        public Dictionary<string, ClientXlink> Xlinks = new Dictionary<string, ClientXlink>();
    }

    public static class PendingXlinks
    {
        /// <summary>The node a check-in stores for a path: an xlink node when an xlink is pending there.</summary>
        public static TreeNode ToNode(WorkspaceState state, string cmPath, TreeNode node)
        {
            ClientXlink xlink;
            if (!state.Xlinks.Remove(cmPath, out xlink))
                return node;

            XlinkTreeNode xlinkNode = node as XlinkTreeNode;
            if (xlinkNode != null)
            {
                xlinkNode.Xlink = xlink;
                return node;
            }
            return new XlinkTreeNode(node.Name, node.RevInfo, xlink);
        }

        public static bool IsXlink(WorkspaceState state, WkItem item)
        {
            return XlinkTreeNode.IsXlinkNode(item.Node) || state.Xlinks.ContainsKey(item.CmPath);
        }

        /// <summary>The xlink at a workspace item, pending or loaded; null when there is none.</summary>
        public static ClientXlink GetXlink(WorkspaceState state, WkItem item)
        {
            ClientXlink result;
            return state.Xlinks.TryGetValue(item.CmPath, out result) ? result : XlinkTreeNode.GetXlink(item.Node);
        }

        /// <summary>The tree an xlink links: its changeset's tree at its root path.</summary>
        public static TreeNode GetLinkedTree(ClientXlink xlink)
        {
            TreeNode result = RepositoryState.Of(RepositoryState.Resolve(xlink.RepSpec, null, xlink.RepSpec.ToString()))
                .GetChangeset(xlink.ChangesetId).Tree;
            foreach (string part in xlink.Root.Split('/', StringSplitOptions.RemoveEmptyEntries))
                result = result.GetChild(part);
            return result;
        }

        /// <summary>Writes the linked tree of the xlink at the path, in place of what was there.</summary>
        public static void Write(ClientXlink xlink, string fullPath)
        {
            if (Directory.Exists(fullPath))
                Directory.Delete(fullPath, true);
            XLinkCmdImpl.Write(ServerStore.For(xlink.RepSpec.Server), GetLinkedTree(xlink), fullPath);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    /// <summary>Xlink operations: show, create, edit and expansion rules.</summary>
    public class XLinkCmdImpl : NotifierCmdImpl
    {
        public XLinkCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>What to create or edit.</summary>
        public class XlinkParams
        {
            public string path;
            public ChangesetSpec csetSpec;
            public RepositoryInfo parentRepInfo;
            public string rootPath = "/";
            public bool bWritable;
            public bool bRelativeServer;
            public bool bRelativeRepository;
            public List<XlinkExpansionRule> expansionRules;
        }

        /// <summary>The xlink at a workspace path, pending or loaded; an error when there is none.</summary>
        public ClientXlink GetXlink(string path)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(path);
            string cmPath = wk.ToCmPath(path);
            ClientXlink result;
            WkItem item;

            if (!wk.State.Xlinks.TryGetValue(cmPath, out result) && wk.GetView().TryGetValue(cmPath, out item))
                result = XlinkTreeNode.GetXlink(item.Node);

            if (result == null)
                throw new CmException("XLINK_NOT_FOUND", path);
            return result;
        }

        /// <summary>A pending added directory linking the changeset; its content is loaded at the path.</summary>
        public ClientXlink CreateXlink(XlinkParams xlinkParams)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(xlinkParams.path);
            string cmPath = wk.ToCmPath(xlinkParams.path);

            if (wk.GetView().ContainsKey(cmPath) || File.Exists(xlinkParams.path) || Directory.Exists(xlinkParams.path))
                throw new CmException("ITEM_ALREADY_EXISTS", xlinkParams.path);

            ClientXlink result = Load(wk, xlinkParams, new ClientXlink { Name = Path.GetFileName(xlinkParams.path) });
            wk.State.Added.Add(cmPath);
            wk.Save();
            return result;
        }

        /// <summary>Points the xlink at another changeset (and root and flags); a loaded one becomes checked out.</summary>
        public ClientXlink EditXlink(XlinkParams xlinkParams)
        {
            ClientXlink result = Load(PendingWorkspace.ForPath(xlinkParams.path), xlinkParams, Copy(GetXlink(xlinkParams.path)));
            if (xlinkParams.expansionRules != null)
                result.ExpansionRules = xlinkParams.expansionRules;
            return result;
        }

        public ClientXlink AddXlinkExpansionRules(string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            return EditRules(path, rules, parentRepInfo, (xlink, parsed) => xlink.ExpansionRules.AddRange(
                parsed.Where(r => !xlink.ExpansionRules.Any(e => e.ToString() == r.ToString()))));
        }

        public ClientXlink RemoveXlinkExpansionRules(string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            return EditRules(path, rules, parentRepInfo, (xlink, parsed) =>
                xlink.ExpansionRules.RemoveAll(e => parsed.Any(r => r.ToString() == e.ToString())));
        }

        ClientXlink EditRules(string path, IList<string> rules, RepositoryInfo parentRepInfo,
            Action<ClientXlink, List<XlinkExpansionRule>> change)
        {
            ClientXlink result = Copy(GetXlink(path));
            change(result, new XlinkRulesParser().GetExpansionRules(
                rules, parentRepInfo.GetRepSpec(), result.RepSpec, true, null));
            Keep(PendingWorkspace.ForPath(path), path, result);
            return result;
        }

        static ClientXlink Copy(ClientXlink xlink)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ClientXlink>(Newtonsoft.Json.JsonConvert.SerializeObject(xlink));
        }

        /// <summary>Fills the xlink from the parameters, writes the linked tree at its path and keeps it pending.</summary>
        static ClientXlink Load(PendingWorkspace wk, XlinkParams xlinkParams, ClientXlink xlink)
        {
            RepositoryInfo target = RepositoryState.Resolve(
                xlinkParams.csetSpec.repSpec, xlinkParams.parentRepInfo, xlinkParams.csetSpec.ToString());
            ChangesetState cset = RepositoryState.Of(target).GetChangeset(xlinkParams.csetSpec.csNumber);
            TreeNode root = cset.Tree;
            foreach (string part in xlinkParams.rootPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                root = root.GetChild(part);
                if (root == null || !root.IsDirectory())
                    throw new CmException("CMD_ITEM_DOES_NOT_EXIST", xlinkParams.rootPath);
            }

            xlink.Root = xlinkParams.rootPath;
            xlink.Writable = xlinkParams.bWritable;
            xlink.RelativeServer = xlinkParams.bRelativeServer;
            xlink.RelativeRepository = xlinkParams.bRelativeRepository;
            xlink.RepSpec = target.GetRepSpec();
            xlink.ChangesetId = cset.ChangesetId;
            xlink.ChangesetGuid = cset.GUID;
            if (xlinkParams.expansionRules != null)
                xlink.ExpansionRules = xlinkParams.expansionRules;

            if (Directory.Exists(xlinkParams.path))
                Directory.Delete(xlinkParams.path, true);
            Write(ServerStore.For(target.Server), root, xlinkParams.path);
            Keep(wk, xlinkParams.path, xlink);
            return xlink;
        }

        static void Keep(PendingWorkspace wk, string path, ClientXlink xlink)
        {
            string cmPath = wk.ToCmPath(path);
            WkItem item;
            if (wk.GetView().TryGetValue(cmPath, out item) && item.Node != null && !wk.State.CheckedOut.Contains(item.Node.RevInfo.ItemId))
                wk.State.CheckedOut.Add(item.Node.RevInfo.ItemId);
            wk.State.Xlinks[cmPath] = xlink;
            wk.Save();
        }

        internal static void Write(ServerStore store, TreeNode dir, string fullPath)
        {
            Directory.CreateDirectory(fullPath);
            foreach (TreeNode child in dir.GetChildrenCopy())
            {
                string childPath = Path.Combine(fullPath, child.Name);
                if (child.IsDirectory())
                    Write(store, child, childPath);
                else
                    File.Copy(store.GetBlobPath(child.RevInfo.Hash), childPath, true);
            }
        }
    }
}
