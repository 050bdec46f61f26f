/*
 * Reports the status of workspace paths given as arguments, optionally recursively and with extra
 * detail, and can print timing statistics. Execute turns the options into GetStatusModifiers
 * flags, picks an output format, stores it together with two display flags in fields, and then
 * calls GetStatusCmdImpl once per argument. DoDisplayObject receives each result as an object
 * array and formats it using those fields, so Execute must set them first. Statuses appear as
 * localized text only with the default format and no revision info; otherwise their numeric value
 * is printed.
 */
using System;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    internal class GetStatusCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Receives the timing statistics of every run at debug level.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("GetStatusCmd");

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETSTATUS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETSTATUS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETSTATUS");
        }

        #region IConsoleCmd Members

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string[] options = new string[]
            {"--format","-R","-r","--recursive",
             "--withaddinfo","--withchangedinfo",
             "--withignoredinfo","--withfullinfo",
             "--withrevinfo", "--stats"};
            string message;
            if (!CheckCommandOptions.Check(cla, options, out message))
            {
                cmdNotifier.NotifyError(message);
                return 1;
            }

            // BaseInfo is always included, and the options below OR further bits onto it.
            GetStatusModifiers modFlags = GetStatusModifiers.BaseInfo;

            if (cla.IsRecursive())
                modFlags |= GetStatusModifiers.Recursive;

            // --withfullinfo replaces the three separate info options, which are then not
            // consulted.
            if (cla["--withfullinfo"] != null)
            {
                modFlags |= (GetStatusModifiers.FullInfo);
            }
            else
            {
                if (cla["--withaddinfo"] != null)
                    modFlags |= (GetStatusModifiers.AddInfo);

                if (cla["--withchangedinfo"] != null)
                    modFlags |= (GetStatusModifiers.ChangedInfo);

                if (cla["--withignoredinfo"] != null)
                    modFlags |= (GetStatusModifiers.IgnoredInfo);
            }

            // Reset on each run because DoDisplayObject reads this field later.
            mbWithRevInfo = false;
            if (cla["--withrevinfo"] != null)
            {
                modFlags |= (GetStatusModifiers.WithRevInfo);
                mbWithRevInfo = true;
            }

            string defaultFormat = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.DefaultGetStatusString);

            if (mbWithRevInfo)
            {
                // Seven sample arguments are supplied, matching the placeholders {0} to {6} that
                // DoDisplayObject fills in rev-info mode.
                mFormat = FormatString.GetInfoFormatString
                    (cla["--format"], defaultFormat,
                      new object[] {
                       //{0} Object name will be used in the verbose command.
                       "path",     // {0}

                       //{1} Object version status.
                      "status",    // {1}

                       1,      // {2} Revision Id
                       1,      // {3} Revision parent id
                       DateTime.MinValue,      // {4} Revision Timestamp
                      "br:/main#1", // {5} Revision Branch
                      "rep:codice@repserver:localhost:8084"//{6} Repository
                      });

                // With revision info, the numeric status is printed even when the format is the
                // default.
                mbUseDefaultStatusString = false;
            }
            else
            {
                // Without revision info, only path and status are available as placeholders.
                mFormat = FormatString.GetInfoFormatString
                    (cla["--format"], defaultFormat,
                      new object[] {
                       //{0} Object name will be used in the verbose command.
                       "path",     // {0}

                       //{1} Object version status.
                      "status"    // {1}
                      });

                // This is a string value comparison: localized status text is used only when the
                // resulting format equals the default, and a custom format gets the numeric
                // status.
                mbUseDefaultStatusString = mFormat == defaultFormat;
            }

            try
            {
                string sArg;
                GetStatusCmdImpl wrapper = new GetStatusCmdImpl(cmdNotifier);

                // Each positional argument is queried with the same flags.
                while ((sArg = cla.ReadArgument()) != null)
                    wrapper.GetStatus(sArg, modFlags);

                // The timer is stopped after all arguments, so the figures cover the whole run.
                // They are always logged at debug level and printed only with --stats.
                GetStatusTimer timer = wrapper.GetStatistics();

                timer.Stop();

                string statsString = this.GetStatsString(timer);

                if (cla["--stats"] != null)
                    cmdNotifier.NotifyMessage(statsString);

                mLog.Debug(statsString);
            }
            catch (CmException e)
            {
                cmdNotifier.NotifyError(e.Message);
                return -1;
            }

            // The usage check comes after the loop, so with no argument the statistics are still
            // computed and logged before usage is reported with exit code 1.
            if (cla.ArgumentReadCount() > 0)
                return 0;

            cmdNotifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Maps a status to its localized label. NONE and ExcludedRuleKept share the
        /// duplicated-object text, and any value not listed yields an empty string.
        /// </summary>
        private static string GetDefaultStatusString(Codice.Client.Commands.Status status)
        {
            switch (status)
            {
                case Codice.Client.Commands.Status.Private:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Private);

                case Codice.Client.Commands.Status.PrivateUnmovable:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UnmovablePrivateObjectStatus);

                case Codice.Client.Commands.Status.PrivateNotBackedUpLink:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.NotBackedUpLinkObjectStatus);

                case Codice.Client.Commands.Status.PrivateChanged:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ChangedObjectStatus);

                case Codice.Client.Commands.Status.PrivateAdded:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AddedPrivateObjectStatus);

                case Codice.Client.Commands.Status.PrivateHijacked:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.HijackedObjectStatus);

                case Codice.Client.Commands.Status.PrivateLocked:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UndelegableLockedObject);

                case Codice.Client.Commands.Status.LocalChanged:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LocallyChangedObjectStatus);

                case Codice.Client.Commands.Status.RemoteChanged:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.RemotelyChangedObject);

                case Codice.Client.Commands.Status.ExcludedRule:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ExcludedRuleByCmStatus);

                case Codice.Client.Commands.Status.NONE:
                case Codice.Client.Commands.Status.ExcludedRuleKept:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DuplicatedObjectStatus);
            }

            return string.Empty;
        }

        /// <summary>
        /// obj is an object array with [0] path and [1] status. When it has five elements, it also
        /// holds [2] RevisionInfo, [3] RepositoryInfo and [4] BranchInfo. Missing or non-matching
        /// entries leave the defaults of -1, DateTime.MinValue and empty strings.
        /// </summary>
        protected override void DoDisplayObject(object obj)
        {
            object[] result = (object[])obj;

            if (mbWithRevInfo)
            {
                long iId = -1;
                long iParentId = -1;
                DateTime timestamp = DateTime.MinValue;
                string sBranch = string.Empty;
                string sRepository = string.Empty;

                if (result.Length == 5)
                {
                    RevisionInfo revInfo = result[2] as RevisionInfo;
                    RepositoryInfo repInfo = result[3] as RepositoryInfo;
                    BranchInfo brInfo = result[4] as BranchInfo;

                    if (revInfo != null)
                    {
                        iId = revInfo.Id;
                        iParentId = revInfo.ParentId;
                        timestamp = revInfo.LocalTimeStamp;
                    }

                    if (brInfo != null)
                    {
                        // The changeset text comes from revInfo rather than the branch, e.g.
                        // branch "/main" with changeset text "5" gives "br:/main#5".
                        sBranch = string.Format("br:{0}#{1}",
                            brInfo.Name, revInfo.ChangesetToString());
                    }

                    if (repInfo != null)
                    {
                        // The server is shown through ResolveServer.ToDisplayString, giving
                        // "rep:name@repserver:server".
                        sRepository = string.Format("rep:{0}@repserver:{1}",
                            repInfo.Name,
                            ResolveServer.ToDisplayString(repInfo.Server));
                    }
                }

                // In this mode the status is always printed as its integer value.
                NotifyMessage(string.Format(mFormat,
                    //{0} Object name
                    result[0],              // {0}

                    //{1} Object status
                    ((int)result[1]).ToString(), // {1}

                    iId,             // {2} Id
                    iParentId,       // {3} ParentId
                    timestamp,       // {4} Timestamp
                    sBranch,         // {5} Branch
                    sRepository));   // {6} Repository
            }
            else if (mbUseDefaultStatusString)
            {
                // The second array element is cast to the Status enum to look up its localized
                // label.
                NotifyMessage(string.Format(mFormat,
                    //{0} Object name
                    result[0],              // {0}

                    //{1} Object status
                    GetDefaultStatusString((Codice.Client.Commands.Status)result[1]))); // {1}
            }
            else
            {
                NotifyMessage(string.Format(mFormat,
                    //{0} Object name
                    result[0],              // {0}

                    //{1} Object status
                    ((int)result[1]).ToString())); // {1}
            }
        }

        /// <summary>
        /// Chosen in Execute and read by DoDisplayObject.
        /// </summary>
        string mFormat = string.Empty;

        #endregion

        /// <summary>
        /// Builds a multi-line report with one labelled line per timer field, ending with the total
        /// from GetTotalTime.
        /// </summary>
        private string GetStatsString(GetStatusTimer timer)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("Time Time Before Recurse: {0}{1}",
                timer.beforeRecurseTime, System.Environment.NewLine));
            sb.Append(string.Format("Time fsNodes: {0}{1}",
                timer.fsNodesTime, System.Environment.NewLine));
            sb.Append(string.Format("Time GetWorkspaceInfo: {0}{1}",
                timer.getWorkspaceInfoTime, System.Environment.NewLine));
            sb.Append(string.Format("Time GetWorkspaceTree: {0}{1}",
                timer.getWorkspaceTreeTime, System.Environment.NewLine));
            sb.Append(string.Format("Time IsSameFileCheck: {0}{1}",
                timer.isSameFileCheck, System.Environment.NewLine));
            sb.Append(string.Format("Time PathResolver: {0}{1}",
                timer.pathResolverTime, System.Environment.NewLine));
            sb.Append(string.Format("Time PathCombine: {0}{1}",
                timer.pathCombineTime, System.Environment.NewLine));
            sb.Append(string.Format("Time CheckChanged: {0}{1}",
                timer.checkChangedTime, System.Environment.NewLine));
            sb.Append(string.Format("Time CheckExcluded: {0}{1}",
                timer.checkExcludedTime, System.Environment.NewLine));
            sb.Append(string.Format("Time DisplayObject: {0}{1}",
                timer.displayObjectsTime, System.Environment.NewLine));
            sb.Append("Time per method" + System.Environment.NewLine);
            sb.Append(string.Format("Time method Print: {0}{1}",
                timer.printMethodTime, System.Environment.NewLine,
                System.Environment.NewLine));
            sb.Append(string.Format("Time method GetStatus (with recurse): {0}{1}",
                timer.getStatusRecursive, System.Environment.NewLine));
            sb.Append(string.Format("Total time: {0}{1}",
                timer.GetTotalTime(), System.Environment.NewLine));

            return sb.ToString();
        }

        /// <summary>
        /// Both flags are set on each run in Execute; mbUseDefaultStatusString is consulted only
        /// when mbWithRevInfo is false.
        /// </summary>
        private bool mbWithRevInfo = false;
        private bool mbUseDefaultStatusString = false;
    }
}
