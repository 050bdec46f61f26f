// Stand-in for the vendor's client library: the workspace and selector handlers, answered from the workspace store.
using Codice.CM.Common.Selectors;

namespace Codice.Client.Common.Store
{
    public partial class WorkspaceHandler : IWorkspaceHandler
    {
        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return string.IsNullOrEmpty(path) ? null : WorkspaceStore.FindByPath(path);
        }

        public WorkspaceInfo GetWorkspaceFromName(string name)
        {
            return WorkspaceStore.FindByName(name);
        }

        public WorkspaceInfo GetWorkspaceInfoFromPath(string path)
        {
            return GetWorkspaceFromPath(path);
        }

        public WorkspaceInfo GetWorkspaceInfoFromName(string name)
        {
            return GetWorkspaceFromName(name);
        }

        public WorkspaceInfo MoveWorkspace(WorkspaceInfo wkInfo, string newPath)
        {
            return WorkspaceStore.Move(wkInfo, newPath);
        }
    }

    /// <summary>
    /// A workspace's selector: its rule for the repository it loads, named as it is now; the
    /// equivalent one pins a branch rule to the loaded changeset.
    /// </summary>
    public class SelectorHandler : ISelectorHandler
    {
        public WorkspaceSelector GetSelector(WorkspaceInfo wkInfo, bool bUseEquivalent)
        {
            WorkspaceState state = WorkspaceStore.Load(wkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(state);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", state.RepositoryId.ToString());

            RepositorySelector rep = new RepositorySelector(SelectorBuilder.GetRepositoryName(repInfo));
            rep.items.Add(bUseEquivalent && state.Rule.branch != null
                ? new ItemSelector(state.Rule.path)
                {
                    branch = new BranchSelector(state.Rule.branch.name, state.ChangesetId.ToString()),
                }
                : state.Rule);

            WorkspaceSelector result = new WorkspaceSelector();
            result.Selectors.Add(rep);
            return result;
        }

        public WorkspaceSelector GetSelectorFromText(string selectorText, bool bCheckSyntax)
        {
            return SelectorManager.ParseSelector(selectorText);
        }

        public string GetSelectorText(WorkspaceInfo wkInfo)
        {
            return GetSelector(wkInfo, false).ToString();
        }
    }
}
