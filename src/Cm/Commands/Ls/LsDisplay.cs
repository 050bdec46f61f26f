/*
 * Buffers listing rows and writes them out at the end, either as XML or as one formatted text line
 * per row. AppendToBuffer converts each LsDisplayObject into an LsDisplayGenericObject of strings,
 * filling fields according to its status: not loaded, controlled or private. FlushOutput must run
 * after all rows are appended. Text output pads the location column to the widest location in the
 * whole buffer, and XML output serializes the buffer as one LsResults document.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Client.Differences;


namespace Codice.Client.Cm.Commands.Ls
{
    /// <summary>
    /// Root of the XML document; each buffered row becomes one LsItem element.
    /// </summary>
    [XmlTypeAttribute(TypeName = "LsResults")]
    public class LsDisplayGenericObjects
    {
        public List<LsDisplayGenericObject> LsItems = new List<LsDisplayGenericObject>();
    }

    [XmlTypeAttribute(TypeName = "LsItem")]
    public class LsDisplayGenericObject
    {
        public string Status;
        public string Name;
        public string CurrentPath;
        public string WkPath;
        public string Type;
        /// <summary>
        /// Location and NewLocation are text-only columns and are left out of the XML.
        /// </summary>
        [XmlIgnoreAttribute]
        public string Location;
        public string Chmod;
        [XmlIgnoreAttribute]
        public string NewLocation;
        /// <summary>
        /// Date reaches XML only through XmlDate, as the string from
        /// XmlOutputSerializer.DateToString.
        /// </summary>
        [XmlIgnoreAttribute]
        public DateTime Date;

        [XmlElementAttribute("Date")]
        public string XmlDate
        {
            get { return XmlOutputSerializer.DateToString(Date); }
            // The empty setter leaves Date untouched on deserialization. XmlSerializer writes only
            // public read/write properties, so the setter is still needed for XmlDate to appear.
            set { }
        }

        /// <summary>
        /// These default to empty strings, so rows that never set them, such as not-loaded items,
        /// print blank columns.
        /// </summary>
        public string Size = String.Empty;
        public string FormattedSize = String.Empty;
        public string Changeset = String.Empty;
        public string Repository = String.Empty;
        public string Owner = String.Empty;
        public string Checkout = String.Empty;
        public string BrId = String.Empty;
        public string RevId = String.Empty;
        public string ParentRevId = String.Empty;
        public string ItemId = String.Empty;
        public string RepId = String.Empty;
        public string Server = String.Empty;
        public string SymlinkTarget = String.Empty;
        public string Hash = String.Empty;
        public string Branch = String.Empty;
        public string Guid = String.Empty;
        public string ItemGuid = String.Empty;
    }

    /// <summary>
    /// Raw row data before formatting; Status decides which Fill method copies which fields.
    /// </summary>
    internal class LsDisplayObject
    {
        public LsDisplayItemStatus Status;
        public long Size;
        public System.DateTime Date;
        public string Type;
        public string CurrentPath;
        public string Name;
        public string WorkspacePath;
        public int Chmod;
        public RevisionInfo RevInfo;
        public BranchInfo BrInfo;
        public RepositorySpec RepSpec;
        public string SymlinkTarget;
        public Guid Guid;
        public Guid ItemGuid;
    }

    internal partial class LsDisplay
    {
        internal LsDisplay(
            string format,
            ICmdNotifier cmdNotifier,
            XmlOutputConfig xmlOuputConfig)
        {
            mFormat = format;
            mCmdNotifier = cmdNotifier;
            mXmlOutputConfig = xmlOuputConfig;
            mLsResults = new LsDisplayGenericObjects();
        }

        internal void AppendToBuffer(
            LsDisplayObject displayObject)
        {
            mLsResults.LsItems.Add(GetDisplayGenericObject(displayObject));
        }

        void NotifyMessage(LsDisplayGenericObject lsResult)
        {
            // The format refers to values by position, following the argument order below. For
            // example, {0} is Size, {1} Date, {2} Type, {3} Location, {5} Name, {23} Guid and {24}
            // ItemGuid. Reordering the arguments would change the meaning of every format string.
            string message = string.Format(
                mFormat,
                lsResult.Size,
                lsResult.Date,
                lsResult.Type,
                lsResult.Location,
                lsResult.Checkout,
                lsResult.Name,
                lsResult.Changeset,
                lsResult.CurrentPath,
                lsResult.Repository,
                lsResult.Owner,
                lsResult.FormattedSize,
                lsResult.RevId,
                lsResult.ParentRevId,
                lsResult.ItemId,
                lsResult.BrId,
                lsResult.RepId,
                lsResult.Server,
                lsResult.SymlinkTarget,
                lsResult.Hash,
                lsResult.Chmod,
                lsResult.WkPath,
                lsResult.Branch,
                lsResult.NewLocation,
                lsResult.Guid,
                lsResult.ItemGuid);

            mCmdNotifier.NotifyMessage(message);
        }

        internal void FlushOutput()
        {
            // XML output ignores mFormat and the location padding entirely.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                XmlOutputSerializer.Serialize(mXmlOutputConfig, mLsResults);
                return;
            }

            FlushNonXmlOutput();
        }

        private LsDisplayGenericObject GetDisplayGenericObject(
            LsDisplayObject displayObject)
        {
            LsDisplayGenericObject result = new LsDisplayGenericObject();
            result.Name = displayObject.Name;
            result.CurrentPath = displayObject.CurrentPath;
            result.WkPath = displayObject.WorkspacePath;
            // Permissions are converted for every row, whatever its status.
            result.Chmod = FSProtectionConverter.GetUnixPermissionsString(displayObject.Chmod);

            if (displayObject.Status == LsDisplayItemStatus.NotLoaded)
            {
                FillNotLoaded(displayObject, result);
                return result;
            }

            if (displayObject.Status == LsDisplayItemStatus.Controlled)
            {
                FillControlled(displayObject, result);
                return result;
            }

            FillPrivate(displayObject, result);

            return result;
        }

        /// <summary>
        /// Not-loaded rows get only the type and location texts. Status, size and date stay at
        /// their defaults.
        /// </summary>
        void FillNotLoaded(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            lsResult.Type = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UnassignedItemType);
            lsResult.Location = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NotLoadedFile);
        }

        void FillPrivate(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            lsResult.Date = displayObject.Date;
            lsResult.Type = displayObject.Type;
            lsResult.Status = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Private);
            lsResult.Size = displayObject.Size.ToString();
            lsResult.FormattedSize = BaseServices.GetFileSizeStr(displayObject.Size);
            lsResult.Location = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.PrivateFile);

            // Only a private row with a symlink target shows it, with an arrow prefix; other rows
            // keep the empty default.
            if (displayObject.SymlinkTarget != null)
                lsResult.SymlinkTarget = " -> " + displayObject.SymlinkTarget;
        }

        void FlushNonXmlOutput()
        {
            // Despite its name, maxTypeLength holds the width of the widest Location.
            int maxTypeLength = GetMaxLocationLength();

            // The doubled braces survive the first Format as literal braces. With a widest
            // location of 12 characters this yields "{0,-12}", which left-aligns each location and
            // pads it to 12.
            string locationFormat = "{{0,-{0}}}";
            string expandedLocationFormat = string.Format(locationFormat, maxTypeLength);

            foreach (LsDisplayGenericObject lsDisplayObject in mLsResults.LsItems)
            {
                // Overwrites each row's Location with its padded form before formatting, so the
                // column lines up across rows.
                lsDisplayObject.Location = string.Format(expandedLocationFormat, lsDisplayObject.Location);
                NotifyMessage(lsDisplayObject);
            }
        }

        /// <summary>
        /// Scans the whole buffer, so every row must be appended before the width is computed.
        /// </summary>
        private int GetMaxLocationLength()
        {
            int result = 0;

            foreach (LsDisplayGenericObject lsDisplayObject in mLsResults.LsItems)
            {
                if (lsDisplayObject.Location.Length > result)
                    result = lsDisplayObject.Location.Length;
            }

            return result;
        }

        private LsDisplayGenericObjects mLsResults;
        private string mFormat;
        private ICmdNotifier mCmdNotifier;
        private XmlOutputConfig mXmlOutputConfig;
    }
}
