/*
 * Collects item history revisions for the history command and emits them in one of three forms: an
 * XML document, a labelled multi-line long format, or one line per revision built from a
 * caller-supplied composite format string. HistoryRevisionPrinter fixes its mode from the
 * constructor arguments. Callers call PrintHeader once per item, then PrintRevisionDisplay for
 * each of that item's revisions, and FlushOutput once at the end. In XML mode nothing is written
 * until FlushOutput, because PrintHeader opens a new RevisionHistoryDisplay entry and later
 * revisions are appended to it. RevisionDisplay's static factories turn regular, removed and moved
 * history records into flat string fields that both the text and XML paths read.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// The output mode cannot change between calls because every field is readonly and set only in
    /// the constructor, so all calls on one instance go through the same branches.
    /// </summary>
    internal class HistoryRevisionPrinter
    {
        internal HistoryRevisionPrinter(
            IConsolePrinter consolePrinter,
            bool isLongFormat,
            string format,
            XmlOutputConfig xmlOutputConfig)
        {
            mConsolePrinter = consolePrinter;
            mIsLongFormat = isLongFormat;
            mFormat = format;
            mXmlOutputConfig = xmlOutputConfig;

            // The result container exists only in XML mode and stays null otherwise, which is why
            // every use of mXmlResults sits behind the same IsXmlOutput check.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
                mXmlResults = new RevisionHistoriesDisplay();
        }

        internal void PrintHeader(ICmdNotifier notifier,
            string itemName, bool bIsWorkspaceRevision)
        {
            // Headers are produced only in long format or when an XML output config was passed;
            // the default short format prints revisions with no header at all.
            if (!mIsLongFormat && mXmlOutputConfig == null)
                return;

            string path = itemName;

            // A workspace item is named relative to the current directory, so it is made absolute
            // for display. Path.Combine returns itemName unchanged when it is already rooted. For
            // example, current directory /wk and item src/a.cs give /wk/src/a.cs.
            if (bIsWorkspaceRevision)
                path = Path.Combine(CurrentDirectory.Get(), itemName);

            // In XML mode the header opens a new history entry that later PrintRevisionDisplay
            // calls fill, so it must be called before the item's revisions.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                mXmlResults.Add(path);
                return;
            }

            notifier.NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BRANCH_HISTORY_HEADER), path));
            notifier.NotifyMessage(SEPARATOR);
        }

        internal void PrintRevisionDisplay(RevisionDisplay revisionDisplay)
        {
            // Appends to the entry opened by the most recent PrintHeader; in XML mode, calling
            // this before any header finds CurrentRevisionHistory still null.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                mXmlResults.CurrentRevisionHistory.Add(revisionDisplay);
                return;
            }

            if (mIsLongFormat)
            {
                PrintLongFormat(revisionDisplay);
                return;
            }

            // Argument positions match the indexes that the history command's TranslateFormat
            // produces: 0 time, 1 changeset, 2 branch, 3 markers (always empty here), 4 comment,
            // and so on up to 14 hash. For example, the format "{1} {2}" with changeset 42 on
            // branch /main yields "42 /main".
            WriteLine(string.Format(
                mFormat,
                revisionDisplay.LocalTimeStamp,
                revisionDisplay.ChangesetNumber,
                revisionDisplay.Branch,
                string.Empty,
                revisionDisplay.Comment,
                revisionDisplay.Owner,
                revisionDisplay.ObjId,
                revisionDisplay.Repository,
                ResolveServer.ToDisplayString(revisionDisplay.Server),
                (revisionDisplay.RepositorySpec).ToDisplayString(),
                revisionDisplay.DataStatus,
                revisionDisplay.ItemPathOrSpec,
                revisionDisplay.ItemId,
                revisionDisplay.Size,
                revisionDisplay.Hash));
        }

        internal void FlushOutput()
        {
            // Only XML mode buffers output; the text modes have already written everything, so
            // there is nothing to flush.
            if (!XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
                return;

            // The whole collected tree is serialized in one call, so this belongs after all items
            // have been processed.
            XmlOutputSerializer.Serialize(mXmlOutputConfig, mXmlResults);
        }

        /// <summary>
        /// Writes one localized "label: value" line per field in a fixed order, and closes the
        /// block with the separator line so that consecutive revisions are visually divided.
        /// </summary>
        internal void PrintLongFormat(RevisionDisplay revisionDisplay)
        {
            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RevisionSpecResultHeader) + ": {0}",
                revisionDisplay.RevisionSpec));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BranchResultHeader) + ": {0}",
                revisionDisplay.Branch));

            // The timestamp is printed twice: once as a culture-dependent short date and once as
            // 24-hour time without seconds.
            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.TimeResultHeader) + ": {0:d} {0:HH:mm}",
                revisionDisplay.LocalTimeStamp));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.TypeResultHeader) + ": {0}",
                revisionDisplay.RevisionType));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CsetidResultHeader) + ": {0}",
                revisionDisplay.ChangesetNumber));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.OwnerResultHeader) + ": {0}",
                revisionDisplay.Owner));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RepositoryResultHeader) + ": {0}",
                revisionDisplay.Repository));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ServerResultHeader) + ": {0}",
                ResolveServer.ToDisplayString(revisionDisplay.Server)));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RepSpecResultHeader) + ": {0}",
                (revisionDisplay.RepositorySpec).ToDisplayString()));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DataResultHeader) + ": {0}",
                revisionDisplay.DataStatus));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemIdResultHeader) + ": {0}",
                revisionDisplay.ItemId));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemPathResultHeader) + ": {0}",
                revisionDisplay.ItemPathOrSpec));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SizeResultHeader) + ": {0}",
                revisionDisplay.Size));

            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.HashResultHeader) + ": {0}",
                revisionDisplay.Hash));

            // The comment is left-aligned and padded to at least 77 characters; longer comments
            // are written in full, not truncated.
            WriteLine(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CommentResultHeader) + ": {0,-77}",
                revisionDisplay.Comment));

            WriteLine(string.Format(SEPARATOR));
        }

        void WriteLine(string msg)
        {
            // A null printer turns all text output into a no-op instead of failing; XML mode never
            // reaches this method.
            if (mConsolePrinter == null)
                return;

            mConsolePrinter.WriteLine(msg);
        }

        readonly IConsolePrinter mConsolePrinter;
        readonly bool mIsLongFormat;
        readonly string mFormat;
        readonly XmlOutputConfig mXmlOutputConfig;
        readonly RevisionHistoriesDisplay mXmlResults;

        const string SEPARATOR = "--------------------------";
    }

    /// <summary>
    /// This is the root of the XML output; XmlTypeAttribute sets the serialized type name
    /// independently of the class name.
    /// </summary>
    [XmlTypeAttribute(TypeName = "RevisionHistoriesResult")]
    public class RevisionHistoriesDisplay
    {
        /// <summary>
        /// This is a public field so that XmlSerializer writes it. It stays null until the first
        /// Add, so a run with no headers serializes no history entries.
        /// </summary>
        public List<RevisionHistoryDisplay> RevisionHistories;

        /// <summary>
        /// Exposes the entry most recently created by Add. The backing field is private and this
        /// property is not public, so neither appears in the serialized XML.
        /// </summary>
        internal RevisionHistoryDisplay CurrentRevisionHistory
        {
            get { return mCurrentRevisionHistory; }
        }

        internal void Add(string itemPath)
        {
            if (RevisionHistories == null)
                RevisionHistories = new List<RevisionHistoryDisplay>();

            // Each call starts a fresh entry and makes it current, so revisions added afterwards
            // belong to the newest item. Calling Add twice with the same path yields two separate
            // entries.
            mCurrentRevisionHistory = new RevisionHistoryDisplay();
            mCurrentRevisionHistory.ItemName = itemPath;

            RevisionHistories.Add(mCurrentRevisionHistory);
        }

        RevisionHistoryDisplay mCurrentRevisionHistory;
    }

    [XmlTypeAttribute(TypeName = "RevisionHistory")]
    public class RevisionHistoryDisplay
    {
        public string ItemName;

        public List<RevisionDisplay> Revisions = new List<RevisionDisplay>();

        internal void Add(RevisionDisplay revision)
        {
            // Revisions is already initialized when the object is created; this check covers the
            // public field having been set to null afterwards.
            if (Revisions == null)
                Revisions = new List<RevisionDisplay>();

            Revisions.Add(revision);
        }
    }

    /// <summary>
    /// Flat, string-valued view of one history line. Public fields become XML elements; the
    /// internal ObjId, Changeset and LocalTimeStamp fields are not serialized and serve the text
    /// format and the sorting.
    /// </summary>
    [XmlTypeAttribute(TypeName = "Revision")]
    public class RevisionDisplay
    {
        public string RevisionSpec;

        public string Branch;

        /// <summary>
        /// This is the string form of the timestamp for XML; the text output formats LocalTimeStamp
        /// directly instead.
        /// </summary>
        public string CreationDate;

        public string RevisionType;

        public string ChangesetNumber;

        public string Owner;

        public string Comment;

        public string Repository;
        
        public string Server;
        
        public RepositorySpec RepositorySpec;
        
        public string DataStatus;

        public string ItemPathOrSpec;

        public string ItemId;

        public string Size;

        public string Hash;

        /// <summary>
        /// Builds the entry for a regular revision. RevisionSpec has the form item#cs:N; for
        /// example, item foo.c in changeset 42 gives foo.c#cs:42.
        /// </summary>
        internal static RevisionDisplay GetRevisionDiplay(
            HistoryRevision historyRevision,
            RepositorySpec repSpec,
            string itemName,
            string itemId,
            string branch)
        {
            RevisionDisplay revisionDisplay = BuildRevisionDisplay(historyRevision, repSpec);

            revisionDisplay.RevisionSpec = string.Format("{0}#cs:{1}",
                        itemName, historyRevision.ChangeSet);

            revisionDisplay.Branch = branch;

            revisionDisplay.RevisionType = StringItemType.GetItemType(historyRevision.Type);

            revisionDisplay.Changeset = historyRevision.ChangeSet;

            // The display string becomes CO for a checked-out revision, while the numeric
            // Changeset set above keeps the real number so that ordering still works.
            revisionDisplay.ChangesetNumber =
                historyRevision.InCheckOut ? "CO" : historyRevision.ChangeSet.ToString();

            revisionDisplay.DataStatus = DataStatusType.GetString(historyRevision.DataStatus);

            revisionDisplay.ItemPathOrSpec = itemName;

            revisionDisplay.ItemId = itemId;

            revisionDisplay.Size = historyRevision.Size.ToString();

            revisionDisplay.Hash = historyRevision.Hash;

            return revisionDisplay;
        }

        /// <summary>
        /// Describes a move of the item. The spec and changeset come from the destination directory
        /// revision, and Branch is reused to carry the localized moved-from/to text built from the
        /// source and destination paths. Type and data status are blank, and path, item id, size
        /// and hash keep BuildRevisionDisplay's defaults.
        /// </summary>
        internal static RevisionDisplay GetMovedRevisionDiplay(
            MoveRealizationInfo moveInfo,
            RepositorySpec repSpec,
            string itemName)
        {
            RevisionDisplay movedRevisionDisplay = BuildRevisionDisplay(moveInfo, repSpec);

            movedRevisionDisplay.RevisionSpec = string.Format("{0}#cs:{1}",
                        itemName, moveInfo.DstDirRev.Changeset);

            movedRevisionDisplay.Branch = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MOVED_FROM_TO), moveInfo.SrcCmPath, moveInfo.DstCmPath);

            movedRevisionDisplay.RevisionType = string.Empty;

            movedRevisionDisplay.ChangesetNumber = moveInfo.DstDirRev.Changeset.ToString();

            movedRevisionDisplay.Changeset = moveInfo.DstDirRev.Changeset;

            movedRevisionDisplay.DataStatus = string.Empty;

            return movedRevisionDisplay;
        }

        /// <summary>
        /// Follows the same pattern as the moved case for a removal: the changeset comes from the
        /// directory revision, and Branch holds the localized removed text with the removed path.
        /// </summary>
        internal static RevisionDisplay GetRemovedRevisionDiplay(
            RemovedRealizationInfo removedInfo,
            RepositorySpec repSpec,
            string itemName)
        {
            RevisionDisplay removedRevisionDisplay = BuildRevisionDisplay(removedInfo, repSpec);

            removedRevisionDisplay.RevisionSpec = string.Format("{0}#cs:{1}",
                        itemName, removedInfo.DirRev.Changeset);

            removedRevisionDisplay.Branch = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.REMOVED), removedInfo.CmPath);

            removedRevisionDisplay.RevisionType = string.Empty;

            removedRevisionDisplay.ChangesetNumber = removedInfo.DirRev.Changeset.ToString();

            removedRevisionDisplay.Changeset = removedInfo.DirRev.Changeset;

            removedRevisionDisplay.DataStatus = string.Empty;

            return removedRevisionDisplay;
        }

        /// <summary>
        /// These fields are internal, so XmlSerializer skips them; the text output and the history
        /// command's ordering use them.
        /// </summary>
        internal long ObjId;
        internal long Changeset;
        internal System.DateTime LocalTimeStamp;

        /// <summary>
        /// Fills the fields shared by all three factories from any repository object. The owner's
        /// SEID is resolved to a user name, and repository and server come from repSpec.
        /// Item-specific fields start as empty strings, with Size set to "0", so the format never
        /// receives null for them.
        /// </summary>
        static RevisionDisplay BuildRevisionDisplay(RepObjectInfo repObj, RepositorySpec repSpec)
        {
            return new RevisionDisplay
            {
                CreationDate = XmlOutputSerializer.DateToString(repObj.LocalTimeStamp),
                Owner = Codice.Client.Common.UserInfo.Get().GetNameFromSeidOnDefaultServer(repObj.Owner),
                Comment = repObj.Comment,
                Repository = repSpec.Name,
                Server = repSpec.Server,
                RepositorySpec = repSpec,
                LocalTimeStamp = repObj.LocalTimeStamp,
                ObjId = repObj.Id,
                ItemPathOrSpec = string.Empty,
                ItemId = string.Empty,
                Size = "0",
                Hash = string.Empty
            };
        }

        /// <summary>
        /// Maps data availability values to localized labels. The labels are read once, when the
        /// static fields are initialized, and keep the text returned at that time.
        /// </summary>
        internal class DataStatusType
        {
            public static string AVAILABLE = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DATA_STATUS_AVAILABLE);
            public static string ARCHIVED = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DATA_STATUS_ARCHIVED);
            public static string PURGED = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DATA_STATUS_PURGED);
            public static string UNKNOWN = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DATA_STATUS_UNKNOWN);

            public static string GetString(HistoryRevision.DataAvailability type)
            {
                switch (type)
                {
                    case HistoryRevision.DataAvailability.AVAILABLE:
                        return AVAILABLE;
                    case HistoryRevision.DataAvailability.ARCHIVED:
                        return ARCHIVED;
                    case HistoryRevision.DataAvailability.PURGED:
                        return PURGED;
                    // Any value not listed above maps to the unknown label.
                    default:
                        return UNKNOWN;
                }
            }
        }
    }
}
