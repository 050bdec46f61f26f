/*
 * Caches branch metadata per repository, so listing output can show a branch for each revision
 * without one server query per row. BranchIds gathers the distinct branch ids per repository while
 * items are visited, and ToLoadInfo turns them into one LoadInfo per repository. Load fetches each
 * group with one GetBranchInfos call and fills mBranchInfos. GetBranchInfo answers from that
 * cache; on a miss it asks the server for the single branch and caches the answer, including a
 * null after a failure. Repositories are matched by server and name through RepSpecComparer.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal class BranchInfoRetriever
    {
        /// <summary>
        /// A repository whose spec does not resolve gets no table here, so later lookups for it
        /// fall through to single-branch queries in GetBranchInfo.
        /// </summary>
        internal void Load(List<LoadInfo> loadInfoList)
        {
            SpecResolver resolver = new SpecResolver();

            foreach (LoadInfo loadInfo in loadInfoList)
            {
                IBranchHandler branchHandler = Codice.Client.Common.CmConnection.Get().
                    GetBranchHandler(loadInfo.RepSpec.Server);

                RepositoryInfo repInfo = resolver.GetRepInfo(loadInfo.RepSpec, false);

                if (repInfo == null)
                    continue;

                List<BranchInfo> branchInfos = branchHandler.GetBranchInfos(
                    repInfo.Id, loadInfo.BranchIds);

                // Keyed by branch id, so GetBranchInfo can find a revision's branch directly from
                // revInfo.BranchId.
                Dictionary<long, BranchInfo> branchInfoTable = new Dictionary<long,BranchInfo>();

                mBranchInfos.Add(loadInfo.RepSpec, branchInfoTable);

                foreach (BranchInfo branchInfo in branchInfos)
                {
                    branchInfoTable.Add(branchInfo.Id, branchInfo);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing spec or revision, or for a branch id of -1. A cache hit
        /// returns without a server call, and that includes a cached null.
        /// </summary>
        internal BranchInfo GetBranchInfo(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (revInfo == null || repSpec == null)
                return null;

            if (revInfo.BranchId == -1)
                return null;

            BranchInfo result = null;

            Dictionary<long, BranchInfo> branchInfoTable;

            if (mBranchInfos.TryGetValue(repSpec, out branchInfoTable))
            {
                if (branchInfoTable.TryGetValue(revInfo.BranchId, out result))
                    return result;
            }

            // On a miss, queries the server for just this branch using the revision's own
            // repository id. A null answer is not cached, so the same id is queried again on the
            // next call.
            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(repSpec.Server);

            try
            {
                result = branchHandler.GetBranchInfo(revInfo.RepId, revInfo.BranchId);

                if (result != null)
                {
                    if (branchInfoTable == null)
                    {
                        branchInfoTable = new Dictionary<long,BranchInfo>();
                        mBranchInfos.Add(repSpec, branchInfoTable);
                    }

                    branchInfoTable.Add(result.Id, result);
                }
            }
            catch (Exception)
            {
                // A failed query stores null for the branch id. Later calls for that id then
                // succeed on TryGetValue and return null without retrying.
                if (branchInfoTable == null)
                {
                    branchInfoTable = new Dictionary<long, BranchInfo>();
                    mBranchInfos.Add(repSpec, branchInfoTable);
                }

                branchInfoTable[revInfo.BranchId] = null;
            }

            return result;
        }

        Dictionary<RepositorySpec, Dictionary<long, BranchInfo>> mBranchInfos =
            new Dictionary<RepositorySpec, Dictionary<long, BranchInfo>>(new RepSpecComparer());

        internal class LoadInfo
        {
            internal RepositorySpec RepSpec;
            internal List<long> BranchIds;
        }

        /// <summary>
        /// Collects, per repository, the set of branch ids that later feed Load. The inner
        /// dictionary maps each id to itself and serves only as a set.
        /// </summary>
        internal class BranchIds
        {
            internal void Add(RepositorySpec repSpec, RevisionInfo revInfo)
            {
                // A null spec or revision is ignored, and a branch id already recorded is skipped,
                // so each id appears once per repository.
                if (repSpec == null)
                    return;

                if (revInfo == null)
                    return;

                Dictionary<long, long> branchIds;

                if (!mResult.TryGetValue(repSpec, out branchIds))
                {
                    branchIds = new Dictionary<long, long>();
                    mResult.Add(repSpec, branchIds);
                }

                if (branchIds.ContainsKey(revInfo.BranchId))
                    return;
                
                branchIds.Add(revInfo.BranchId, revInfo.BranchId);
            }

            internal List<LoadInfo> ToLoadInfo()
            {
                List<LoadInfo> result = new List<LoadInfo>();

                // Produces one LoadInfo per distinct repository, matched with the same comparer
                // that Load uses for mBranchInfos.
                foreach (RepositorySpec repSpec in mResult.Keys)
                {
                    Dictionary<long, long> branchIds = mResult[repSpec];

                    LoadInfo info = new LoadInfo();
                    info.BranchIds = new List<long>(branchIds.Keys);
                    info.RepSpec = repSpec;

                    result.Add(info);
                }

                return result;
            }

            Dictionary<RepositorySpec, Dictionary<long, long>> mResult =
                new Dictionary<RepositorySpec, Dictionary<long, long>>(new RepSpecComparer());
        }

        /// <summary>
        /// Two specs are equal when both server and name match. Hashing on the name alone stays
        /// consistent with that, because equal specs always share a name.
        /// </summary>
        private class RepSpecComparer : IEqualityComparer<RepositorySpec>
        {
            bool IEqualityComparer<RepositorySpec>.Equals(RepositorySpec x, RepositorySpec y)
            {
                return x.Server == y.Server && x.Name == y.Name;
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
