/*
 * Creates, edits and deletes code reviews from the command line. Execute validates the options,
 * converts --format through CodeReviewFormatter, takes the repository from --repository or the
 * current one, and then branches. Without -e or -d it resolves a changeset, shelve or branch spec,
 * creates a review on it and prints its ID and, if asked, its GUID. With -e it changes the status
 * or assignee of one review, and with -d it deletes each review ID given in turn. Review IDs may
 * be numbers or GUIDs, and statuses are matched by name against a fixed list whose index is the
 * status value.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CodeReviewCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CODEREVIEW");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CODEREVIEW");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CODEREVIEW");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            
            string[] knownOptions = {"-e", "-d", "--status", "--assignee", "--format", "--repository"};

            string errorMessage;
            if (!CheckCommandOptions.Check(
                cla, knownOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            string formatString = cla["--format"];
            if (formatString == null)
            {
                // Without --format only the numeric review ID is printed.
                formatString = "{id}";
            }

            string repspec = cla["--repository"];

            CodeReviewFormatter formatter = new CodeReviewFormatter();
            // The converted string refers to positions 0 and 1, matching the ID and GUID arguments
            // passed to string.Format when the new review is printed.
            formatString = FormatString.GetInfoFormatString(
                formatter.GetFormatString(formatString),
                DEFAULT_FORMAT,
                new object[] { 586921093L, Guid.Empty });

            bool bCreate = cla["-e"] != null;
            bool bDelete = cla["-d"] != null;
            // Without -e or -d the command creates a review; -e, held in bCreate, edits one and -d
            // deletes.
            bool bList = !bCreate && !bDelete;

            if (bCreate && bDelete)
                throw new CmClientException("CANT_EDIT_AND_DELETE_REVIEW");

            string status = cla["--status"];
            string assignee = cla["--assignee"];

            // Deleting takes no status or assignee, so giving either one is a usage error.
            if(bDelete)
            {
                if(status != null || assignee != null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }
            }

            IBaseCommands baseCommands = BuildBaseCommands();
            baseCommands.SetNotifier(notifier);

            // An empty or missing --repository means the current repository is used; edit and
            // delete stop with REP_NEEDED when this ends up null.
            RepositoryInfo repInfoByOmission = string.IsNullOrEmpty(repspec) ?
                BaseConsoleCmd.GetCurrentRepository() :
                baseCommands.GetRepositoryInfo(repspec, UnityOrgResolver);

            if (bList)
            {
                // The first argument is the spec of the changeset, shelve or branch to review and
                // the second becomes the title; CreateCodeReview receives them in that order as
                // inputSpec and title.
                string spec = cla.ReadArgument();
                string inputSpec = cla.ReadArgument();
                
                // Exactly two arguments are required, so a spec with no title fails here with the
                // usage text.
                if (cla.ArgumentReadCount() != 2)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                ReviewInfo result = CreateCodeReview(
                    notifier, baseCommands, repInfoByOmission,
                    spec, inputSpec, status, assignee, formatter.IsGuidUsed(formatString),
                    UnityOrgResolver);

                // Argument 0 is the ID and argument 1 the GUID, so a format of "{id} {guid}"
                // prints both.
                notifier.NotifyMessage(string.Format(formatString, result.Id, result.GUID));
                return 0;
            }
            else
            {
                string reviewId = cla.ReadArgument();
                // The count covers only the first ID read; for deletion further IDs are read one
                // at a time by the loop below, while edit uses only this one.
                if (cla.ArgumentReadCount() != 1)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                if(bCreate)
                {
                    EditCodeReview(
                        notifier, baseCommands, repInfoByOmission,
                        reviewId, status, assignee);
                    return 0;
                }

                // Each deletion finishes before the next ID is read, so when one throws, the
                // reviews before it are already deleted and the rest are not attempted.
                while (reviewId != null)
                {
                    DeleteCodeReview(
                        notifier, baseCommands, repInfoByOmission, reviewId);

                    reviewId = cla.ReadArgument();
                }

                return 0;
            }
        }

        static ReviewInfo CreateCodeReview(
            ICmdNotifier notifier, 
            IBaseCommands baseCommands,
            RepositoryInfo repInfoByOmission,
            string inputSpec, 
            string title,
            string status,
            string assignee,
            bool isGuidRequired,
            IUnityOrgResolver unityOrgResolver)
        {
            // GetObjectSpec lets through only changeset, branch and shelve specs, which
            // DoCreateCodeReview relies on when it casts everything else to BranchSpec.
            RepObjectSpec objectSpec = GetObjectSpec(
                new SpecGenerator(repInfoByOmission), inputSpec, unityOrgResolver);

            SpecResolver specResolver = new SpecResolver(repInfoByOmission);

            // The review goes to the repository the resolver finds for the spec's own repository
            // part, which need not be repInfoByOmission; GetRepInfo throws if none is found.
            RepositoryInfo repInfo = GetRepInfo(specResolver, objectSpec);

            // A missing status gives DEFAULT_STATUS, "Under review"; a missing assignee gives a
            // null SEID.
            int statusId = GetStatusId(status);

            SEID assigneeSEID = GetAssigneeSEID(assignee);

            ReviewInfo reviewInfo = DoCreateCodeReview(
                notifier, baseCommands, repInfo, specResolver, 
                objectSpec, title, statusId, assigneeSEID);

            // The GUID is fetched separately only when the format prints it and the created review
            // came back without one, so the extra server call is skipped otherwise.
            if (isGuidRequired && reviewInfo.GUID == Guid.Empty)
            {
                reviewInfo.GUID = CmConnection.Get().GetReplicationHandler(repInfo.Server).
                    GetObjectGuid(repInfo.Id, reviewInfo.Id);
            }

            return reviewInfo;
        }

        static ReviewInfo DoCreateCodeReview(
            ICmdNotifier notifier,
            IBaseCommands baseCommands,
            RepositoryInfo repInfo, 
            SpecResolver specResolver, 
            RepObjectSpec objectSpec,
            string title,
            int status, 
            SEID assignee)
        {
            // The spec type picks the path: changesets and shelves both resolve to a ChangesetInfo
            // and use the same changeset call, while branches use the branch call.
            ChangesetSpec csetSpec = objectSpec as ChangesetSpec;
            if (csetSpec != null)
            {
                return CreateCodeReviewForChangeset(
                        notifier, repInfo, specResolver, csetSpec, 
                        title, status, assignee);
            }

            ShelveSpec shSpec = objectSpec as ShelveSpec;
            if (shSpec != null)
            {
                return CreateCodeReviewForShelve(
                        notifier, repInfo, specResolver, shSpec,
                         title, status, assignee);
            }

            return CreateCodeReviewForBranch(
                    notifier, repInfo, specResolver, (BranchSpec)objectSpec,
                    title, status, assignee);
        }

        static ReviewInfo CreateCodeReviewForChangeset(
            ICmdNotifier notifier,
            RepositoryInfo repInfo,
            SpecResolver specResolver,
            ChangesetSpec csetSpec,
            string title,
            int status,
            SEID assignee)
        {
            ChangesetInfo csetInfo = GetChangesetInfoFromChangesetSpec(specResolver, csetSpec);

            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            return cmdImpl.CreateCodeReviewForChangeset(repInfo, csetInfo,
                title, status, assignee);
        }

        static ReviewInfo CreateCodeReviewForShelve(
            ICmdNotifier notifier,
            RepositoryInfo repInfo,
            SpecResolver specResolver,
            ShelveSpec shelveSpec,
            string title,
            int status,
            SEID assignee)
        {
            ChangesetInfo csetInfo = GetChangesetInfoFromShelveSpec(specResolver, shelveSpec);

            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            return cmdImpl.CreateCodeReviewForChangeset(repInfo, csetInfo,
                title, status, assignee);
        }

        static ReviewInfo CreateCodeReviewForBranch(
            ICmdNotifier notifier,
            RepositoryInfo repInfo,
            SpecResolver specResolver,
            BranchSpec branchSpec,
            string title,
            int status,
            SEID assignee)
        {
            BranchInfo brInfo = GetBranchInfoFromSpec(specResolver, branchSpec);

            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            return cmdImpl.CreateCodeReviewForBranch(repInfo, brInfo,
                title, status, assignee);
        }

        static void EditCodeReview(
            ICmdNotifier notifier,
            IBaseCommands baseCommands,
            RepositoryInfo repInfo,
            string reviewId,
            string newStatusString,
            string newAssigneeString)
        {
            // Both edit and delete need a repository; this error appears when neither --repository
            // nor a current repository supplied one.
            if (repInfo == null)
                throw new CmException("REP_NEEDED");

            ReviewInfo reviewInfo = GetReviewInfo(
                notifier,
                baseCommands,
                repInfo,
                GetCodeReviewId(repInfo, reviewId));

            // The current values are the defaults, so giving only --status keeps the assignee and
            // giving only --assignee keeps the status.
            CodeReviewStatus newStatus = reviewInfo.Status;
            SEID newAssignee = reviewInfo.Assignee;

            if (!string.IsNullOrEmpty(newStatusString))
                newStatus = (CodeReviewStatus)GetStatusId(newStatusString);

            if (!string.IsNullOrEmpty(newAssigneeString))
                newAssignee = GetAssigneeSEID(newAssigneeString);

            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            // Status and assignee are sent together in one call, even when only one of them
            // changed.
            cmdImpl.AddOrUpdateAssignee(repInfo, reviewInfo.Id, newAssignee, newStatus);
        }

        private void DeleteCodeReview(
            ICmdNotifier notifier,
            IBaseCommands baseCommands,
            RepositoryInfo repInfo,
            string reviewId)
        {
            if (repInfo == null)
                throw new CmException("REP_NEEDED");

            ReviewInfo reviewInfo = GetReviewInfo(
                notifier,
                baseCommands,
                repInfo,
                GetCodeReviewId(repInfo, reviewId));

            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            cmdImpl.DeleteCodeReview(repInfo, reviewInfo.Id);
        }

        /// <summary>
        /// Accepts either a GUID, looked up on the server, or a non-negative number used as is:
        /// "15" gives 15, while "-3" and "abc" fail with NO_SUCH_CODE_REVIEW. GUID parsing is tried
        /// first, so a string that parses as a GUID never reaches long.TryParse.
        /// </summary>
        static long GetCodeReviewId(RepositoryInfo repInfo, string reviewId)
        {
            long lreviewId;

            Guid reviewGuid;
            if (TryGetGuid(reviewId, out reviewGuid))
                return GetCodeReviewIdFromGuid(repInfo, reviewGuid);

            if (!long.TryParse(reviewId, out lreviewId))
                throw new CmClientException("NO_SUCH_CODE_REVIEW", reviewId);

            if (lreviewId < 0)
                throw new CmClientException("NO_SUCH_CODE_REVIEW", reviewId);

            return lreviewId;
        }

        static RepObjectSpec GetObjectSpec(SpecGenerator specGenerator, string spec, IUnityOrgResolver unityOrgResolver)
        {
            RepObjectSpec objectSpec = specGenerator.GetRepObjectSpec(spec, unityOrgResolver);

            if (objectSpec is ChangesetSpec || 
                objectSpec is BranchSpec ||
                objectSpec is ShelveSpec)
                return objectSpec;

            throw new CmException("INCORRECT_SPEC");
        }

        static RepositoryInfo GetRepInfo(SpecResolver specResolver, RepObjectSpec spec)
        {
            // When nothing resolves, the error names the repository the spec gave, or reports that
            // no repository was given at all.
            RepositoryInfo result = specResolver.GetRepInfo(spec.repSpec);
            if (result != null)
                return result;

            if (spec.repSpec != null)
                throw new CmException(
                    "INCORRECT_REP_CLIENT_SPEC",
                    spec.repSpec.ToDisplayString());

            throw new CmException("REP_NEEDED");
        }

        static int GetStatusId(string status)
        {
            if (string.IsNullOrEmpty(status))
                return DEFAULT_STATUS;

            // The match ignores case, so "reviewed" and "REVIEWED" both give index 1.
            int statusIdx = mAvailableStatuses.FindIndex(delegate(string x) {
                return (x.Equals(status, StringComparison.OrdinalIgnoreCase));} );

            // The error lists the accepted names, joined with ", ".
            if (statusIdx < 0)
                throw new CmClientException("NO_SUCH_CODE_REVIEW_STATUS", status, string.Join(", ", mAvailableStatuses.ToArray()));

            return statusIdx;
        }

        static SEID GetAssigneeSEID(string assignee)
        {
            // Empty means no assignee; EditCodeReview does not call this then and keeps the
            // current assignee.
            if (string.IsNullOrEmpty(assignee))
                return null;

            // The name is looked up on the default server, and an unknown user fails with
            // NO_SUCH_USER.
            SEID result = UserInfo.Get().GetSeidFromNameOnDefaultServer(assignee, false);

            if (result == null)
                throw new CmException("NO_SUCH_USER", assignee);

            return result;
        }

        static ChangesetInfo GetChangesetInfoFromChangesetSpec(SpecResolver specResolver, ChangesetSpec csetSpec)
        {
            // A spec that resolves to nothing, or to an object of another kind, fails the as-cast
            // and is reported as a missing changeset; the shelve and branch lookups below follow
            // the same rule.
            ChangesetInfo csetInfo = specResolver.GetObjectInfoFromSpec(csetSpec) as ChangesetInfo;
            if (csetInfo == null)
                throw new CmException("CHANGESET_DOESNTEXIST", csetSpec.csNumber);

            return csetInfo;
        }

        static ChangesetInfo GetChangesetInfoFromShelveSpec(SpecResolver specResolver, ShelveSpec shelveSpec)
        {
            ChangesetInfo csetInfo = specResolver.GetObjectInfoFromSpec(shelveSpec) as ChangesetInfo;
            if (csetInfo == null)
                throw new CmException("SHELVE_DOESNTEXIST", shelveSpec.shNumber);

            return csetInfo;
        }

        static BranchInfo GetBranchInfoFromSpec(SpecResolver specResolver, BranchSpec branchSpec)
        {
            BranchInfo brInfo = specResolver.GetObjectInfoFromSpec(branchSpec) as BranchInfo;
            if (brInfo == null)
                throw new CmException(
                    "BR_NOT_FOUND",
                    branchSpec.GetPrintableName());

            return brInfo;
        }

        static long GetCodeReviewIdFromGuid(RepositoryInfo repInfo, Guid reviewGuid)
        {
            long assignedReviewId = CmConnection.Get().GetReplicationHandler(repInfo.Server).
                GetObjectId(repInfo.Id, reviewGuid);

            // A negative ID from the replication handler means no review has this GUID.
            if (assignedReviewId < 0)
                throw new CmClientException("NO_SUCH_CODE_REVIEW", reviewGuid.ToString());

            return assignedReviewId;
        }

        static bool TryGetGuid(string reviewGuidString, out Guid reviewGuid)
        {
            try
            {
                // Any exception counts as "not a GUID", including the one Guid's constructor
                // throws for a null string; the out value is then Guid.Empty.
                reviewGuid = new Guid(reviewGuidString);
            }
            catch
            {
                reviewGuid = new Guid();
                return false;
            }

            return true;
        }

        static ReviewInfo GetReviewInfo(
            ICmdNotifier notifier,
            IBaseCommands baseCommands,
            RepositoryInfo repInfo,
            long reviewId)
        {
            CodeReviewCmdImpl cmdImpl = new CodeReviewCmdImpl(notifier);
            ReviewInfo result = cmdImpl.GetCodeReviewInfo(baseCommands, repInfo, reviewId);

            // Because of this check, callers get either a ReviewInfo or a NO_SUCH_CODE_REVIEW
            // error, never null.
            if (result == null)
                throw new CmClientException("NO_SUCH_CODE_REVIEW", reviewId);

            return result;
        }

        /// <summary>
        /// The position of each name is the status number the command uses: "Under review" is 0,
        /// "Reviewed" 1 and "Rework required" 2. Reordering the list changes what each name means.
        /// </summary>
        readonly static List<string> mAvailableStatuses =
            new List<string> { "Under review", "Reviewed", "Rework required" };

        /// <summary>
        /// Index 0, "Under review", used when no status is given on creation.
        /// </summary>
        const int DEFAULT_STATUS = 0;
        const string DEFAULT_FORMAT = "{0}";
    }
}
