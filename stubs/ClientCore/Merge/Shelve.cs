// Stand-in for the vendor's client library: shelves (specs, lookups, the questions and operations of shelving before a switch).
using Codice.Client.Commands.CheckIn;

namespace Codice.CM.Common
{
    /// <summary>A shelve spec, "sh:N[@rep[@server]]"; shNumber is the positive shelve number.</summary>
    public class ShelveSpec : RepObjectSpec
    {
        public long shNumber;

        public override string ToString()
        {
            string result = "sh:" + shNumber;
            return repSpec == null ? result : result + "@" + repSpec;
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public static class GetShelveSpec
    {
        /// <summary>Reads "sh:N[@rep[@server]]"; throws when the text is not a shelve spec.</summary>
        public static ShelveSpec Get(string shelveSpec, IUnityOrgResolver unityOrgResolver)
        {
            ShelveSpec result = new SpecGenerator().GenShelveSpec(false, shelveSpec, unityOrgResolver);

            if (result == null)
                throw new CmClientException("INVALID_SHELVE_SPEC", shelveSpec);

            return result;
        }
    }

    public static class GetShelveInfoFromShelvesetId
    {
        /// <summary>The shelve (a changeset with a negative id) numbered shelvesetId in the repository.</summary>
        public static ChangesetInfo Get(RepositoryInfo repInfo, long shelvesetId)
        {
            return Get(StoreMerge.Load(repInfo), shelvesetId);
        }

        public static ChangesetState Get(RepositoryState state, long shelvesetId)
        {
            ChangesetState result = state.FindChangesetOrShelve(-Math.Abs(shelvesetId));
            if (result == null)
                throw new CmException("SHELVE_DOESNTEXIST", "sh:" + Math.Abs(shelvesetId));
            return result;
        }
    }

    public enum ShelvePendingChangesAction
    {
        None = 0,
        Shelve = 1,
        BringChanges = 2
    }

    public interface IShelvePendingChangesQuestioner
    {
        ShelvePendingChangesAction ShelvePendingChanges(
            string srcObject,
            string dstObject,
            bool canBringChanges,
            bool warnOverwriteExistingShelves);
    }

    /// <summary>What is done to the workspace before a switch when its pending changes are shelved.</summary>
    public interface IShelveBeforeSwitchOperations
    {
        void ApplyLocalChanges(WorkspaceInfo wkInfo);

        /// <summary>Returns the id of the created shelve (negative).</summary>
        long ShelvePendingChanges(WorkspaceInfo wkInfo);

        void UndoPendingChanges(WorkspaceInfo wkInfo);
    }

    public enum ApplyShelveWithConflictsAction
    {
        None = 0,
        PrintConflicts = 1,
        Apply = 2
    }

    public interface IApplyShelveWithConflictsQuestioner
    {
        ApplyShelveWithConflictsAction ApplyShelveWithConflicts(string question, long shelvesetId);
    }

    /// <summary>Applying, after a switch, the shelve created before it.</summary>
    public interface IApplyShelveAfterSwitchOperations
    {
        bool HasConflicts { get; }

        void ApplyShelve();

        void PrintConflicts();
    }

    public interface ICalculateApplyShelveAfterSwitchOperations
    {
        IApplyShelveAfterSwitchOperations CalculateApplyShelve(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, long shelvesetId);
    }

    /// <summary>Shelves created earlier to carry pending changes across a switch.</summary>
    public class ShelvedChangesInfo
    {
        public RepositorySpec RepSpec { get; set; }

        public List<ChangesetInfo> ShelvedChanges { get; set; } = new List<ChangesetInfo>();
    }

    public interface ICalculateShelvedChanges
    {
        ShelvedChangesInfo GetShelvedChanges(WorkspaceInfo wkInfo);
    }

    public class CalculateShelvedChanges : ICalculateShelvedChanges
    {
        public CalculateShelvedChanges(IBaseCommands baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        /// <summary>The current user's shelves that carry the comment a shelve before a switch gets.</summary>
        public ShelvedChangesInfo GetShelvedChanges(WorkspaceInfo wkInfo)
        {
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(WorkspaceStore.Load(wkInfo));
            string comment = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveBeforeSwitchComment);
            SEID user = UserInfo.Get().GetCurrentSEID();
            return new ShelvedChangesInfo
            {
                RepSpec = repInfo.GetRepSpec(),
                ShelvedChanges = StoreMerge.Load(repInfo).Shelves
                    .Where(s => s.Comment == comment && user.Equals(s.Owner)).ToList<ChangesetInfo>(),
            };
        }

        readonly IBaseCommands mBaseCommands;
    }

}

namespace Codice.CM.Common.MergeInfo
{
    using Codice.Client.BaseCommands;

    /// <summary>Runs, during an update, the merge of changes that cannot be updated directly.</summary>
    public interface IRunMergeDuringUpdate
    {
        void ProcessMerge(WorkspaceInfo wkInfo, MergeSource mergeSource, MountPointWithPath mount);
    }
}

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>A checkin that creates a shelve instead of a changeset.</summary>
    public class ShelveOperation : ICheckinOperation
    {
        public ShelveOperation(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public void Run(CheckinParams ciParams)
        {
            mResult = ShelvesetCommon.RunShelveOperation(ciParams, mNotifier);
        }

        public CheckinStatus GetCheckinStatus()
        {
            return new CheckinStatus
            {
                StatusString = mResult == null ? string.Empty : string.Join(Environment.NewLine, mResult.CreatedChangesets),
            };
        }

        CheckinResult mResult;

        readonly ICmdNotifier mNotifier;
    }
}

namespace Codice.Client.BaseCommands.Shelveset
{
    public static class ShelvesetCommon
    {
        /// <summary>Shelves the pending changes under the paths (a directory with all below it); the workspace keeps them.</summary>
        public static CheckinResult RunShelveOperation(CheckinParams ciParams, ICmdNotifier notifier)
        {
            PendingWorkspace wk = PendingWorkspace.ForPath(ciParams.paths[0]);
            List<ChangeInfo> changes = PendingLocal.Select(wk, ciParams.paths, WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindCheckouts | WorkspaceStatusOptions.FindDeleted | WorkspaceStatusOptions.FindMoved, true);
            if (changes.Count == 0)
                throw new CmClientException("NO_CHANGES_TO_CHECKIN");
            return wk.Checkin(changes, ciParams.comment, true);
        }
    }
}
