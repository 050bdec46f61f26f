/*
 * Looks up repositories, workspaces, branches, changesets, labels, revisions and shelves through
 * IBaseCommands and a spec resolver. Most lookups follow one pattern: reject an obviously invalid
 * key up front, query, then throw a typed not-found exception if the answer is null. Revision
 * lookups by path build a textual spec from the server path, a selector and the repository spec,
 * parse it with SpecGenerator, and resolve it to an object. GetWorkspaceRepositoryInfo passes its
 * result through unchecked, and GetWorkspaceList only replaces null with an empty array.
 */
using System.Collections;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Api
{
    public class ObjectInfoProvider
    {
        public ObjectInfoProvider(
            IBaseCommands baseCommands,
            ISpecResolverFactory specResolverFactory)
        {
            mBaseCommands = baseCommands;
            mSpecResolverFactory = specResolverFactory;
        }

        /// <summary>
        /// Takes the text after the last slash. "/main/task1" gives "task1", "main" has no slash
        /// and comes back as is, and "/main/" ends with a slash and gives an empty string.
        /// </summary>
        internal static string GetBranchName(string branchFullName)
        {
            if (string.IsNullOrEmpty(branchFullName))
                return string.Empty;

            int lastSlashIdx = branchFullName.LastIndexOf("/");

            if (lastSlashIdx < 0)
                return branchFullName;

            if (lastSlashIdx == branchFullName.Length - 1)
                return string.Empty;

            return branchFullName.Substring(lastSlashIdx + 1);
        }

        internal RepositoryInfo GetRepositoryInfo(
            string repName,
            IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo result = mBaseCommands.GetRepositoryInfo(repName, unityOrgResolver);

            // A null answer becomes RepositoryNotFoundException carrying the requested name.
            if (result == null)
                throw new RepositoryNotFoundException(repName);

            return result;
        }

        internal RepositoryInfo GetRepositoryInfoFromResolvedServer(string repName, string server)
        {
            // The server string goes into the spec as an already resolved server.
            return GetRepositoryInfo(RepositorySpec.BuildFromNameAndResolvedServer(repName, server));
        }

        internal RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec)
        {
            RepositoryInfo result = mBaseCommands.GetRepositoryInfo(
                repSpec.Name, repSpec.Server);

            if (result == null)
                throw new RepositoryNotFoundException(repSpec.ToDisplayString());

            // Stamps the server used for the lookup onto the result before returning it.
            result.SetExplicitResolvedServer(repSpec.Server);
            return result;
        }

        internal RepositoryInfo GetWorkspaceRepositoryInfo(WorkspaceInfo wkInfo)
        {
            // Returns whatever the path lookup gives, null included, without throwing.
            return mBaseCommands.GetRepositoryInfoFromPath(wkInfo.ClientPath);
        }

        internal WorkspaceInfo[] GetWorkspaceList()
        {
            WorkspaceInfo[] wkList = mBaseCommands.GetWorkspaceList();

            if (wkList == null)
                return new WorkspaceInfo[0];

            return wkList;
        }

        internal WorkspaceInfo GetWorkspaceInfo(string wkName)
        {
            // Linear scan that skips null entries; the first workspace whose name matches exactly,
            // case included, wins.
            foreach (WorkspaceInfo wkInfo in GetWorkspaceList())
            {
                if (wkInfo == null)
                    continue;

                if (wkName == wkInfo.Name)
                    return wkInfo;
            }

            throw new WorkspaceNotFoundException(wkName);
        }

        internal BranchInfo GetBranchInfo(
            string branchFullName,
            RepositoryInfo repInfo)
        {
            // Names whose last segment is empty, such as "" or "/main/", fail through
            // GetBranchName without a server call.
            if (string.IsNullOrEmpty(GetBranchName(branchFullName)))
                throw new BranchNotFoundException(branchFullName, repInfo.Name);

            BranchInfo result = mBaseCommands.GetBranch(branchFullName, repInfo);

            if (result == null)
                throw new BranchNotFoundException(branchFullName, repInfo.Name);

            return result;
        }

        internal BranchInfo GetLabelBranchInfo(
            MarkerInfo label, RepositoryInfo repInfo)
        {
            // A label resolves to a branch through its changeset: the label's changeset id gives
            // the changeset, whose BranchId then gives the branch.
            ChangesetInfo changesetInfo = GetChangesetInfo(label.Changeset, repInfo);

            if (changesetInfo == null)
                throw new ChangesetNotFoundException(label.Changeset, repInfo.Name);

            return GetBranchInfo(changesetInfo.BranchId, repInfo);
        }

        internal BranchInfo GetBranchInfo(long branchId, RepositoryInfo repInfo)
        {
            // Negative ids are rejected locally, and the exception names the branch as "brid:"
            // plus the id, for example "brid:-1".
            if (branchId < 0)
                throw new BranchNotFoundException("brid:" + branchId, repInfo.Name);

            BranchInfo result = mBaseCommands.GetBranch(branchId, repInfo);

            if (result == null)
                throw new BranchNotFoundException("brid:" + branchId, repInfo.Name);

            return result;
        }

        internal ChangesetInfo GetChangesetInfo(long csetId, RepositoryInfo repInfo)
        {
            // Negative ids fail before reaching the server.
            if (csetId < 0)
                throw new ChangesetNotFoundException(csetId, repInfo.Name);

            ChangesetInfo result = mBaseCommands.GetChangeset(csetId, repInfo);

            if (result == null)
                throw new ChangesetNotFoundException(csetId, repInfo.Name);

            return result;
        }

        internal ChangesetInfo GetChangesetInfoFromShelveSpec(
            RepositoryInfo repInfo,
            long shelvesetId)
        {
            // Parses "sh:" plus the id into a shelve spec. A spec naming a different repository
            // from repInfo is refused, and one naming no repository is taken as belonging to
            // repInfo.
            ShelveSpec shelveSpec = GetShelveSpec.Get("sh:" + shelvesetId, null);

            if (shelveSpec.repSpec != null &&
                !shelveSpec.repSpec.Equals(repInfo.GetRepSpec()))
            {
                throw new CmException(StringResources.Restore_ShelveIsInDifferentRepository);
            }

            // Uses the shelve number from the parsed spec, not the raw id.
            return GetShelveInfoFromShelvesetId.Get(repInfo, shelveSpec.shNumber);
        }

        internal MarkerInfo GetLabelInfo(
            string labelName, RepositoryInfo repInfo)
        {
            // Null or empty names fail without a server call.
            if (string.IsNullOrEmpty(labelName))
                throw new LabelNotFoundException(labelName, repInfo.Name);

            MarkerInfo result = mBaseCommands.GetLabel(labelName, repInfo);

            if (result == null)
                throw new LabelNotFoundException(labelName, repInfo.Name);

            return result;
        }

        internal RevisionInfo GetRevisionInfo(
            long revId, RepositoryInfo repInfo)
        {
            RevisionInfo result = mBaseCommands.GetRevision(repInfo, revId);

            if (result == null)
                throw new RevisionNotFoundException(revId, repInfo.Name);

            return result;
        }

        internal RepositoryInfo GetDefaultWorkspaceRepository(WorkspaceInfo wkInfo)
        {
            IList repositories = mBaseCommands.GetRepositoriesFromWorkspace(wkInfo);

            // Only the first repository the workspace reports is used; an empty or null list
            // raises RepositoryNotFoundException naming the workspace and its path.
            if (repositories == null || repositories.Count == 0)
                throw new RepositoryNotFoundException(wkInfo.Name, wkInfo.ClientPath);

            return (RepositoryInfo)repositories[0];
        }

        internal ChangesetInfo GetBranchParentChangeset(
            BranchInfo brInfo,
            RepositoryInfo repInfo)
        {
            ChangesetInfo result = mBaseCommands.GetBranchParentChangeset(
                brInfo.Id, repInfo);

            if (result == null)
                throw new ParentChangesetNotFound(brInfo.Name, repInfo.Name);

            return result;
        }

        internal RevisionInfo GetRevisionInfoFromCsetSpec(
            string path,
            long csetId,
            RepositoryInfo repInfo)
        {
            // The spec reads serverpath:<path>#cs:<id>@<repspec>, e.g. serverpath:/src/a.cs#cs:42@
            // followed by the repository spec. A null result becomes ItemNotFoundException naming
            // the changeset.
            RevisionInfo revInfo = GetRevisionFromSpec(
                string.Format("serverpath:{0}#cs:{1}@{2}",
                path, csetId, repInfo.GetRepSpec()),
                repInfo);

            if (revInfo == null)
                throw new ItemNotFoundException(path, "changeset", csetId.ToString(), repInfo.Name);

            return revInfo;
        }

        internal RevisionInfo GetRevisionInfoFromBranchSpec(
            string path,
            string branchName,
            RepositoryInfo repInfo)
        {
            // Same spec form with a br: selector carrying the branch name.
            RevisionInfo revInfo = GetRevisionFromSpec(
                string.Format("serverpath:{0}#br:{1}@{2}",
                path, branchName, repInfo.GetRepSpec()),
                repInfo);

            if (revInfo == null)
                throw new ItemNotFoundException(path, "branch", branchName, repInfo.Name);

            return revInfo;
        }

        internal RevisionInfo GetRevisionInfoFromLabelSpec(
            string path,
            string labelName,
            RepositoryInfo repInfo)
        {
            // Same spec form with an lb: selector carrying the label name.
            RevisionInfo revInfo = GetRevisionFromSpec(
                string.Format("serverpath:{0}#lb:{1}@{2}",
                path, labelName, repInfo.GetRepSpec()),
                repInfo);

            if (revInfo == null)
                throw new ItemNotFoundException(path, "label", labelName, repInfo.Name);

            return revInfo;
        }

        RevisionInfo GetRevisionFromSpec(string spec, RepositoryInfo repInfo)
        {
            SpecGenerator generator = new SpecGenerator(repInfo);
            // A spec that fails to parse yields null here, which the public wrappers turn into
            // ItemNotFoundException.
            BaseRevSpec baseRevSpec = generator.GenRevSpec(false, spec, null);

            if (baseRevSpec == null)
                return null;

            // A new resolver is taken from the factory on each lookup.
            ObjectInfo objInfo = mSpecResolverFactory.GetSpecResolver().GetObjectInfoFromSpec(
                baseRevSpec);

            // A resolved object that is not a revision also yields null.
            return objInfo as RevisionInfo;
        }

        IBaseCommands mBaseCommands;
        ISpecResolverFactory mSpecResolverFactory;
    }
}
