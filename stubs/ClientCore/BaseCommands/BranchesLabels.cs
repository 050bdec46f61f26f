// Stand-in for the vendor's client library: the operations on branches, labels, changesets, attributes and task links, answered from the repository store.
using System.IO;
using Codice.CM.Interfaces;
using Codice.Client.IssueTracker;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    public partial class RepositoryState
    {
        public static RepositoryState Of(RepositoryInfo repInfo)
        {
            return ServerStore.For(repInfo.Server).LoadRepository(repInfo);
        }

        /// <summary>Loads the repository, applies the change and saves it.</summary>
        public static T Edit<T>(RepositoryInfo repInfo, Func<RepositoryState, T> change)
        {
            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState state = store.LoadRepository(repInfo);
            T result = change(state);
            store.SaveRepository(repInfo, state);
            return result;
        }

        /// <summary>The repository a spec names, or the default one when it names none.</summary>
        public static RepositoryInfo Resolve(RepositorySpec repSpec, RepositoryInfo defaultRep, string specText)
        {
            if (repSpec == null && defaultRep == null)
                throw new CmException("NO_REP_FOR_CLIENT_SPEC", specText, specText + "@default@localhost:8087");

            RepositoryInfo result = repSpec == null ? defaultRep : RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            if (result == null)
                throw new CmException("REP_NOT_FOUND", repSpec.ToString());

            return result;
        }

        public IEnumerable<TreeNodePath> Walk(TreeNode node, string path)
        {
            yield return new TreeNodePath(path, node);

            foreach (TreeNode child in node.GetChildrenCopy())
                foreach (TreeNodePath result in Walk(child, path.TrimEnd('/') + "/" + child.Name))
                    yield return result;
        }

        public string GetOwnerName(SEID owner)
        {
            return owner == null ? string.Empty : UserInfo.Get().GetNameFromSeidOnDefaultServer(owner);
        }
    }

    public class TreeNodePath
    {
        public TreeNodePath(string path, TreeNode node) { Path = path; Node = node; }

        public string Path;
        public TreeNode Node;
    }

    public class BranchHandler : IBranchHandler
    {
        public BranchHandler(string server) { mServer = server; }

        public BranchInfo GetBranchInfo(long repId, long branchId)
        {
            return Load(repId).Branches.FirstOrDefault(b => b.Id == branchId);
        }

        public List<BranchInfo> GetBranchInfos(long repId, IEnumerable<long> branchIds)
        {
            RepositoryState state = Load(repId);
            return branchIds.Select(id => state.Branches.FirstOrDefault(b => b.Id == id)).Where(b => b != null).ToList();
        }

        public BranchInfo GetMainBranch(long repId)
        {
            return Load(repId).FindBranch("/main");
        }

        RepositoryState Load(long repId)
        {
            RepositoryInfo repInfo = ServerStore.For(mServer).GetRepositories().FirstOrDefault(r => r.Id.id == repId);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", repId);

            return RepositoryState.Of(repInfo);
        }

        readonly string mServer;
    }
}

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        public Codice.CM.Interfaces.IBranchHandler GetBranchHandler(string server)
        {
            return new Store.BranchHandler(server);
        }
    }

    public partial class SpecResolver
    {
        /// <summary>The branch, changeset, label or shelve a spec names; null when it does not exist.</summary>
        public ObjectInfo GetObjectInfoFromSpec(ObjectSpec spec)
        {
            RepObjectSpec repObjectSpec = spec as RepObjectSpec;

            if (repObjectSpec == null)
                return ResolveRevision((BaseRevSpec)spec, null);

            RepositoryState state = RepositoryState.Of(
                RepositoryState.Resolve(repObjectSpec.repSpec, mDefaultRep, spec.ToString()));

            if (spec is ChangesetSpec)
                return state.FindChangeset(((ChangesetSpec)spec).csNumber);

            if (spec is MarkerSpec)
                return state.FindLabel(((MarkerSpec)spec).markerName);

            if (spec is BranchNameSpec)
                return state.FindBranch(((BranchNameSpec)spec).brName);

            if (spec is ShelveSpec)
                return state.FindChangesetOrShelve(-((ShelveSpec)spec).shNumber);

            throw new NotImplementedException();
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public partial class BaseCommandsImpl
    {
        public BranchInfo GetBranch(string branchFullName, RepositoryInfo repInfo)
        {
            return RepositoryState.Of(repInfo).FindBranch(branchFullName);
        }

        public BranchInfo GetBranch(long branchId, RepositoryInfo repInfo)
        {
            return RepositoryState.Of(repInfo).Branches.FirstOrDefault(b => b.Id == branchId);
        }

        public BranchInfo CreateBranch(RepositoryInfo repInfo, string name, long parentBranchId, long changesetId, string comment)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.mkbranch,
                () => RepositoryState.Edit(repInfo, s => s.CreateBranch(name, parentBranchId, changesetId, comment, repInfo.Id)),
                null, "CM_BRANCH_NAME", name, "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public BranchInfo RenameBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchFullName, string newName)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.rnbranch,
                () => RepositoryState.Edit(repInfo, s => s.RenameBranch(s.GetBranch(branchFullName), newName)),
                null, "CM_BRANCH_NAME", branchFullName, "CM_BRANCH_NEW_NAME", newName, "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public void DeleteBranch(WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchFullName, int flags)
        {
            TriggerRunner.Around(repInfo.Server, EnumTriggerType.rmbranch,
                () => RepositoryState.Edit(repInfo, s => { s.DeleteBranch(s.GetBranch(branchFullName)); return 0; }),
                null, "CM_BRANCH_NAME", branchFullName, "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public ChangesetInfo GetChangeset(long changesetId, RepositoryInfo repInfo)
        {
            ChangesetState cset = RepositoryState.Of(repInfo).FindChangeset(changesetId);
            return cset == null ? null : ToInfo(cset);
        }

        public ChangesetInfo GetBranchParentChangeset(long branchId, RepositoryInfo repInfo)
        {
            RepositoryState state = RepositoryState.Of(repInfo);
            BranchInfo branch = state.Branches.FirstOrDefault(b => b.Id == branchId);
            ChangesetState cset = branch == null ? null : state.FindChangeset(branch.BaseChangeset);
            return cset == null ? null : ToInfo(cset);
        }

        public MarkerInfo GetLabel(string labelName, RepositoryInfo repInfo)
        {
            return RepositoryState.Of(repInfo).FindLabel(labelName);
        }

        public MarkerInfo MkLabel(RepositoryInfo repInfo, string labelName, long changesetId, string comment)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.mklabel,
                () => RepositoryState.Edit(repInfo, s => s.CreateLabel(labelName, changesetId, comment, repInfo.Id)),
                null, "CM_LABEL_NAME", labelName, "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public MarkerInfo RenameLabel(RepositoryInfo repInfo, long labelId, string newName)
        {
            return TriggerRunner.Around(repInfo.Server, EnumTriggerType.rnlabel,
                () => RepositoryState.Edit(repInfo, s => s.RenameLabel(labelId, newName)), null,
                "CM_LABEL_NEW_NAME", newName, "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public void RemoveLabel(RepositoryInfo repInfo, long labelId)
        {
            TriggerRunner.Around(repInfo.Server, EnumTriggerType.rmlabel,
                () => RepositoryState.Edit(repInfo, s => { s.RemoveLabel(labelId); return 0; }), null,
                "CM_REPOSITORY_NAME", repInfo.Name);
        }

        public IList<ClientXlink> GetXlinksInChangesetTree(RepositoryInfo repInfo, long changesetId)
        {
            RepositoryState state = RepositoryState.Of(repInfo);
            ChangesetState cset = state.GetChangeset(changesetId);

            return state.Walk(cset.Tree, "/")
                .Where(n => XlinkTreeNode.IsXlinkNode(n.Node))
                .Select(n => XlinkTreeNode.GetXlink(n.Node))
                .ToList();
        }

        /// <summary>Labels the changeset each xlink points to, in its repository (relative ones on this server).</summary>
        public void MkLabelInAllXlinkedRepositories(string labelName, string comment, IList<ClientXlink> xlinks)
        {
            foreach (ClientXlink xlink in xlinks)
            {
                RepositoryInfo target = RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec);

                if (target == null)
                    throw new CmException("REP_NOT_FOUND", xlink.RepSpec.ToString());

                MkLabel(target, labelName, xlink.ChangesetId, comment);
                MkLabelInAllXlinkedRepositories(labelName, comment, GetXlinksInChangesetTree(target, xlink.ChangesetId));
            }
        }

        internal static ChangesetInfo ToInfo(ChangesetState cset)
        {
            return new ChangesetInfo
            {
                Id = cset.Id,
                ChangesetId = cset.ChangesetId,
                ParentId = cset.ParentId,
                BranchId = cset.BranchId,
                RootRevisionId = cset.RootRevisionId,
                RepId = cset.RepId,
                GUID = cset.GUID,
                Owner = cset.Owner,
                Comment = cset.Comment,
                UtcTimeStamp = cset.UtcTimeStamp,
            };
        }

        static MarkerExtendedInfo ToExtended(RepositoryState state, MarkerInfo label)
        {
            return new MarkerExtendedInfo
            {
                Id = label.Id,
                Name = label.Name,
                Changeset = label.Changeset,
                BranchId = label.BranchId,
                BranchName = state.Branches.First(b => b.Id == label.BranchId).Name,
                RepId = label.RepId,
                GUID = label.GUID,
                Owner = label.Owner,
                Comment = label.Comment,
                UtcTimeStamp = label.UtcTimeStamp,
            };
        }
    }

    /// <summary>Branch operations; specs without a repository work on the given repository.</summary>
    public class BranchCmdImpl : NotifierCmdImpl
    {
        public BranchCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>Starts at the changeset or label given, else at the parent's head.</summary>
        public BranchInfo CreateBranch(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchSpec, string changesetSpec, string labelSpec,
            string comment, IUnityOrgResolver unityOrgResolver)
        {
            BranchNameSpec spec = ParseBranch(repInfo, branchSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, branchSpec);
            RepositoryState state = RepositoryState.Of(target);

            string parentName = spec.brName.Substring(0, spec.brName.LastIndexOf('/'));
            BranchInfo parent = parentName == string.Empty ? null : state.GetBranch(parentName);
            long changesetId;

            if (changesetSpec != null)
            {
                ChangesetSpec csSpec = new SpecGenerator(target).GenChangesetSpec(false, changesetSpec, unityOrgResolver);
                if (csSpec == null)
                    throw new CmClientException("INCORRECTSPEC", changesetSpec);
                changesetId = csSpec.csNumber;
            }
            else if (labelSpec != null)
            {
                MarkerSpec lbSpec = new SpecGenerator(target).GenMarkerSpec(false, labelSpec, unityOrgResolver);
                MarkerInfo label = lbSpec == null ? null : state.FindLabel(lbSpec.markerName);
                if (label == null)
                    throw new CmException("LABEL_DOESNTEXIST", labelSpec);
                changesetId = label.Changeset;
            }
            else
            {
                changesetId = parent == null ? 0 : parent.Changeset;
            }

            return TriggerRunner.Around(target.Server, EnumTriggerType.mkbranch, () => RepositoryState.Edit(target, s =>
                s.CreateBranch(spec.brName.Substring(parentName.Length + 1), parent == null ? -1 : parent.Id,
                    changesetId, comment, target.Id)), mNotifier, "CM_BRANCH_NAME", spec.brName, "CM_REPOSITORY_NAME", target.Name);
        }

        public void RenameBranch(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string branchSpec,
            string newName,
            IUnityOrgResolver unityOrgResolver)
        {
            BranchNameSpec spec = ParseBranch(repInfo, branchSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, branchSpec);
            TriggerRunner.Around(target.Server, EnumTriggerType.rnbranch,
                () => RepositoryState.Edit(target, s => s.RenameBranch(s.GetBranch(spec.brName), newName)), mNotifier,
                "CM_BRANCH_NAME", spec.brName, "CM_BRANCH_NEW_NAME", newName, "CM_REPOSITORY_NAME", target.Name);
        }

        public void DeleteBranches(RepositoryInfo repInfo, List<string> branchSpecs, IUnityOrgResolver unityOrgResolver)
        {
            foreach (string branchSpec in branchSpecs)
            {
                BranchNameSpec spec = ParseBranch(repInfo, branchSpec, unityOrgResolver);
                RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, branchSpec);
                TriggerRunner.Around(target.Server, EnumTriggerType.rmbranch,
                    () => RepositoryState.Edit(target, s => { s.DeleteBranch(s.GetBranch(spec.brName)); return 0; }),
                    mNotifier, "CM_BRANCH_NAME", spec.brName, "CM_REPOSITORY_NAME", target.Name);
            }
        }

        public void HideBranches(
            RepositoryInfo repInfo,
            List<string> branchSpecs,
            IUnityOrgResolver unityOrgResolver)
        {
            SetHidden(repInfo, branchSpecs, true, unityOrgResolver);
        }

        public void UnhideBranches(
            RepositoryInfo repInfo,
            List<string> branchSpecs,
            IUnityOrgResolver unityOrgResolver)
        {
            SetHidden(repInfo, branchSpecs, false, unityOrgResolver);
        }

        /// <summary>The visible branches of the repository.</summary>
        public List<BranchInfo> GetBranches(RepositoryInfo repInfo)
        {
            return RepositoryState.Of(repInfo).Branches.Where(b => !b.IsHidden).ToList();
        }

        /// <summary>Where the branch starts, the merges into it and out of it, and the labels of those changesets.</summary>
        public BranchHistory GetBranchHistory(
            RepositoryInfo repInfo, string branchSpec, IUnityOrgResolver unityOrgResolver, out RepositorySpec repSpec)
        {
            BranchNameSpec spec = ParseBranch(repInfo, branchSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, branchSpec);
            RepositoryState state = RepositoryState.Of(target);
            BranchInfo branch = state.GetBranch(spec.brName);
            // A branch with no base changeset (/main) starts at its first changeset.
            ChangesetState start = state.FindChangeset(branch.BaseChangeset) ??
                state.Changesets.Where(c => c.BranchId == branch.Id).OrderBy(c => c.ChangesetId).First();

            BranchHistory result = new BranchHistory
            {
                Branch = branch,
                CreationPoint = new BranchHistoryEntry
                {
                    OperationType = BranchHistoryEntryType.CreationPoint,
                    Source = BaseCommandsImpl.ToInfo(start),
                },
            };

            result.ChangesetLabels[start.GUID] = state.Labels.Where(l => l.Changeset == start.ChangesetId).ToList();

            foreach (ChangesetState dst in state.Changesets.OrderBy(c => c.ChangesetId))
                foreach (StoredMergeLink link in dst.MergeLinks)
                {
                    ChangesetState src = state.FindChangeset(link.SourceChangesetId);
                    if (src == null || (dst.BranchId != branch.Id && src.BranchId != branch.Id))
                        continue;
                    result.Entries.Add(new MergeHistoryEntry
                    {
                        OperationType = dst.BranchId == branch.Id ? BranchHistoryEntryType.MergeFrom : BranchHistoryEntryType.MergeTo,
                        Source = BaseCommandsImpl.ToInfo(src),
                        Destination = BaseCommandsImpl.ToInfo(dst),
                        BaseChangeset = link.BaseChangesetId < 0 ? null : BaseCommandsImpl.ToInfo(state.GetChangeset(link.BaseChangesetId)),
                        MergeType = link.Type,
                    });
                    foreach (ChangesetState cset in new[] { src, dst })
                        result.ChangesetLabels[cset.GUID] = state.Labels.Where(l => l.Changeset == cset.ChangesetId).ToList();
                }

            repSpec = target.GetRepSpec();
            return result;
        }

        /// <summary>
        /// For each workspace path, the latest other branch that changed its item since it started
        /// and is not merged into the workspace's changeset yet.
        /// </summary>
        public Dictionary<string, MergeNeededBranchResult> GetMergeNeededBranches(
            WorkspaceInfo wkInfo,
            List<string> paths)
        {
            WorkspaceState wkState = WorkspaceStore.Load(wkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(wkState);
            RepositoryState state = RepositoryState.Of(repInfo);
            long wkBranchId = state.GetChangeset(wkState.ChangesetId).BranchId;
            HashSet<long> merged = state.GetAncestors(wkState.ChangesetId);
            Dictionary<string, MergeNeededBranchResult> result = new Dictionary<string, MergeNeededBranchResult>();

            foreach (string path in paths)
            {
                string cmPath = "/" + Path.GetRelativePath(wkInfo.ClientPath, Path.GetFullPath(path))
                    .Replace('\\', '/').TrimStart('.', '/');
                TreeNodePath item = state.Walk(wkState.Tree, "/").FirstOrDefault(n => n.Path == cmPath);

                if (item == null)
                    throw new CmException("ITEM_NOT_FOUND", path);

                BranchInfo branch = state.Branches
                    .Where(b => b.Id != wkBranchId && b.Changeset != b.BaseChangeset && !merged.Contains(b.Changeset) &&
                        GetRevisionId(state, b.Changeset, item.Node.RevInfo.ItemId) !=
                        GetRevisionId(state, b.BaseChangeset, item.Node.RevInfo.ItemId))
                    .OrderByDescending(b => b.Changeset)
                    .FirstOrDefault();

                if (branch != null)
                    result[path] = new MergeNeededBranchResult
                    {
                        Branch = branch, RepId = repInfo.Id, RepName = repInfo.Name, RepServer = repInfo.Server,
                    };
            }

            return result;
        }

        static long GetRevisionId(RepositoryState state, long changesetId, long itemId)
        {
            ChangesetState cset = state.FindChangeset(changesetId);
            TreeNodePath node = cset == null ? null :
                state.Walk(cset.Tree, "/").FirstOrDefault(n => n.Node.RevInfo.ItemId == itemId);
            return node == null ? -1 : node.Node.RevInfo.Id;
        }

        void SetHidden(RepositoryInfo repInfo, List<string> branchSpecs, bool bHidden, IUnityOrgResolver unityOrgResolver)
        {
            foreach (string branchSpec in branchSpecs)
            {
                BranchNameSpec spec = ParseBranch(repInfo, branchSpec, unityOrgResolver);
                RepositoryState.Edit(RepositoryState.Resolve(spec.repSpec, repInfo, branchSpec),
                    s => s.GetBranch(spec.brName).IsHidden = bHidden);
            }
        }

        internal static BranchNameSpec ParseBranch(RepositoryInfo repInfo, string branchSpec, IUnityOrgResolver unityOrgResolver)
        {
            BranchNameSpec result = new SpecGenerator(repInfo).GenBranchSpec(false, branchSpec, unityOrgResolver) as BranchNameSpec;

            if (result == null)
                throw new CmException("INCORRECT_BR_CLIENT_SPEC", branchSpec);

            return result;
        }
    }

    /// <summary>Label operations; specs without a repository work on the given repository.</summary>
    public class LabelCmdImpl : NotifierCmdImpl
    {
        public LabelCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>On the changeset given, else on the workspace's changeset; with bAllXlinks also in the xlinked repositories.</summary>
        public MarkerInfo CreateLabel(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string labelSpec, string changesetSpec,
            string comment, bool bAllXlinks, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec spec = ParseLabel(repInfo, labelSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, labelSpec);
            long changesetId;

            if (changesetSpec != null)
            {
                ChangesetSpec csSpec = new SpecGenerator(target).GenChangesetSpec(false, changesetSpec, unityOrgResolver);
                if (csSpec == null)
                    throw new CmClientException("INCORRECTSPEC", changesetSpec);
                changesetId = csSpec.csNumber;
            }
            else if (wkInfo != null)
            {
                changesetId = WorkspaceStore.Load(wkInfo).ChangesetId;
            }
            else
            {
                throw new CmException("NO_REP_FOR_CLIENT_SPEC", "cs:", "cs:0@" + target.GetRepSpec());
            }

            BaseCommandsImpl baseCommands = new BaseCommandsImpl();
            MarkerInfo result = baseCommands.MkLabel(target, spec.markerName, changesetId, comment);

            if (bAllXlinks)
                baseCommands.MkLabelInAllXlinkedRepositories(
                    spec.markerName, comment, baseCommands.GetXlinksInChangesetTree(target, changesetId));

            return result;
        }

        public void DeleteLabel(RepositoryInfo repInfo, string labelSpec, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec spec = ParseLabel(repInfo, labelSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, labelSpec);
            TriggerRunner.Around(target.Server, EnumTriggerType.rmlabel,
                () => RepositoryState.Edit(target, s => { s.RemoveLabel(GetLabel(s, spec.markerName).Id); return 0; }),
                mNotifier, "CM_LABEL_NAME", spec.markerName, "CM_REPOSITORY_NAME", target.Name);
        }

        public MarkerInfo RenameLabel(RepositoryInfo repInfo, string labelSpec, string newName, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec spec = ParseLabel(repInfo, labelSpec, unityOrgResolver);
            RepositoryInfo target = RepositoryState.Resolve(spec.repSpec, repInfo, labelSpec);
            return TriggerRunner.Around(target.Server, EnumTriggerType.rnlabel,
                () => RepositoryState.Edit(target, s => s.RenameLabel(GetLabel(s, spec.markerName).Id, newName)), mNotifier,
                "CM_LABEL_NAME", spec.markerName, "CM_LABEL_NEW_NAME", newName, "CM_REPOSITORY_NAME", target.Name);
        }

        static MarkerInfo GetLabel(RepositoryState state, string name)
        {
            MarkerInfo result = state.FindLabel(name);

            if (result == null)
                throw new CmException("LABEL_DOESNTEXIST", name);

            return result;
        }

        static MarkerSpec ParseLabel(RepositoryInfo repInfo, string labelSpec, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec result = new SpecGenerator(repInfo).GenMarkerSpec(false, labelSpec, unityOrgResolver);

            if (result == null)
                throw new CmException("INCORRECT_LB_CLIENT_SPEC", labelSpec);

            return result;
        }
    }

    /// <summary>Attributes ("att:name[@rep[@server]]") and their values on branches, changesets and labels.</summary>
    public class AttributeCmdImpl : NotifierCmdImpl
    {
        public AttributeCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void CreateAttribute(RepositoryInfo repInfo, string attributeSpec, string comment, IUnityOrgResolver unityOrgResolver)
        {
            string name;
            RepositoryState.Edit(Parse(repInfo, attributeSpec, unityOrgResolver, out name),
                s => s.CreateAttribute(name, comment, repInfo == null ? default(RepId) : repInfo.Id));
        }

        public void DeleteAttribute(RepositoryInfo repInfo, string attributeSpec, IUnityOrgResolver unityOrgResolver)
        {
            string name;
            RepositoryState.Edit(Parse(repInfo, attributeSpec, unityOrgResolver, out name),
                s => s.Attributes.Remove(s.GetAttribute(name)));
        }

        public void RenameAttribute(RepositoryInfo repInfo, string attributeSpec, string newName, IUnityOrgResolver unityOrgResolver)
        {
            string name;
            RepositoryState.Edit(Parse(repInfo, attributeSpec, unityOrgResolver, out name),
                s => { s.RenameAttribute(name, newName); return 0; });
        }

        public void EditAttributeComment(RepositoryInfo repInfo, string attributeSpec, string comment, IUnityOrgResolver unityOrgResolver)
        {
            string name;
            RepositoryState.Edit(Parse(repInfo, attributeSpec, unityOrgResolver, out name),
                s => s.GetAttribute(name).Comment = comment);
        }

        /// <summary>value null removes the attribute from the object.</summary>
        public void SetAttribute(
            RepositoryInfo repInfo, string attributeSpec, string objectSpec, string value, IUnityOrgResolver unityOrgResolver)
        {
            string name;
            RepositoryInfo target = Parse(repInfo, attributeSpec, unityOrgResolver, out name);
            RepObjectSpec spec = new SpecGenerator(target).GetRepObjectSpec(objectSpec, unityOrgResolver);

            if (spec == null)
                throw new CmClientException("INCORRECTSPEC", objectSpec);

            ObjectInfo objectInfo = new SpecResolver(target).GetObjectInfoFromSpec(spec);

            if (objectInfo == null)
                throw new CmException("OBJECT_SPEC_NOT_FOUND", objectSpec);

            RepositoryState.Edit(target, s =>
            {
                AttributeState attribute = s.GetAttribute(name);

                if (value != null)
                    attribute.Values[objectInfo.Id] = value;
                else if (!attribute.Values.Remove(objectInfo.Id))
                    throw new CmException("ATTRIBUTE_NOT_SET", name, objectSpec);

                return 0;
            });
        }

        static RepositoryInfo Parse(RepositoryInfo repInfo, string attributeSpec, IUnityOrgResolver unityOrgResolver, out string name)
        {
            if (attributeSpec == null || !attributeSpec.StartsWith("att:") || attributeSpec.Length == 4)
                throw new CmClientException("INCORRECTSPEC", attributeSpec);

            string text = attributeSpec.Substring(4);
            int at = text.IndexOf('@');
            name = at < 0 ? text : text.Substring(0, at);
            RepositorySpec repSpec = at < 0 ? null : new SpecGenerator(repInfo).GenRepositorySpec(false, text.Substring(at + 1), unityOrgResolver);

            return RepositoryState.Resolve(repSpec, repInfo, attributeSpec);
        }
    }

    /// <summary>Moves, deletes and comments changesets; links them to issue-tracker tasks.</summary>
    public class ChangesetCmdImpl : NotifierCmdImpl
    {
        public ChangesetCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void MoveChangeset(RepositoryInfo repInfo, string changesetSpec, string branchSpec, IUnityOrgResolver unityOrgResolver)
        {
            Edit(repInfo, changesetSpec, unityOrgResolver, (s, cset) =>
                s.MoveChangeset(cset, s.GetBranch(BranchCmdImpl.ParseBranch(repInfo, branchSpec, unityOrgResolver).brName)));
        }

        public void DeleteChangeset(RepositoryInfo repInfo, string changesetSpec, IUnityOrgResolver unityOrgResolver)
        {
            Edit(repInfo, changesetSpec, unityOrgResolver, (s, cset) => s.DeleteChangeset(cset));
        }

        public void EditComment(RepositoryInfo repInfo, string changesetSpec, string comment, IUnityOrgResolver unityOrgResolver)
        {
            Edit(repInfo, changesetSpec, unityOrgResolver, (s, cset) => cset.Comment = comment);
        }

        public void LinkTask(RepositoryInfo repInfo, string changesetSpec, string taskId, IUnityOrgResolver unityOrgResolver)
        {
            Edit(repInfo, changesetSpec, unityOrgResolver, (s, cset) =>
            {
                if (!cset.Tasks.Contains(taskId))
                    cset.Tasks.Add(taskId);
            });
        }

        static void Edit(RepositoryInfo repInfo, string changesetSpec, IUnityOrgResolver unityOrgResolver,
            Action<RepositoryState, ChangesetState> change)
        {
            ChangesetSpec spec = new SpecGenerator(repInfo).GenChangesetSpec(false, changesetSpec, unityOrgResolver);

            if (spec == null)
                throw new CmClientException("INCORRECTSPEC", changesetSpec);

            RepositoryState.Edit(RepositoryState.Resolve(spec.repSpec, repInfo, changesetSpec), s =>
            {
                change(s, s.GetChangeset(spec.csNumber));
                return 0;
            });
        }
    }

    /// <summary>Finds the branches linked to an issue-tracker task.</summary>
    public class GetTaskBranchesCmdImpl : NotifierCmdImpl
    {
        public GetTaskBranchesCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>The branches with a changeset linked to the task, or (task on branch) named prefix + task.</summary>
        public List<TaskBranchResult> GetTaskBranches(WorkspaceInfo wkInfo, string taskId)
        {
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo));
            RepositoryState state = RepositoryState.Of(repInfo);
            IssueTrackerExtension tracker = IssueTrackerExtensionCache.GetIssueTracker(GlobalConfig.Instance, wkInfo.ClientPath);
            string taskBranchName = tracker != null && tracker.WorkingMode == ExtensionWorkingMode.TaskOnBranch ?
                tracker.AttributePrefix + taskId : null;

            return state.Branches
                .Where(b => b.Name.Substring(b.Name.LastIndexOf('/') + 1) == taskBranchName ||
                    state.Changesets.Any(c => c.BranchId == b.Id && c.Tasks.Contains(taskId)))
                .Select(b => new TaskBranchResult { Branch = b, Repository = repInfo })
                .ToList();
        }
    }

    /// <summary>Branch explorer data: the branches and changesets, their tree and a layout of it.</summary>
    public class BrExCmdImpl : NotifierCmdImpl
    {
        public BrExCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        /// <summary>One line per branch: name, parent, base changeset and its changesets.</summary>
        public void GetExplorerDataSet(RepositoryInfo repInfo)
        {
            foreach (ExplorerBranch branch in GetBranches(RepositoryState.Of(repInfo)))
                mNotifier.NotifyMessage(string.Format("br:{0} parent:{1} base:{2} cs:{3}",
                    branch.Name, branch.Parent, branch.Base, string.Join(",", branch.Changesets)));
        }

        /// <summary>The branches with their changesets and the workspace's changeset, as JSON.</summary>
        public void GetExplorerTree(WorkspaceInfo wkInfo, RepositoryInfo repInfo, string outputFile)
        {
            ExplorerTree tree = new ExplorerTree
            {
                Branches = GetBranches(RepositoryState.Of(repInfo)),
                Current = WorkspaceStore.Load(wkInfo).ChangesetId,
            };
            Write(outputFile, JsonConvert.SerializeObject(tree, Formatting.Indented));
        }

        /// <summary>Places each changeset of a tree: its branch's row (in tree order) and its number as column.</summary>
        public void GetLayoutFromExplorerTree(RepositoryInfo repInfo, string treeFile, string outputFile)
        {
            if (treeFile == null || !File.Exists(treeFile))
                throw new CmClientException("FILE_NOT_FOUND", treeFile);

            ExplorerTree tree = JsonConvert.DeserializeObject<ExplorerTree>(File.ReadAllText(treeFile));
            StringBuilder result = new StringBuilder();

            for (int row = 0; row < tree.Branches.Count; row++)
                foreach (long cs in tree.Branches[row].Changesets)
                    result.AppendLine(string.Format("cs:{0} row:{1} column:{2}{3}",
                        cs, row, cs, cs == tree.Current ? " current" : string.Empty));

            Write(outputFile, result.ToString());
        }

        void Write(string outputFile, string text)
        {
            if (string.IsNullOrEmpty(outputFile))
                mNotifier.NotifyMessage(text.TrimEnd());
            else
                File.WriteAllText(outputFile, text);
        }

        static List<ExplorerBranch> GetBranches(RepositoryState state)
        {
            return state.Branches.Select(b => new ExplorerBranch
            {
                Name = b.Name,
                Parent = state.Branches.Where(p => p.Id == b.ParentBranch).Select(p => p.Name).FirstOrDefault() ?? string.Empty,
                Base = b.BaseChangeset,
                Changesets = state.Changesets.Where(c => c.BranchId == b.Id).Select(c => c.ChangesetId).OrderBy(n => n).ToList(),
            }).ToList();
        }

        class ExplorerTree
        {
            public List<ExplorerBranch> Branches;
            public long Current;
        }

        class ExplorerBranch
        {
            public string Name;
            public string Parent;
            public long Base;
            public List<long> Changesets;
        }
    }
}
