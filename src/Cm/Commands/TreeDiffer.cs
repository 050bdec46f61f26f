/*
 * Resolves user specs into a source and destination changeset id and computes the tree differences
 * between them. DiffOneSpec first tries a branch, spanning from its base changeset (parent, or the
 * parent-branch common ancestor with --integration) to its head. Failing that, it tries a
 * changeset, label or shelve diffed against its parent changeset. DiffTwoSpecs resolves both specs
 * as changeset, label or shelve and requires one repository. Both return null when a spec is not
 * of these kinds, letting DiffCmd fall back, but throw when a recognized spec names a missing
 * object.
 */
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.BaseCommands.Irep;
using Codice.CM.Common.Merge;

namespace Codice.Client.Cm.Commands
{
    internal class TreeDiffer
    {
        /// <summary>
        /// The spec generator and resolver are both built from the default repository and reused
        /// for every spec this instance resolves.
        /// </summary>
        internal TreeDiffer(
            RepositoryInfo defaultRepInfo,
            WorkspaceInfo wkInfo,
            Flags flags,
            ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mFlags = flags;
            mNotifier = notifier;

            mSpg = new SpecGenerator(defaultRepInfo);
            mSpr = new SpecResolver(defaultRepInfo);
        }

        /// <summary>
        /// Branch specs are tried before changeset-like specs, so a string accepted as a branch
        /// spec never reaches the changeset, label or shelve lookup.
        /// </summary>
        internal Result DiffOneSpec(string spec, IUnityOrgResolver unityOrgResolver)
        {
            BranchDiffInfo branchDiff =
                BuildBranchDiff(mSpg, mSpr, spec, mFlags.ShowPendingChangesToIntegrate, unityOrgResolver);

            if (branchDiff != null)
            {
                // The diff runs from the branch's base changeset to its head. Branch info is
                // passed so --clean can take effect.
                return Diff(
                    branchDiff.BaseChangesetId,
                    branchDiff.Branch.Changeset,
                    branchDiff.Branch,
                    branchDiff.RepInfo);
            }

            RepositoryInfo repInfo;

            ChangesetInfo csetInfo = GetChangesetSpec(spec, unityOrgResolver, out repInfo);

            if (csetInfo == null)
                return null;

            // The parent is looked up on the repository's server. A changeset without a parent
            // throws rather than returning null, so no fallback happens.
            ChangesetInfo parent = CmConnection.Get().GetItemHandler(
                repInfo.Server).GetChangesetInfo(repInfo.Id, csetInfo.ParentId);

            if (parent == null)
                throw new CmClientException("CANT_DIFF_CSET_NO_PARENT", spec);

            // No branch info here, so --clean has no effect on changeset, label or shelve diffs.
            return Diff(parent.ChangesetId, csetInfo.ChangesetId, null, repInfo);
        }

        internal Result DiffTwoSpecs(string spec1, string spec2, IUnityOrgResolver unityOrgResolver)
        {
            // An empty second spec goes to ExceptIncorrectSpec before anything is resolved.
            if (string.IsNullOrEmpty(spec2))
                mSpg.ExceptIncorrectSpec(spec2);

            RepositoryInfo repInfo1;
            ChangesetInfo csetInfo1 = GetChangesetSpec(spec1, unityOrgResolver, out repInfo1);

            // Null from either spec means it is not changeset-like, so the caller may try another
            // interpretation.
            if (csetInfo1 == null)
                return null;

            RepositoryInfo repInfo2;
            ChangesetInfo csetInfo2 = GetChangesetSpec(spec2, unityOrgResolver, out repInfo2);

            if (csetInfo2 == null)
                return null;

            // Both null counts as equal; otherwise Equals decides.
            if (!AreEqualRepositoryInfos(repInfo1, repInfo2))
                throw new CmClientException("MUST_BE_ON_SAME_REP", spec1, spec2);

            // Argument order sets direction: "cs:12 cs:10" diffs from 12 to 10.
            return Diff(csetInfo1.ChangesetId, csetInfo2.ChangesetId, null, repInfo1);
        }

        /// <summary>
        /// Returns null only when the string is not a branch spec; an existing spec whose branch
        /// cannot be found throws BR_NOT_FOUND.
        /// </summary>
        static BranchDiffInfo BuildBranchDiff(
            SpecGenerator specGenerator,
            SpecResolver specResolver,
            string specString,
            bool bShowPendingChangesToIntegrate,
            IUnityOrgResolver unityOrgResolver)
        {
            BranchSpec branchSpec = specGenerator.GenBranchSpec(true, specString, unityOrgResolver);
            if (branchSpec == null)
                return null;

            RepositoryInfo repInfo = specResolver.GetRepInfo(branchSpec.repSpec);

            BranchInfo branchInfo = (BranchInfo)specResolver.GetObjectInfoFromSpec(branchSpec);

            if (branchInfo == null)
                throw new CmException("BR_NOT_FOUND", specString);

            // calculate the common ancestor based on the "Pending changes to integrate" option
            long changesetId;
            // With --integration the common ancestor with the parent branch is tried. When TryGet
            // fails, the branch's parent changeset is used instead.
            if (bShowPendingChangesToIntegrate &&
                GetParentBranchCommonAncestor.TryGet(
                    repInfo, branchInfo,
                    CmConnection.Get().GetItemHandler(repInfo.Server),
                    CmConnection.Get().GetBranchHandler(repInfo.Server),
                    out changesetId))
            {
                return new BranchDiffInfo(
                    branchInfo,
                    changesetId,
                    repInfo);
            }

            ChangesetInfo parent = CmConnection.Get().GetItemHandler(repInfo.Server).
                GetParentChangesetForBranch(repInfo.Id, branchInfo.Id);

            // A branch with no parent changeset cannot be diffed and throws.
            if (parent == null)
                throw new CmClientException(
                    "CANT_DIFF_BRANCH_NO_PARENT", specString);

            return new BranchDiffInfo(
                branchInfo,
                parent.ChangesetId,
                repInfo);
        }

        /// <summary>
        /// --forapplying switches the diff modifiers. Merge-related cleaning through
        /// GetBranchWithoutMergeDifferences happens only for branch diffs with --clean.
        /// </summary>
        Result Diff(
            long srcCsetId,
            long dstCsetId,
            BranchInfo brInfo,
            RepositoryInfo defaultRepInfo)
        {
            DiffChangesetCmdImpl diff = new DiffChangesetCmdImpl(mNotifier);
            List<ClientDiff> diffs = diff.Diff(
                defaultRepInfo,
                srcCsetId,
                dstCsetId,
                mFlags.ForApplying ?
                    DiffModifiers.ForApplying :
                    DiffModifiers.None);

            if (brInfo != null && mFlags.HasToCleanDifferences)
            {
                diffs = diff.GetBranchWithoutMergeDifferences(
                        defaultRepInfo, brInfo, diffs, new ProgressStatus());
            }

            return new Result(srcCsetId, dstCsetId, diffs, defaultRepInfo);
        }

        /// <summary>
        /// Tries changeset, then label, then shelve; the first non-null result wins, and repInfo
        /// comes from that attempt.
        /// </summary>
        ChangesetInfo GetChangesetSpec(
            string objSpec, IUnityOrgResolver unityOrgResolver,
            out RepositoryInfo repInfo)
        {
            ChangesetInfo csetInfo = GetChangesetInfoFromChangesetSpec(
                objSpec, unityOrgResolver, out repInfo);

            if (csetInfo != null)
                return csetInfo;

            csetInfo = GetChangesetInfoFromMarkerSpec(
                objSpec, unityOrgResolver, out repInfo);

            if (csetInfo != null)
                return csetInfo;

            return GetChangesetInfoFromShelveSpec(
                objSpec, mSpg, mSpr, unityOrgResolver, out repInfo);
        }

        /// <summary>
        /// A label is turned into "cs:&lt;changeset&gt;@&lt;repository&gt;" and resolved as a
        /// changeset, e.g. a label on changeset 42 in repository R becomes "cs:42@R".
        /// </summary>
        ChangesetInfo GetChangesetInfoFromMarkerSpec(
            string objectSpec,
            IUnityOrgResolver unityOrgResolver,
            out RepositoryInfo repInfo)
        {
            repInfo = null;

            MarkerSpec markerSpec = mSpg.GenMarkerSpec(true, objectSpec, unityOrgResolver);
            if (markerSpec == null)
                return null;

            MarkerInfo markerInfo = mSpr.GetObjectInfoFromSpec(markerSpec) as MarkerInfo;

            if (markerInfo == null)
                throw new CmException("LABEL_DOESNTEXIST", objectSpec);

            string csetSpec = string.Format("cs:{0}@{1}",
                                markerInfo.Changeset,
                                markerSpec.repSpec.ToDisplayString());

            return GetChangesetInfoFromChangesetSpec(
                csetSpec, unityOrgResolver, out repInfo);
        }

        ChangesetInfo GetChangesetInfoFromChangesetSpec(
            string objectSpec, IUnityOrgResolver unityOrgResolver,
            out RepositoryInfo repInfo)
        {
            repInfo = null;

            ChangesetSpec csetSpec = mSpg.GenChangesetSpec(
                false, objectSpec, unityOrgResolver);

            // A spec without a repository part is treated as "not a changeset" rather than an
            // error.
            if (csetSpec == null || csetSpec.repSpec == null)
                return null;

            repInfo = mSpr.GetRepInfo(csetSpec.repSpec);

            ChangesetInfo csetInfo = mSpr.GetObjectInfoFromSpec(csetSpec) as ChangesetInfo;

            if (csetInfo == null)
                throw new CmException("CS_NOT_FOUND", objectSpec);

            return csetInfo;
        }

        /// <summary>
        /// Shelves resolve straight to a changeset through ResolveShelveSpec. A recognized shelve
        /// spec that resolves to nothing throws SHELVE_DOESNTEXIST.
        /// </summary>
        static ChangesetInfo GetChangesetInfoFromShelveSpec(
            string objectSpec,
            SpecGenerator specGenerator,
            SpecResolver specResolver,
            IUnityOrgResolver unityOrgResolver,
            out RepositoryInfo repInfo)
        {
            repInfo = null;

            ShelveSpec shelveSpec = specGenerator.GenShelveSpec(
                false, objectSpec, unityOrgResolver);

            if (shelveSpec == null || shelveSpec.repSpec == null)
                return null;

            repInfo = specResolver.GetRepInfo(shelveSpec.repSpec);

            ChangesetInfo csetInfo = specResolver.ResolveShelveSpec(shelveSpec);

            if (csetInfo == null)
                throw new CmException("SHELVE_DOESNTEXIST", objectSpec);

            return csetInfo;
        }

        static bool AreEqualRepositoryInfos(RepositoryInfo x, RepositoryInfo y)
        {
            if (x == null)
                return y == null;

            if (y == null)
                return false;

            return x.Equals(y);
        }

        /// <summary>
        /// Carries the repository the ids belong to, which DiffCmd passes to DiffPrinter for path
        /// formatting.
        /// </summary>
        internal class Result
        {
            internal readonly long SrcCsetId;
            internal readonly long DstCsetId;
            internal readonly List<ClientDiff> Diffs;
            internal readonly RepositoryInfo RepInfo;

            internal Result(
                long srcCsetId, long dstCsetId,
                List<ClientDiff> diffs,
                RepositoryInfo repInfo)
            {
                SrcCsetId = srcCsetId;
                DstCsetId = dstCsetId;
                Diffs = diffs;
                RepInfo = repInfo;
            }
        }

        /// <summary>
        /// Parsed once from the command line and shared by TreeDiffer, DiffPrinter and the download
        /// step.
        /// </summary>
        internal class Flags
        {
            internal readonly DiffSelectedUserChanges SelectedChanges = new DiffSelectedUserChanges();
            internal readonly bool HasToPrintRepositoryPaths;
            internal readonly bool HideDifferenceChar;
            internal readonly bool IsFormatSpecified;
            internal readonly bool HasToCleanDifferences;
            internal readonly bool ShowPendingChangesToIntegrate;
            internal readonly bool HasToPrintAbsolutePaths;
            internal readonly bool ForApplying;
            internal readonly string DownloadDir;
            internal readonly string DateFormat;
            internal readonly string Format;

            internal Flags() { }

            internal Flags(CommandLineArguments cla)
            {
                DownloadDir = cla["--download"];
                DateFormat = cla["--dateformat"];

                // An empty or missing --dateformat falls back to the client's configured output
                // date format.
                if (string.IsNullOrEmpty(DateFormat))
                    DateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

                HasToPrintRepositoryPaths = cla["--repositorypaths"] != null;
                HasToCleanDifferences = cla["--clean"] != null;
                ShowPendingChangesToIntegrate = cla.ContainsOption("--integration");

                // Three option spellings enable the same flag.
                HasToPrintAbsolutePaths = cla["--fullpaths"] != null
                    || cla["--fullpath"] != null
                    || cla["--fp"] != null;

                IsFormatSpecified = cla["--format"] != null;
                if (IsFormatSpecified)
                    Format = cla["--format"];

                ForApplying = cla["--forapplying"] != null;

                SelectedChanges.bChanged = cla["--changed"] != null;
                SelectedChanges.bAdded = cla["--added"] != null;
                SelectedChanges.bDeleted = cla["--deleted"] != null;
                SelectedChanges.bMoved = cla["--moved"] != null;

                // Counts the selected kinds: exactly one hides the status letter. For example,
                // --added alone prints bare paths, while --added --deleted keeps the letters.
                int nSelectedChanges = 0;

                if (SelectedChanges.bAdded)
                    nSelectedChanges++;

                if (SelectedChanges.bChanged)
                    nSelectedChanges++;

                if (SelectedChanges.bDeleted)
                    nSelectedChanges++;

                if (SelectedChanges.bMoved)
                    nSelectedChanges++;

                HideDifferenceChar = (nSelectedChanges == 1);

                // When at least one kind was chosen, only those stay selected.
                if (nSelectedChanges > 0)
                    return;

                // Select all differences if Added, Changed, Deleted or Moved are not specified
                SelectedChanges.bChanged = true;
                SelectedChanges.bAdded = true;
                SelectedChanges.bDeleted = true;
                SelectedChanges.bMoved = true;
            }
        }

        class BranchDiffInfo
        {
            internal readonly BranchInfo Branch;
            internal readonly long BaseChangesetId;
            internal readonly RepositoryInfo RepInfo;

            internal BranchDiffInfo(
                BranchInfo branch, long baseCsetId, RepositoryInfo repInfo)
            {
                Branch = branch;
                BaseChangesetId = baseCsetId;
                RepInfo = repInfo;
            }
        }

        SpecGenerator mSpg;
        SpecResolver mSpr;
        ICmdNotifier mNotifier;
        WorkspaceInfo mWkInfo;
        Flags mFlags;
    }
}
