/*
 * Prints the history of one or more items, given as workspace paths or as serverpath: or rev:
 * specs. Execute parses the options, builds one HistoryRevisionPrinter shared by all items, and
 * calls RevisionHistory for each argument. Each call gathers the regular revisions and,
 * optionally, removal and move records, then sorts them by time and changeset. It trims them to
 * the limit and hands them to the printer after the item's header. The printer is flushed once
 * after the loop so XML output covers every item. The exit code is 1 if any item failed or no item
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

using Mono.Options;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Cm.Commands
{
    internal class RevisionHistoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_HISTORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_HISTORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_HISTORY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier consoleNotifier = this;

            string[] options = { "--format", "--long", "--symlink", "--xml", "--encoding",
                "--moveddeleted", "--limit" };

            // An unknown option stops the command before any output, with exit code 1.
            if (!CheckCommandOptions.Check(cla, options, out string error))
            {
                consoleNotifier.NotifyError(error);
                return 1;
            }

            string format = FormatString.GetInfoFormatString(
                TranslateFormat(cla["--format"]),
                DEFAULT_FORMAT_STRING,
                "time",
                "csetid",
                "revnumber",
                "branch",
                "markers",
                "owner",
                "id",
                "repository",
                "server",
                "repspec",
                "status",
                "path",
                "itemid",
                "size",
                "hash");

            bool resolveSymlink = (cla["--symlink"] != null);
            bool isLongFormat = (cla["--long"] != null);
            bool showMovedDeleted = cla["--moveddeleted"] != null;
            bool isLimitEnabled = cla["--limit"] != null;

            var historyRevisionPrinter = new HistoryRevisionPrinter(
                GetConsolePrinter(),
                isLongFormat,
                format,
                GetXmlOutputConfig(cla));

            int retVal = 0;
            string itemName;

            int limit = 0;
            // The --limit value is parsed as an integer; 0, the value used when the option is
            // absent, means no limit.
            if (isLimitEnabled)
                limit = int.Parse(cla["--limit"]);
               
            // Each item is processed independently: a failure sets the exit code to 1, but later
            // items still run.
            while ((itemName = cla.ReadArgument()) != null)
            {
                if(RevisionHistory(
                    consoleNotifier,
                    itemName,
                    resolveSymlink,
                    showMovedDeleted,
                    limit,
                    historyRevisionPrinter,
                    UnityOrgResolver) != 0)
                    retVal = 1;
            }

            // FlushOutput is called once after all items, because in XML mode the printer has only
            // been collecting.
            historyRevisionPrinter.FlushOutput();

            // No item argument at all is a usage error; this check runs after the loop, so
            // FlushOutput has already run by then.
            if (cla.ArgumentReadCount() == 0)
            {
                consoleNotifier.NotifyError(GetUsage(cla));
                retVal = 1;
            }

            return retVal;
        }

        /// <summary>
        /// Turns named placeholders into the positional indexes that HistoryRevisionPrinter passes
        /// to string.Format. Only the opening of each placeholder is replaced, so alignment and
        /// format suffixes survive: "{date:d} {comment,-20}" becomes "{0:d} {4,-20}". No name is a
        /// prefix of another, so the replacement order does not change the result.
        /// </summary>
        static string TranslateFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
                return string.Empty;

            return format
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine)
                .Replace("{date", "{0")
                .Replace("{changesetid", "{1")
                .Replace("{branch", "{2")
                .Replace("{markers", "{3")
                .Replace("{comment", "{4")
                .Replace("{owner", "{5")
                .Replace("{id", "{6")
                .Replace("{repository", "{7")
                .Replace("{server", "{8")
                .Replace("{repspec", "{9")
                .Replace("{datastatus", "{10")
                .Replace("{path", "{11")
                .Replace("{itemid", "{12")
                .Replace("{size", "{13")
                .Replace("{hash", "{14");
        }

        /// <summary>
        /// Gathers and prints one item's history. It returns 0, or 1 after reporting a CmException
        /// message; other exception types propagate to the caller.
        /// </summary>
        static int RevisionHistory(
            ICmdNotifier notifier,
            string itemName,
            bool processSymlinks,
            bool showMovedDeleted,
            int limit,
            HistoryRevisionPrinter historyRevisionPrinter,
            IUnityOrgResolver unityOrgResolver)
        {
            IBaseCommands baseCommands = new BaseCommandsImpl();

            List<RevisionDisplay> revisionDisplays = new List<RevisionDisplay>();
            try
            {
                bool isWorkspaceRevision = false;

                ItemHistory itemHistory;
                RepositoryInfo repInfo = GetCurrentRepository();

                RevisionInfo itemRevisionInfo;

                // For a spec, the spec is resolved to a revision, and that revision's item id and
                // repository then drive the history query.
                if (IsRevisionSpec(itemName))
                {
                    SpecGenerator generator = new SpecGenerator(repInfo);
                    SpecResolver resolver = new SpecResolver();
                    BaseRevSpec baseRevSpec = generator.GenRevSpec(
                        false, itemName, unityOrgResolver);

                    if (baseRevSpec == null)
                        generator.ExceptIncorrectSpec(itemName);

                    itemRevisionInfo = resolver.GetObjectInfoFromSpec(baseRevSpec) as RevisionInfo;

                    if (itemRevisionInfo == null)
                        throw new CmException("ITEM_REVISION_CANT_BE_FOUND_ON_CSET");

                    // The history is read from the repository named by the spec, which may differ
                    // from the current one.
                    repInfo = resolver.GetRepInfo(baseRevSpec.repSpec);

                    itemHistory = baseCommands.GetRevisionHistory(
                        repInfo, itemRevisionInfo.ItemId);
                }
                else
                {
                    // For a workspace path, the history comes straight from the path. The
                    // workspace tree node only supplies the item id used below; when no node is
                    // found, itemRevisionInfo stays null.
                    itemHistory = baseCommands.GetRevisionHistory(
                        itemName, processSymlinks);

                    isWorkspaceRevision = true;

                    string historyFilePath = processSymlinks ? itemName :
                        Codice.Client.Common.Platform.GetPath(itemName);

                    WorkspaceTreeNode workspaceTreeNode = baseCommands.
                        GetWorkspaceTreeNodeFromPath(historyFilePath);
                    
                    itemRevisionInfo = workspaceTreeNode != null ? workspaceTreeNode.RevInfo : null;
                }

                // An unknown item leaves the id empty instead of failing.
                var itemId = itemRevisionInfo == null ? string.Empty :
                    itemRevisionInfo.ItemId.ToString();

                revisionDisplays.AddRange(
                    GetRevisionDisplays(itemName, itemId, itemHistory));

                // Removal and move queries filter by item id, so they are skipped when the id is
                // unknown, even if --moveddeleted was given.
                if (showMovedDeleted && itemRevisionInfo != null)
                {
                    QueryResult result = baseCommands.FindQuery(
                        repInfo, string.Format("find removed where itemid = {0}", itemRevisionInfo.ItemId), null);

                    // The query's rows are in the first element of Result, which is cast to the
                    // record type that each query asks for.
                    List<RemovedRealizationInfo> removedRealizationInfos = (List<RemovedRealizationInfo>)result.Result[0];
                    foreach (RemovedRealizationInfo removedInfo in removedRealizationInfos)
                    {
                        revisionDisplays.Add(RevisionDisplay.GetRemovedRevisionDiplay(
                            removedInfo, repInfo.GetRepSpec(), itemName));
                    }

                    QueryResult result2 = baseCommands.FindQuery(
                        repInfo, string.Format("find moved where itemid = {0}", itemRevisionInfo.ItemId), null);

                    List<MoveRealizationInfo> movedRealizationInfos = (List<MoveRealizationInfo>)result2.Result[0];
                    foreach (MoveRealizationInfo moveInfo in movedRealizationInfos)
                    {
                        revisionDisplays.Add(RevisionDisplay.GetMovedRevisionDiplay(
                            moveInfo, repInfo.GetRepSpec(), itemName));
                    }
                }

                // The header is printed after all records are gathered and before any revision,
                // because XML mode needs it to open the item's entry.
                historyRevisionPrinter.PrintHeader(
                    notifier, itemName, isWorkspaceRevision);

                // Sorting by local time, with changeset as the tiebreaker, interleaves removal and
                // move records with the regular revisions, oldest first.
                IOrderedEnumerable<RevisionDisplay> orderedRevisionDisplays = 
                    revisionDisplays
                        .OrderBy(r => r.LocalTimeStamp)
                        .ThenBy(r => r.Changeset);

                // The limit keeps the newest entries: with 10 entries and limit 3, the first 7 are
                // skipped. A limit above the count skips none, and limit 0 prints all.
                int revisionTail = limit == 0 ? 0 : Math.Max(0, orderedRevisionDisplays.Count() - limit);
                foreach (RevisionDisplay revisionDisplay in orderedRevisionDisplays.Skip(revisionTail))
                {
                    historyRevisionPrinter.PrintRevisionDisplay(revisionDisplay);
                }

                return 0;
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return 1;
            }
        }

        static List<RevisionDisplay> GetRevisionDisplays(
            string itemName, string itemId, ItemHistory itemHistory)
        {
            List<RevisionDisplay> revisionDisplays = new List<RevisionDisplay>();

            // A null history yields an empty list, so an item with only removal or move records
            // still prints those.
            if (itemHistory == null)
                return revisionDisplays;

            foreach (HistoryRevision historyRevision in itemHistory.Revisions)
            {
                string branch = "";
                // A revision with branch id -1, or with a branch missing from the history's branch
                // map, gets an empty branch name.
                if (historyRevision.BranchId != -1 && 
                    itemHistory.Branches.ContainsKey(historyRevision.BranchId))
                {
                    branch = itemHistory.Branches[historyRevision.BranchId].Name;
                }

                revisionDisplays.Add(RevisionDisplay.GetRevisionDiplay(
                    historyRevision, itemHistory.RepSpec, itemName, itemId, branch));
            }
            return revisionDisplays;
        }

        /// <summary>
        /// Only these two prefixes select the spec path; any other text is treated as a workspace
        /// path.
        /// </summary>
        static bool IsRevisionSpec(string itemName)
        {
            return itemName.StartsWith("serverpath:") || itemName.StartsWith("rev:");
        }

        /// <summary>
        /// The default line shows the short date and HH:mm time, the changeset padded to 3
        /// characters, the branch to 26, the data status to 10 and the comment to 77, with line
        /// breaks splitting each revision over three lines.
        /// </summary>
        const string DEFAULT_FORMAT_STRING = "D:{0:d} {0:HH:mm} CS:{1,-3} B:{2,-26}\nDATA:{10,-10}\nC:{4,-77}";
    }
}
