/*
 * Implements the log console command: it turns the arguments into a UserOptions record, resolves
 * up to two changeset bounds and the repository to read, asks LogCmdImpl for the changesets, and
 * prints them. Output is either XML or text. Text output comes from user templates whose named
 * placeholders, such as {changesetid} or {path}, are rewritten into numbered string.Format
 * patterns. Each changeset line embeds the joined per-item text built by GetItemsInfo.
 * GetUserOptions returns null for unknown or contradictory options, which makes Execute print
 * usage and return 1; other failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Log;
using Codice.Client.BaseCommands.Unix;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;
using DiffNodeStatus = Codice.CM.Common.Merge.Difference.DiffNodeStatus;

namespace Codice.Client.Cm.Commands
{
    internal class LogCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LOG");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LOG");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LOG");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            UserOptions userOptions = GetUserOptions(
                notifier, cla, UnityOrgResolver);

            if (userOptions == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The workspace may be null here, since the log can run outside a workspace;
            // GetItemsInfo checks for that case.
            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);
            RepositoryInfo repInfoFromWorkspace = GetCurrentRepository();
            RepositoryInfo repInfoFromExplicitRepSpec =
                RepositorySpecResolverProvider.Get().GetRepInfo(
                    userOptions.ExplicitRepository);

            // The positional changeset (ToCs) is resolved first, against the workspace repository.
            // When there is no workspace, its repository becomes the default for resolving the
            // --from changeset.
            RepositoryInfo repInfoFromStartCs;
            ChangesetInfo objToCs = GetChangesetInfo(
                repInfoFromWorkspace, userOptions.ToCs, UnityOrgResolver,
                out repInfoFromStartCs);

            RepositoryInfo repInfoFromEndCs;
            ChangesetInfo objFromCs = GetChangesetInfo(
                repInfoFromWorkspace ?? repInfoFromStartCs,
                userOptions.FromCs, UnityOrgResolver,
                out repInfoFromEndCs);

            // Both bounds must belong to the same repository. When only one bound is given, there
            // is nothing to compare.
            if (objToCs != null &&
                objFromCs != null &&
                !repInfoFromStartCs.Equals(repInfoFromEndCs))
            {
                throw new CmClientException(
                    "MUST_BE_ON_SAME_REP",
                    userOptions.ToCs, userOptions.FromCs);
            }

            // Repository precedence: the positional changeset's repository, then the --from
            // changeset's, then an explicit repository argument, then the workspace's. For
            // example, running outside a workspace with only a repository argument logs that
            // repository.
            RepositoryInfo logRepInfo = repInfoFromStartCs ?? repInfoFromEndCs ??
                repInfoFromExplicitRepSpec ?? repInfoFromWorkspace;

            // Reached when nothing could be resolved, for example with no workspace, no repository
            // argument and no changeset arguments.
            if (logRepInfo == null)
            {
                throw new CmClientException("LOG_ON_PRIVATE_NOT_CS_REP");
            }

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);

            List<LogChangesetInfo> logResult =
                new LogCmdImpl(notifier).GetLog(
                    wkInfo,
                    logRepInfo,
                    objFromCs,
                    objToCs,
                    userOptions.Options);

            // Returns 0 even for an empty log, because PrintResults then simply prints nothing.
            PrintResults(notifier, logRepInfo, wkInfo, logResult, userOptions, xmlOutputConfig);
            return 0;
        }

        /// <summary>
        /// Resolves one changeset argument to its ChangesetInfo and reports the repository it
        /// belongs to through repInfo. repInfo stays null when the argument is empty or "-1", in
        /// which case null is returned. A spec without a repository, or one that resolves to
        /// something other than a changeset, raises an exception.
        /// </summary>
        ChangesetInfo GetChangesetInfo(
            RepositoryInfo defaultRep,
            string cs,
            IUnityOrgResolver unityOrgResolver,
            out RepositoryInfo repInfo)
        {
            repInfo = null;

            // "-1" stands for "no bound" in this command. GetUserOptions tests the same value to
            // decide on the Tree option.
            if (string.IsNullOrEmpty(cs) || cs == "-1")
                return null;

            SpecGenerator specGenerator = new SpecGenerator(defaultRep);
            SpecResolver specResolver = new SpecResolver(defaultRep);

            ChangesetSpec changesetSpec = specGenerator.GenChangesetSpec(
                false, cs, unityOrgResolver);

            if (changesetSpec == null)
                specGenerator.ExceptIncorrectSpec(cs);

            if (changesetSpec.repSpec == null)
            {
                throw new CmException(
                    "NO_REP_FOR_CLIENT_SPEC",
                    string.Format("cs:{0}", changesetSpec.csNumber),
                    "cs:13@rep:default@localhost:8084");
            }

            // Reuses defaultRep when the spec names that same repository. Only a spec pointing
            // elsewhere costs another resolution through SpecResolver.
            repInfo = changesetSpec.repSpec.EqualsToRepInfo(defaultRep) ?
                defaultRep :
                specResolver.GetRepInfo(changesetSpec.repSpec);

            var info = specResolver.GetObjectInfoFromSpec(
                    changesetSpec) as ChangesetInfo;

            if (info == null)
            {
                throw new CmException("CHANGESET_DOESNTEXIST", cs);
            }

            return info;
        }

        /// <summary>
        /// A null or empty result prints nothing at all, not even an empty XML list.
        /// </summary>
        static void PrintResults(
            ICmdNotifier notifier,
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            List<LogChangesetInfo> results,
            UserOptions userOptions,
            XmlOutputConfig xmlOutputConfig)
        {
            if (results == null || results.Count == 0)
                return;

            if (xmlOutputConfig != null)
            {
                XmlOutputSerializer.Serialize(xmlOutputConfig, results, "LogList");
                return;
            }

            // Both templates are translated once, before the loop, and reused for every changeset.
            string csFormat = TranslateCsFormat(
                userOptions.CsFormat, userOptions.DateFormat);

            string itemsFormat = TranslateItemsFormat(
                userOptions.ItemFormat, userOptions.DateFormat);

            foreach (LogChangesetInfo log in results)
            {
                string infoItems = GetItemsInfo(
                    repInfo, wkInfo, log.Changes, itemsFormat, userOptions);

                long unixDate = UnixBaseServices.ConvertToUnixTime(log.Date);

                // The argument order must match the indices assigned in TranslateCsFormat: 0 id, 1
                // branch, 2 date, 3 owner, 4 comment, 5 items text, 6 repository name, 7 server, 8
                // object id, 9 unix date, 10 GUID.
                notifier.NotifyMessage(string.Format(
                    csFormat,
                    log.ChangesetId,
                    log.Branch,
                    log.Date,
                    log.Owner,
                    log.Comment,
                    infoItems,
                    repInfo.Name,
                    ResolveServer.ToDisplayString(repInfo.Server),
                    log.ObjId,
                    unixDate,
                    log.GUID));
            }
        }

        /// <summary>
        /// Only the opening "{name" of each placeholder is replaced, so any alignment or format
        /// suffix the user wrote survives. For example, "{changesetid,6}@{branch}" becomes
        /// "{0,6}@{1}". No placeholder prefix is a prefix of another, so the order of the
        /// replacements does not change the result. An empty template yields an empty string.
        /// </summary>
        static string TranslateCsFormat(string csFormat, string dateFormat)
        {
            if (string.IsNullOrEmpty(csFormat))
                return string.Empty;

            return csFormat
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{changesetid", "{0")
                .Replace("{branch", "{1")
                .Replace("{date", GetDateFormatParam(dateFormat, 2))
                .Replace("{owner", "{3")
                .Replace("{comment", "{4")
                .Replace("{items", "{5")
                .Replace("{repository", "{6")
                .Replace("{repserver", "{7")
                .Replace("{id", "{8")
                .Replace("{unixdate", "{9")
                .Replace("{guid", "{10");
        }

        /// <summary>
        /// Builds the opening of a date placeholder; the user's closing brace completes it. With
        /// dateFormat "yyyy-MM-dd" and index 2 it returns "{2:yyyy-MM-dd". An empty argument falls
        /// back to the client configuration's output date format. If that is empty too, only "{2"
        /// is returned, and default DateTime formatting applies.
        /// </summary>
        static string GetDateFormatParam(string dateFormat, int dateFieldIndex)
        {
            string format = "{" + dateFieldIndex.ToString();

            if (string.IsNullOrEmpty(dateFormat))
                dateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            if (string.IsNullOrEmpty(dateFormat))
                return format;

            return string.Format("{0}:{1}", format, dateFormat);
        }

        /// <summary>
        /// Same rewriting scheme as TranslateCsFormat, with the item indices used by GetItemsInfo:
        /// the date goes to slot 4, the status texts to 5 and 6, and the unix date to 13.
        /// </summary>
        static string TranslateItemsFormat(string itemsFormat, string dateFormat)
        {
            if (string.IsNullOrEmpty(itemsFormat))
                return string.Empty;

            return itemsFormat
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{path", "{0")
                .Replace("{branch", "{1")
                .Replace("{revno", "{2")
                .Replace("{owner", "{3")
                .Replace("{date", GetDateFormatParam(dateFormat, 4))
                .Replace("{shortstatus", "{5")
                .Replace("{fullstatus", "{6")
                .Replace("{revid", "{7")
                .Replace("{parentrevid", "{8")
                .Replace("{srcparentitemid", "{9")
                .Replace("{srccmpath", "{10")
                .Replace("{dstparentitemid", "{11")
                .Replace("{dstcmpath", "{12")
                .Replace("{unixdate", "{13");
        }

        /// <summary>
        /// Formats every change of one changeset with the item template and concatenates the
        /// results with no separator, so line breaks come only from {newline} in the template. No
        /// changes gives an empty string, which then fills the {items} slot.
        /// </summary>
        static string GetItemsInfo(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            IList<LogChangeInfo> items,
            string itemFormat,
            UserOptions userOptions)
        {
            if (items == null || items.Count == 0)
                return string.Empty;

            StringBuilder builder = new StringBuilder();

            // Looked up once per changeset rather than per item. It is null when there is no
            // workspace.
            RepositoryInfo currentWkRepository = wkInfo == null ? null :
                WorkspaceTreeHandler.Get().GetRepositoryFromPath(wkInfo.ClientPath);

            foreach (LogChangeInfo item in items)
            {
                long unixDate = UnixBaseServices.ConvertToUnixTime(item.Date);

                // How the path is shown depends on the --repositorypaths and --fullpath options,
                // passed through as flags.
                string path = UserDefinedPathFormatter.GetPath(
                    repInfo,
                    currentWkRepository,
                    wkInfo,
                    item.DstCmPath,
                    userOptions.HasToPrintRepositoryPaths,
                    userOptions.HasToPrintAbsolutePaths);

                builder.AppendFormat(
                    itemFormat,
                    path,
                    item.Branch,
                    item.RevNo,
                    item.Owner,
                    item.Date,
                    GetShortType(item),
                    GetLongType(item),
                    item.RevId,
                    item.ParentRevId,
                    item.SrcParentItemId,
                    item.SrcCmPath,
                    item.DstParentItemId,
                    item.DstCmPath,
                    unixDate);
            }

            return builder.ToString();
        }

        /// <summary>
        /// One-letter code for {shortstatus}. Any status other than the four listed yields an empty
        /// string.
        /// </summary>
        static string GetShortType(LogChangeInfo change)
        {
            switch (change.Type)
            {
                case DiffNodeStatus.Added:
                    return "A";

                case DiffNodeStatus.Changed:
                    return "C";

                case DiffNodeStatus.Modified:
                    return "M";

                case DiffNodeStatus.Deleted:
                    return "D";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Localized status name for {fullstatus}, with the same empty fallback for unlisted
        /// statuses.
        /// </summary>
        static string GetLongType(LogChangeInfo change)
        {
            switch (change.Type)
            {
                case DiffNodeStatus.Added:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LogTypeAdded);

                case DiffNodeStatus.Changed:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LogTypeChanged);

                case DiffNodeStatus.Modified:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LogTypeModified);

                case DiffNodeStatus.Deleted:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LogTypeDeleted);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Parses the command line into UserOptions. It returns null when an option is not in the
        /// accepted list, or when --ancestors comes with no changeset argument or together with
        /// --allbranches.
        /// </summary>
        static UserOptions GetUserOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            string[] validOptions =
            {
                "--from", "-f", "--allbranches", "-a", "--csFormat",
                "--itemFormat", "--ancestors", "--xml", "--encoding",
                "--repositorypaths", "--fullpath", "--fullpaths", "--fp",
                "--dateformat"
            };

            string optError;
            if (!CheckCommandOptions.Check(cla, validOptions, out optError))
            {
                notifier.NotifyError(optError);
                return null;
            }

            var result = new UserOptions();

            // The single positional argument is tried as a repository spec first. Only when that
            // fails is it kept as the target changeset, so ToCs and ExplicitRepository are never
            // both set.
            var argument = cla.ReadArgument();
            var specGenerator = new SpecGenerator();

            result.ExplicitRepository = specGenerator.GenRepositorySpec(
                true, argument, unityOrgResolver);

            if (result.ExplicitRepository == null)
                result.ToCs = argument;

            result.FromCs = cla["--from"] ?? cla["-f"];

            result.DateFormat = cla["--dateformat"];

            result.ItemFormat = cla["--itemFormat"] ?? BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LogDefaultItemFormat);

            result.HasToPrintAbsolutePaths =
                cla["--fullpath"] != null || cla["--fullpaths"] != null || cla["--fp"] != null;

            result.HasToPrintRepositoryPaths = cla["--repositorypaths"] != null;

            bool hasToPrintAllBranches = cla["--allbranches"] != null
                || cla["-a"] != null;

            // Ancestors mode uses its own default changeset template and returns early, so none of
            // the --from handling below applies.
            if (cla["--ancestors"] != null)
            {
                if (string.IsNullOrEmpty(result.ToCs))
                    return null;

                if (hasToPrintAllBranches)
                    return null;

                result.CsFormat = cla["--csFormat"] ?? BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.LogAncestorsDefaultCsFormat);

                result.Options |= LogOptions.OnlyData;
                result.Options |= LogOptions.Ancestors;

                // With no --from value, or with "-1", the Tree option is added as well.
                if (string.IsNullOrEmpty(result.FromCs) || result.FromCs == "-1")
                    result.Options |= LogOptions.Tree;

                return result;
            }

            result.CsFormat = cla["--csFormat"] ?? BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LogDefaultCsFormat);

            // Without --from, the Branch option is set when --allbranches is given or when no
            // changeset argument was given. The two helper checks together reduce to ToCs being
            // empty, because ToCs is left unset whenever a repository was parsed. So "log cs:10"
            // gets no Branch option, while a bare "log" does.
            if (string.IsNullOrEmpty(result.FromCs))
            {
                if (hasToPrintAllBranches || RepositoryIsSpecified(result) || NoArgumentSpecified(result))
                    result.Options |= LogOptions.Branch;

                return result;
            }

            // "-1" adds the Tree option. Any other --from value is resolved later in Execute
            // through GetChangesetInfo.
            if (result.FromCs == "-1")
            {
                result.Options |= LogOptions.Tree;
            }

            if (hasToPrintAllBranches)
            {
                result.Options |= LogOptions.Branch;
            }

            return result;
        }

        static bool NoArgumentSpecified(UserOptions result)
        {
            return string.IsNullOrEmpty(result.ToCs) &&
                result.ExplicitRepository == null;
        }

        static bool RepositoryIsSpecified(UserOptions result)
        {
            return result.ExplicitRepository != null;
        }

        /// <summary>
        /// Parsed command-line state handed from GetUserOptions to Execute and PrintResults. ToCs
        /// and FromCs stay raw strings until GetChangesetInfo resolves them.
        /// </summary>
        class UserOptions
        {
            internal string ToCs;
            internal string FromCs;
            internal RepositorySpec ExplicitRepository;
            internal string CsFormat;
            internal string ItemFormat;
            internal string DateFormat;
            internal LogOptions Options;
            internal bool HasToPrintAbsolutePaths;
            internal bool HasToPrintRepositoryPaths;
        }
    }
}
