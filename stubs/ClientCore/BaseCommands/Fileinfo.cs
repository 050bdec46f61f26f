// Stand-in for the vendor's client library: the fileinfo command implementation, its flags and its printer.
namespace Codice.Client.BaseCommands.Fileinfo
{
    /// <summary>Which groups of data a fileinfo query has to compute.</summary>
    [Flags]
    public enum FileInfoFlags
    {
        None = 0,
        /// <summary>Paths and repository: ClientPath, RelativePath, ServerPath, RepSpec.</summary>
        Base = 1 << 0,
        /// <summary>Status, Type and Changelist.</summary>
        Status = 1 << 1,
        /// <summary>Size, Hash, Owner, RevisionChangeset, RevisionHeadChangeset.</summary>
        Revision = 1 << 2,
        /// <summary>IsLocked, LockedBy, LockedWk.</summary>
        Lock = 1 << 3,
        /// <summary>The Xlink* and UnderXlink* fields.</summary>
        Xlink = 1 << 4,
        All = Base | Status | Revision | Lock | Xlink
    }

    /// <summary>Computes the fileinfo of workspace paths.</summary>
    public class FileInfoCmdImpl
    {
        public FileInfoCmdImpl(WorkspaceInfo wkInfo, FileInfoFlags flags, ICmdNotifier notifier)
        {
            WkInfo = wkInfo;
            Flags = flags;
            mNotifier = notifier;
        }

        public WorkspaceInfo WkInfo { get; private set; }
        public FileInfoFlags Flags { get; private set; }

        /// <summary>One entry per path, in the order given.</summary>
        public IList<FileInfo> GetFileInfos(List<string> paths)
        {
            PendingWorkspace wk = new PendingWorkspace(WkInfo);
            RepositoryInfo repInfo = WorkspaceStore.GetRepository(wk.State);
            RepositoryState state = RepositoryState.Of(repInfo);
            BranchInfo branch = state.FindBranch(wk.State.Rule.branch == null ? null : wk.State.Rule.branch.name);
            ChangesetState head = branch == null ? null : state.FindChangeset(branch.Changeset);
            List<ChangeInfo> changes = wk.GetChanges(WorkspaceStatusOptions.FindCheckouts | WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindChanged | WorkspaceStatusOptions.FindMoved | WorkspaceStatusOptions.FindLocallyDeleted);
            List<FileInfo> result = new List<FileInfo>();

            foreach (string path in paths)
            {
                string fullPath = System.IO.Path.GetFullPath(path);
                string cmPath = wk.ToCmPath(fullPath);
                WkItem item = wk.GetView().GetValueOrDefault(cmPath);
                ChangeInfo change = changes.FirstOrDefault(c => c.Path == fullPath);
                FileInfo info = new FileInfo
                {
                    ClientPath = fullPath,
                    RelativePath = cmPath,
                    ServerPath = cmPath,
                    RepSpec = repInfo.GetRepSpec(),
                    Status = change != null ? change.ChangeTypes.ToString()
                        : item != null ? "Controlled" : "Private",
                    Changelist = wk.State.ChangeLists.Where(l => l.Paths.Contains(fullPath)).Select(l => l.Info.Name).FirstOrDefault(),
                };
                // Neither the IsXlink and Xlink* fields nor the IsUnderXlink and UnderXlink*
                // fields are ever set in this stub, so they keep their defaults (false or null)
                // for every path. The vendor's fileinfo reports xlink data for items that are
                // xlinks or lie under one.
                RevisionInfo rev = item == null || item.Node == null ? null : item.Node.RevInfo;
                if (rev != null)
                {
                    TreeNodePath headItem = head == null ? null : RepositoryState.FindItem(head.Tree, rev.ItemId);
                    info.Size = rev.Size;
                    info.Hash = rev.Hash;
                    info.Owner = state.GetOwnerName(rev.Owner);
                    info.RevisionChangeset = rev.Changeset;
                    info.RevisionHeadChangeset = headItem == null ? -1 : headItem.Node.RevInfo.Changeset;
                    info.Type = StringItemType.GetItemType(rev.Type);
                    ItemLock itemLock = wk.State.Locks.FirstOrDefault(l => l.ItemId == rev.ItemId);
                    info.IsLocked = itemLock != null;
                    info.LockedBy = itemLock == null ? null : itemLock.Owner;
                    info.LockedWhere = itemLock == null ? null : WkInfo.Name;
                }
                result.Add(info);
            }
            return result;
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>Prints fileinfo results as text, with a user format, or as XML.</summary>
    public static class FileInfoPrinter
    {
        /// <summary>
        /// The flags needed to print the fields named in the format ("{Field}") or, without a
        /// format, in the field list. Base is always included.
        /// </summary>
        public static FileInfoFlags GetFlagsFromOutputFormat(string format, List<string> fields)
        {
            FileInfoFlags result = FileInfoFlags.Base;

            foreach (string field in AllFields)
            {
                bool bUsed = format != null
                    ? format.IndexOf("{" + field + "}", StringComparison.OrdinalIgnoreCase) >= 0
                    : fields != null && fields.Exists(f => string.Equals(f, field, StringComparison.OrdinalIgnoreCase));

                if (bUsed)
                    result |= GetFlagForField(field);
            }

            return result;
        }

        /// <summary>
        /// Each file gets the format with every "{Field}" replaced by its value; "{newline}" and
        /// "{tab}" are replaced too.
        /// </summary>
        public static void PrintFormat(IList<FileInfo> fileInfos, ICmdNotifier notifier, string format)
        {
            if (fileInfos == null || notifier == null)
                return;

            foreach (FileInfo fileInfo in fileInfos)
            {
                if (fileInfo == null)
                    continue;

                notifier.NotifyMessage(ApplyFormat(fileInfo, format));
            }
        }

        /// <summary>
        /// Each file prints as its client path followed by one indented "Field: value" line per
        /// requested field.
        /// </summary>
        public static void Print(IList<FileInfo> fileInfos, ICmdNotifier notifier, List<string> fields)
        {
            if (fileInfos == null || notifier == null)
                return;

            List<string> selected = GetKnownFields(fields);

            foreach (FileInfo fileInfo in fileInfos)
            {
                if (fileInfo == null)
                    continue;

                notifier.NotifyMessage(fileInfo.ClientPath);

                foreach (string field in selected)
                {
                    notifier.NotifyMessage(string.Format(
                        "  {0}: {1}", field, GetFieldValue(fileInfo, field)));
                }
            }
        }

        /// <summary>
        /// Writes a FileInfos XML document with one FileInfo element per file and one child element
        /// per requested field, to the config's file or, without one, to the console.
        /// </summary>
        public static void PrintXml(IList<FileInfo> fileInfos, XmlOutputConfig config, List<string> fields)
        {
            List<string> selected = GetKnownFields(fields);

            System.Xml.Linq.XElement root = new System.Xml.Linq.XElement("FileInfos");

            if (fileInfos != null)
            {
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (fileInfo == null)
                        continue;

                    System.Xml.Linq.XElement element = new System.Xml.Linq.XElement("FileInfo");
                    foreach (string field in selected)
                        element.Add(new System.Xml.Linq.XElement(field, GetFieldValue(fileInfo, field)));

                    root.Add(element);
                }
            }

            Encoding encoding = (config == null || config.Encoding == null)
                ? new UTF8Encoding(false) : config.Encoding;

            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = encoding;

            if (config != null && !string.IsNullOrEmpty(config.FileName))
            {
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(config.FileName, settings))
                    new System.Xml.Linq.XDocument(root).Save(writer);
                return;
            }

            StringBuilder text = new StringBuilder();
            settings.OmitXmlDeclaration = false;
            using (System.IO.StringWriter stringWriter = new EncodedStringWriter(text, encoding))
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stringWriter, settings))
                new System.Xml.Linq.XDocument(root).Save(writer);

            Console.WriteLine(text.ToString());
        }

        /// <summary>The value of a field as printed ("" for a missing value).</summary>
        public static string GetFieldValue(FileInfo fileInfo, string field)
        {
            switch (NormalizeField(field))
            {
                case "ClientPath": return fileInfo.ClientPath ?? string.Empty;
                case "RelativePath": return fileInfo.RelativePath ?? string.Empty;
                case "ServerPath": return fileInfo.ServerPath ?? string.Empty;
                case "Size": return fileInfo.Size.ToString();
                case "Hash": return fileInfo.Hash ?? string.Empty;
                case "Owner": return fileInfo.Owner ?? string.Empty;
                case "RevisionHeadChangeset": return fileInfo.RevisionHeadChangeset.ToString();
                case "RevisionChangeset": return fileInfo.RevisionChangeset.ToString();
                case "Status": return fileInfo.Status ?? string.Empty;
                case "Type": return fileInfo.Type ?? string.Empty;
                case "Changelist": return fileInfo.Changelist ?? string.Empty;
                case "IsLocked": return fileInfo.IsLocked.ToString();
                case "LockedBy": return fileInfo.LockedBy ?? string.Empty;
                case "LockedWk": return fileInfo.LockedWhere ?? string.Empty;
                case "IsUnderXlink": return fileInfo.IsUnderXlink.ToString();
                case "UnderXlinkTarget": return fileInfo.UnderXlinkTarget ?? string.Empty;
                case "UnderXlinkPath": return fileInfo.UnderXlinkPath ?? string.Empty;
                case "UnderXlinkWritable": return fileInfo.UnderXlinkWritable.ToString();
                case "UnderXlinkRelative": return fileInfo.UnderXlinkRelative.ToString();
                case "IsXlink": return fileInfo.IsXlink.ToString();
                case "XlinkTarget": return fileInfo.XlinkTarget ?? string.Empty;
                case "XlinkName": return fileInfo.XlinkName ?? string.Empty;
                case "XlinkWritable": return fileInfo.XlinkWritable.ToString();
                case "XlinkRelative": return fileInfo.XlinkRelative.ToString();
                case "RepSpec": return fileInfo.RepSpec == null ? string.Empty : fileInfo.RepSpec.ToString();
                default: return string.Empty;
            }
        }

        static string ApplyFormat(FileInfo fileInfo, string format)
        {
            if (string.IsNullOrEmpty(format))
                return string.Empty;

            StringBuilder result = new StringBuilder(format);
            foreach (string field in AllFields)
            {
                Replace(result, "{" + field + "}", GetFieldValue(fileInfo, field));
            }

            Replace(result, "{newline}", Environment.NewLine);
            Replace(result, "{tab}", "\t");
            return result.ToString();
        }

        static void Replace(StringBuilder text, string key, string value)
        {
            string current = text.ToString();
            int index = current.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            while (index >= 0)
            {
                text.Remove(index, key.Length).Insert(index, value);
                current = text.ToString();
                index = current.IndexOf(key, index + value.Length, StringComparison.OrdinalIgnoreCase);
            }
        }

        static List<string> GetKnownFields(List<string> fields)
        {
            List<string> result = new List<string>();
            if (fields == null)
                return result;

            foreach (string field in fields)
            {
                string known = NormalizeField(field);
                if (known != null)
                    result.Add(known);
            }

            return result;
        }

        static string NormalizeField(string field)
        {
            if (field == null)
                return null;

            foreach (string known in AllFields)
            {
                if (string.Equals(known, field.Trim(), StringComparison.OrdinalIgnoreCase))
                    return known;
            }

            return null;
        }

        static FileInfoFlags GetFlagForField(string field)
        {
            switch (field)
            {
                case "ClientPath":
                case "RelativePath":
                case "ServerPath":
                case "RepSpec":
                    return FileInfoFlags.Base;
                case "Status":
                case "Type":
                case "Changelist":
                    return FileInfoFlags.Status;
                case "Size":
                case "Hash":
                case "Owner":
                case "RevisionHeadChangeset":
                case "RevisionChangeset":
                    return FileInfoFlags.Revision;
                case "IsLocked":
                case "LockedBy":
                case "LockedWk":
                    return FileInfoFlags.Lock;
                default:
                    return FileInfoFlags.Xlink;
            }
        }

        class EncodedStringWriter : System.IO.StringWriter
        {
            internal EncodedStringWriter(StringBuilder builder, Encoding encoding) : base(builder)
            {
                mEncoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return mEncoding; }
            }

            readonly Encoding mEncoding;
        }

        static readonly string[] AllFields =
        {
            "ClientPath", "RelativePath", "ServerPath", "Size", "Hash", "Owner",
            "RevisionHeadChangeset", "RevisionChangeset", "Status", "Type", "Changelist",
            "IsLocked", "LockedBy", "LockedWk", "IsUnderXlink", "UnderXlinkTarget",
            "UnderXlinkPath", "UnderXlinkWritable", "UnderXlinkRelative", "IsXlink",
            "XlinkTarget", "XlinkName", "XlinkWritable", "XlinkRelative", "RepSpec"
        };
    }
}
