// Stand-in for the vendor's client library: fast-export and fast-import of repositories, in the Git fast-import stream format.
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// Exports a repository in the fast-import stream format: one commit per changeset (after
    /// changeset 0, the empty root), marked with its number, on the branch named by its path with
    /// the branch separator instead of "/" ("/main/task" is "main-task"), file contents inline.
    /// </summary>
    public class FastExportCmdImpl
    {
        /// <summary>The changesets to export: from and to are changeset specs, either may be null.</summary>
        public class FastExportRange
        {
            public FastExportRange(string from, string to)
            {
                From = from;
                To = to;
            }

            public string From { get; private set; }
            public string To { get; private set; }
        }

        public FastExportCmdImpl(ICmdNotifier notifier, RepositoryInfo repInfo, bool bNoData)
        {
            mNotifier = notifier;
            RepInfo = repInfo;
            NoData = bNoData;
        }

        public RepositoryInfo RepInfo { get; private set; }

        /// <summary>Export the history only, without file contents.</summary>
        public bool NoData { get; private set; }

        public void Run(
            string exportFileName,
            string branchSeparator,
            string importMarksFile,
            string exportMarksFile,
            List<string> branchNames,
            bool bCheck,
            bool bSimple,
            FastExportRange range)
        {
            long from = ParseChangeset(range.From, 1);
            long to = ParseChangeset(range.To, long.MaxValue);
            List<string> branches = branchNames.Select(n => "/" + n.TrimStart('/')).ToList();
            HashSet<long> branchIds = new HashSet<long>(ServerStore.For(RepInfo.Server).LoadRepository(RepInfo).Branches
                .Where(b => branches.Contains(b.Name)).Select(b => b.Id));
            Func<ChangesetState, bool> onBranch = c => branches.Count == 0 || branchIds.Contains(c.BranchId);
            List<string> marks = Export(exportFileName, branchSeparator,
                c => c.ChangesetId >= from && c.ChangesetId <= to && onBranch(c), c => c.ChangesetId >= from && onBranch(c));

            if (exportMarksFile != null)
                File.WriteAllLines(exportMarksFile, marks);
        }

        /// <summary>
        /// Writes the changesets that include accepts, naming a parent by its mark (its number)
        /// when hasMark accepts it; returns the marks written.
        /// </summary>
        internal List<string> Export(string exportFileName, string branchSeparator,
            Func<ChangesetState, bool> include, Func<ChangesetState, bool> hasMark)
        {
            ServerStore store = ServerStore.For(RepInfo.Server);
            RepositoryState state = store.LoadRepository(RepInfo);
            List<string> marks = new List<string>();

            using (FileStream output = File.Create(exportFileName))
            {
                foreach (ChangesetState cset in state.Changesets
                    .Where(c => c.ChangesetId > 0 && include(c))
                    .OrderBy(c => c.ChangesetId))
                {
                    BranchInfo branch = state.Branches.First(b => b.Id == cset.BranchId);
                    ChangesetState parent = state.FindChangeset(cset.ParentId);
                    string name = cset.Owner == null ? string.Empty : cset.Owner.Data;

                    Write(output, "commit refs/heads/" + branch.Name.TrimStart('/').Replace("/", branchSeparator) + "\n");
                    Write(output, "mark :" + cset.ChangesetId + "\n");
                    Write(output, string.Format("committer {0} <{0}> {1} +0000\n",
                        name, new DateTimeOffset(DateTime.SpecifyKind(cset.UtcTimeStamp, DateTimeKind.Utc)).ToUnixTimeSeconds()));
                    WriteData(output, Encoding.UTF8.GetBytes(cset.Comment ?? string.Empty));
                    if (parent != null && hasMark(parent))
                        Write(output, "from :" + parent.ChangesetId + "\n");

                    Dictionary<string, TreeNode> before = parent == null ?
                        new Dictionary<string, TreeNode>() : TreeFiles.Flatten(parent.Tree);
                    Dictionary<string, TreeNode> after = TreeFiles.Flatten(cset.Tree);

                    foreach (string path in before.Keys.Where(p => !after.ContainsKey(p)).OrderBy(p => p, StringComparer.Ordinal))
                        Write(output, "D " + TreeFiles.Quote(path) + "\n");

                    foreach (KeyValuePair<string, TreeNode> file in after.OrderBy(f => f.Key, StringComparer.Ordinal))
                    {
                        if (before.TryGetValue(file.Key, out TreeNode old) && old.RevInfo.Id == file.Value.RevInfo.Id)
                            continue;

                        Write(output, "M " + TreeFiles.GetMode(file.Value) + " inline " + TreeFiles.Quote(file.Key) + "\n");
                        WriteData(output, NoData ? new byte[0] : TreeFiles.ReadContent(store, file.Value));
                    }

                    Write(output, "\n");
                    marks.Add(":" + cset.ChangesetId + " " + cset.ChangesetId);
                }
            }

            return marks;
        }

        /// <summary>Prints the files that differ between changeset srcCset of srcBranch and dstCset of dstBranch.</summary>
        public void Diff(long srcCset, string srcBranch, long dstCset, string dstBranch)
        {
            RepositoryState state = ServerStore.For(RepInfo.Server).LoadRepository(RepInfo);
            Dictionary<string, TreeNode> src = TreeFiles.Flatten(FindChangeset(state, srcCset, srcBranch).Tree);
            Dictionary<string, TreeNode> dst = TreeFiles.Flatten(FindChangeset(state, dstCset, dstBranch).Tree);

            foreach (string path in src.Keys.Union(dst.Keys).OrderBy(p => p, StringComparer.Ordinal))
            {
                src.TryGetValue(path, out TreeNode a);
                dst.TryGetValue(path, out TreeNode b);
                if (a == null)
                    mNotifier.NotifyMessage("A " + path);
                else if (b == null)
                    mNotifier.NotifyMessage("D " + path);
                else if (a.RevInfo.Hash != b.RevInfo.Hash)
                    mNotifier.NotifyMessage("M " + path);
            }
        }

        static ChangesetState FindChangeset(RepositoryState state, long changeset, string branch)
        {
            ChangesetState result = state.FindChangeset(changeset);
            BranchInfo brInfo = state.FindBranch("/" + branch.TrimStart('/'));

            if (result == null || brInfo == null || result.BranchId != brInfo.Id)
                throw new CmException("BRANCH_OR_MARKER_CHANGESET_DOESNTEXIST", branch, changeset);

            return result;
        }

        static long ParseChangeset(string spec, long defaultValue)
        {
            if (spec == null)
                return defaultValue;

            if (!long.TryParse(spec.StartsWith("cs:") ? spec.Substring(3) : spec, out long result))
                throw new CmException("INCORRECT_CS_CLIENT_SPEC", spec);

            return result;
        }

        static void Write(Stream output, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        static void WriteData(Stream output, byte[] data)
        {
            Write(output, "data " + data.Length + "\n");
            output.Write(data, 0, data.Length);
            Write(output, "\n");
        }

        readonly ICmdNotifier mNotifier;
    }

    /// <summary>The files of a changeset tree by path, and how the stream writes them.</summary>
    static class TreeFiles
    {
        internal static Dictionary<string, TreeNode> Flatten(TreeNode root)
        {
            Dictionary<string, TreeNode> result = new Dictionary<string, TreeNode>();
            Add(root, string.Empty, result);
            return result;
        }

        static void Add(TreeNode node, string path, Dictionary<string, TreeNode> result)
        {
            foreach (TreeNode child in node.GetChildrenCopy())
            {
                string childPath = path.Length == 0 ? child.Name : path + "/" + child.Name;
                if (child.IsDirectory())
                    Add(child, childPath, result);
                else
                    result[childPath] = child;
            }
        }

        internal static string GetMode(TreeNode file)
        {
            if (file.RevInfo.Type == EnumRevisionType.Symlink)
                return "120000";

            return file.ItemFSProtection != -1 && (file.ItemFSProtection & 64) != 0 ? "100755" : "100644";
        }

        internal static byte[] ReadContent(ServerStore store, TreeNode file)
        {
            if (file.RevInfo.Type == EnumRevisionType.Symlink)
                return Encoding.UTF8.GetBytes(file.RevInfo.SymlinkTarget ?? string.Empty);

            string blob = file.RevInfo.Hash == null ? null : store.GetBlobPath(file.RevInfo.Hash);
            return blob != null && File.Exists(blob) ? File.ReadAllBytes(blob) : new byte[0];
        }

        /// <summary>Paths with a quote, a line break or a leading quote are written C-style quoted.</summary>
        internal static string Quote(string path)
        {
            if (path.IndexOfAny(new[] { '"', '\n', '\\' }) < 0)
                return path;

            return "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }
    }
}

namespace Codice.Client.BaseCommands.FastImport
{
    using Codice.Client.BaseCommands.FastExport;

    /// <summary>
    /// Imports a fast-import stream into a repository: each commit becomes a changeset on the
    /// branch its ref names (the branch separator read as "/"), child of its "from" commit or of
    /// the branch head; blob, commit, reset, tag, progress, feature, option and done are read,
    /// and of them blobs and commits are stored. Commit marks map to changeset numbers.
    /// </summary>
    public class FastImportCmdImpl
    {
        [Flags]
        public enum Options
        {
            None = 0,
            /// <summary>Print statistics when the import ends.</summary>
            Stats = 1 << 0
        }

        public FastImportCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public void Run(
            RepositoryInfo repInfo,
            string srcFile,
            string branchSeparator,
            string importMarksFile,
            string exportMarksFile,
            Options options,
            bool commitData = true,
            bool checkTrees = false,
            bool madeUpData = false,
            string directoryData = null,
            bool ignoreMissingChangesets = false,
            bool masterToMain = false)
        {
            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState state = store.LoadRepository(repInfo);
            Dictionary<string, long> commitMarks = new Dictionary<string, long>();
            Dictionary<string, byte[]> blobMarks = new Dictionary<string, byte[]>();
            int changesets = 0;

            if (importMarksFile != null && File.Exists(importMarksFile))
                foreach (string[] mark in File.ReadAllLines(importMarksFile).Select(l => l.Split(' ')).Where(m => m.Length == 2))
                    commitMarks[mark[0]] = long.Parse(mark[1]);

            using (StreamReader reader = new StreamReader(File.OpenRead(srcFile), new UTF8Encoding(false)))
            {
                mReader = new StreamInput(reader.BaseStream);
                string line;

                while ((line = mReader.ReadLine()) != null)
                {
                    if (line.StartsWith("blob"))
                    {
                        string mark = ReadMark();
                        byte[] data = ReadData();
                        if (mark != null)
                            blobMarks[mark] = data;
                    }
                    else if (line.StartsWith("commit "))
                    {
                        string branchName = ToBranchName(line.Substring(7), branchSeparator, masterToMain);
                        ImportCommit(store, repInfo, state, branchName, commitMarks, blobMarks, commitData,
                            ignoreMissingChangesets);
                        changesets++;
                    }
                    else if (line.StartsWith("reset ") || line.StartsWith("tag "))
                    {
                        // Reset and tag commands are read past here and change nothing in the
                        // repository. In the fast-import stream format, a reset points a branch at
                        // a commit or starts it afresh, and a tag creates an annotated tag.
                        SkipCommandLines();
                    }
                    else if (line.Length > 0 && !line.StartsWith("progress") && !line.StartsWith("feature")
                        && !line.StartsWith("option") && !line.StartsWith("done") && !line.StartsWith("#"))
                    {
                        throw new CmException("FASTIMPORT_UNSUPPORTED_COMMAND", line);
                    }
                }
            }

            store.SaveRepository(repInfo, state);

            if (exportMarksFile != null)
                File.WriteAllLines(exportMarksFile, commitMarks.Select(m => m.Key + " " + m.Value));

            if ((options & Options.Stats) != 0)
                mNotifier.NotifyMessage(BaseCommandsLocalization.GetString("FASTIMPORT_STATS", changesets, state.Branches.Count));
        }

        void ImportCommit(ServerStore store, RepositoryInfo repInfo, RepositoryState state, string branchName,
            Dictionary<string, long> commitMarks, Dictionary<string, byte[]> blobMarks, bool commitData,
            bool ignoreMissingChangesets)
        {
            string mark = ReadMark();
            string line = mReader.ReadLine();
            if (line.StartsWith("original-oid"))
                line = mReader.ReadLine();

            SEID owner = null;
            DateTime date = DateTime.UtcNow;
            while (line.StartsWith("author ") || line.StartsWith("committer "))
            {
                ReadPerson(line, out owner, out date);
                line = mReader.ReadLine();
            }

            string comment = Encoding.UTF8.GetString(ReadData(line)).TrimEnd('\n');
            BranchInfo branch = state.FindBranch(branchName);
            ChangesetState parent = branch == null ? null : state.FindChangeset(branch.Changeset);

            line = mReader.PeekLine();
            if (line != null && line.StartsWith("from "))
            {
                mReader.ReadLine();
                parent = GetMarked(state, commitMarks, line.Substring(5).Trim(), ignoreMissingChangesets) ?? parent;
                line = mReader.PeekLine();
            }

            // Merge lines are read and dropped, so each imported changeset keeps only its from
            // parent (or the branch head). In the fast-import format, every merge line adds one
            // more parent to the commit.
            while (line != null && line.StartsWith("merge "))
            {
                mReader.ReadLine();
                line = mReader.PeekLine();
            }

            if (parent == null)
                parent = state.FindChangeset(0);

            if (branch == null)
                branch = CreateBranch(state, repInfo, branchName, parent, owner, date);

            ChangesetState cset = new ChangesetState
            {
                Id = state.NewObjectId(),
                ChangesetId = state.Changesets.Max(c => c.ChangesetId) + 1,
                BranchId = branch.Id,
                ParentId = parent.ChangesetId,
                RepId = repInfo.Id,
                GUID = Guid.NewGuid(),
                Owner = owner,
                Comment = comment,
                UtcTimeStamp = date,
            };

            Dictionary<string, TreeNode> files = TreeFiles.Flatten(parent.Tree);
            Dictionary<string, TreeNode> parentFiles = new Dictionary<string, TreeNode>(files);
            HashSet<string> changed = new HashSet<string>();

            while ((line = mReader.PeekLine()) != null && !IsCommand(line))
            {
                mReader.ReadLine();
                if (line.Length == 0)
                    break;

                if (line == "deleteall")
                {
                    changed.UnionWith(files.Keys);
                    files.Clear();
                }
                else if (line.StartsWith("M "))
                {
                    string[] parts = line.Split(' ', 4);
                    string path = Unquote(parts[3]);
                    byte[] data = parts[2] == "inline" ? ReadData() : GetBlob(blobMarks, parts[2]);
                    TreeNode old = FindItem(parentFiles, files, path);
                    files[path] = NewFile(store, state, cset, path, parts[1], data, old, commitData);
                    changed.Add(path);
                }
                else if (line.StartsWith("D "))
                {
                    string path = Unquote(line.Substring(2));
                    foreach (string removed in files.Keys.Where(p => p == path || p.StartsWith(path + "/")).ToList())
                    {
                        files.Remove(removed);
                        changed.Add(removed);
                    }
                }
                else if (line.StartsWith("R ") || line.StartsWith("C "))
                {
                    string[] paths = SplitTwoPaths(line.Substring(2));
                    if (!files.TryGetValue(paths[0], out TreeNode source))
                        throw new CmException("CMD_ITEM_DOES_NOT_EXIST", paths[0]);
                    TreeNode copy = JsonConvert.DeserializeObject<TreeNode>(JsonConvert.SerializeObject(source));
                    copy.Name = Path.GetFileName(paths[1]);
                    copy.RevInfo.Id = state.NewObjectId();
                    copy.RevInfo.ParentId = source.RevInfo.Id;
                    copy.RevInfo.Changeset = cset.ChangesetId;
                    copy.RevInfo.BranchId = cset.BranchId;
                    if (line[0] == 'R')
                        files.Remove(paths[0]);
                    else
                        copy.RevInfo.ItemId = state.NewObjectId();
                    files[paths[1]] = copy;
                    changed.Add(paths[0]);
                    changed.Add(paths[1]);
                }
            }

            cset.Tree = BuildDirectory(state, cset, parent.Tree, string.Empty, string.Empty, files, changed);
            cset.RootRevisionId = cset.Tree.RevInfo.Id;
            state.Changesets.Add(cset);
            branch.Changeset = cset.ChangesetId;

            if (mark != null)
                commitMarks[mark] = cset.ChangesetId;
        }

        static BranchInfo CreateBranch(RepositoryState state, RepositoryInfo repInfo, string name,
            ChangesetState parent, SEID owner, DateTime date)
        {
            string parentName = name.Substring(0, name.LastIndexOf('/'));
            BranchInfo parentBranch = parentName.Length == 0 ?
                null : state.Branches.First(b => b.Id == parent.BranchId);

            BranchInfo result = new BranchInfo
            {
                Id = state.NewObjectId(),
                Name = name,
                ParentBranch = parentBranch == null ? -1 : parentBranch.Id,
                BaseChangeset = parent.ChangesetId,
                Changeset = parent.ChangesetId,
                RepId = repInfo.Id,
                GUID = Guid.NewGuid(),
                Owner = owner,
                UtcTimeStamp = date,
            };
            state.Branches.Add(result);
            return result;
        }

        /// <summary>The directory at path, with a new revision when something under it changed.</summary>
        static TreeNode BuildDirectory(RepositoryState state, ChangesetState cset, TreeNode parentDir, string name,
            string path, Dictionary<string, TreeNode> files, HashSet<string> changed)
        {
            string prefix = path.Length == 0 ? string.Empty : path + "/";
            bool bChanged = changed.Any(p => p.StartsWith(prefix));

            TreeNode result = new TreeNode(name, parentDir != null && !bChanged ? parentDir.RevInfo : new RevisionInfo
            {
                Id = state.NewObjectId(),
                ItemId = parentDir != null ? parentDir.RevInfo.ItemId : state.NewObjectId(),
                ParentId = parentDir != null ? parentDir.RevInfo.Id : -1,
                BranchId = cset.BranchId,
                Changeset = cset.ChangesetId,
                Type = EnumRevisionType.Directory,
                RepId = cset.RepId,
                Owner = cset.Owner,
                UtcTimeStamp = cset.UtcTimeStamp,
            });

            IEnumerable<string> below = files.Keys.Where(p => p.StartsWith(prefix)).Select(p => p.Substring(prefix.Length));
            foreach (string childName in below.Select(p => p.Split('/')[0]).Distinct().OrderBy(n => n, StringComparer.Ordinal))
            {
                string childPath = prefix + childName;
                if (files.TryGetValue(childPath, out TreeNode file))
                    result.AddChild(file);
                else
                    result.AddChild(BuildDirectory(state, cset, parentDir == null ? null : parentDir.GetChild(childName),
                        childName, childPath, files, changed));
            }

            return result;
        }

        static TreeNode FindItem(Dictionary<string, TreeNode> parentFiles, Dictionary<string, TreeNode> files, string path)
        {
            files.TryGetValue(path, out TreeNode result);
            if (result == null)
                parentFiles.TryGetValue(path, out result);
            return result;
        }

        static TreeNode NewFile(ServerStore store, RepositoryState state, ChangesetState cset, string path, string mode,
            byte[] data, TreeNode old, bool commitData)
        {
            string hash = Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
            bool bSymlink = mode == "120000";

            if (commitData && !bSymlink)
            {
                string blob = store.GetBlobPath(hash);
                Directory.CreateDirectory(Path.GetDirectoryName(blob));
                if (!File.Exists(blob))
                    File.WriteAllBytes(blob, data);
            }

            return new TreeNode(Path.GetFileName(path), new RevisionInfo
            {
                Id = state.NewObjectId(),
                ItemId = old != null ? old.RevInfo.ItemId : state.NewObjectId(),
                ParentId = old != null ? old.RevInfo.Id : -1,
                BranchId = cset.BranchId,
                Changeset = cset.ChangesetId,
                Type = bSymlink ? EnumRevisionType.Symlink :
                    Array.IndexOf(data, (byte)0) >= 0 ? EnumRevisionType.Binary : EnumRevisionType.Text,
                Size = data.Length,
                Hash = bSymlink ? null : hash,
                SymlinkTarget = bSymlink ? Encoding.UTF8.GetString(data) : null,
                RepId = cset.RepId,
                Owner = cset.Owner,
                UtcTimeStamp = cset.UtcTimeStamp,
            })
            {
                ItemFSProtection = mode == "100755" ? 493 : 420,
            };
        }

        static ChangesetState GetMarked(RepositoryState state, Dictionary<string, long> commitMarks, string mark,
            bool ignoreMissingChangesets)
        {
            if (commitMarks.TryGetValue(mark, out long changeset))
                return state.FindChangeset(changeset);

            if (ignoreMissingChangesets)
                return null;

            throw new CmException("FASTIMPORT_MARK_NOT_FOUND", mark);
        }

        static byte[] GetBlob(Dictionary<string, byte[]> blobMarks, string mark)
        {
            if (!blobMarks.TryGetValue(mark, out byte[] result))
                throw new CmException("FASTIMPORT_MARK_NOT_FOUND", mark);
            return result;
        }

        static void ReadPerson(string line, out SEID owner, out DateTime date)
        {
            int open = line.IndexOf('<');
            int close = line.IndexOf('>', open + 1);
            string name = line.Substring(line.IndexOf(' ') + 1, open - line.IndexOf(' ') - 1).Trim();
            if (name.Length == 0)
                name = line.Substring(open + 1, close - open - 1);

            owner = new SEID(name, false);
            string[] when = line.Substring(close + 1).Trim().Split(' ');
            date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(when[0])).UtcDateTime;
        }

        static string ToBranchName(string gitRef, string branchSeparator, bool masterToMain)
        {
            string name = gitRef.StartsWith("refs/heads/") ? gitRef.Substring(11) : gitRef;
            if (masterToMain && name == "master")
                name = "main";
            return "/" + name.Replace(branchSeparator, "/");
        }

        string ReadMark()
        {
            string line = mReader.PeekLine();
            if (line == null || !line.StartsWith("mark "))
                return null;
            mReader.ReadLine();
            return line.Substring(5).Trim();
        }

        byte[] ReadData()
        {
            return ReadData(mReader.ReadLine());
        }

        byte[] ReadData(string line)
        {
            if (line == null || !line.StartsWith("data ") || !int.TryParse(line.Substring(5), out int length))
                throw new CmException("FASTIMPORT_DATA_EXPECTED", line);

            byte[] result = mReader.ReadBytes(length);
            if (mReader.PeekLine() == string.Empty)
                mReader.ReadLine();
            return result;
        }

        void SkipCommandLines()
        {
            string line;
            while ((line = mReader.PeekLine()) != null && line.Length > 0 && !IsCommand(line))
            {
                if (line.StartsWith("data "))
                    ReadData();
                else
                    mReader.ReadLine();
            }
        }

        static bool IsCommand(string line)
        {
            return new[] { "blob", "commit ", "reset ", "tag ", "progress", "feature", "option", "done" }
                .Any(line.StartsWith);
        }

        /// <summary>
        /// Only the escapes \n and \t become control characters here, and any other escaped
        /// character is kept as it is, so \\ and \" come out right. C-style quoted paths in the
        /// fast-import format can also carry octal escapes, such as those for non-ASCII UTF-8
        /// bytes, and this stub would keep those digits as text.
        /// </summary>
        static string Unquote(string path)
        {
            if (!path.StartsWith("\""))
                return path;

            StringBuilder result = new StringBuilder();
            for (int i = 1; i < path.Length - 1; i++)
            {
                char c = path[i];
                if (c == '\\')
                {
                    c = path[++i];
                    c = c == 'n' ? '\n' : c == 't' ? '\t' : c;
                }
                result.Append(c);
            }
            return result.ToString();
        }

        static string[] SplitTwoPaths(string text)
        {
            if (!text.StartsWith("\""))
            {
                int space = text.IndexOf(' ');
                return new[] { text.Substring(0, space), Unquote(text.Substring(space + 1)) };
            }

            int end = 1;
            while (text[end] != '"' || text[end - 1] == '\\')
                end++;
            return new[] { Unquote(text.Substring(0, end + 1)), Unquote(text.Substring(end + 2)) };
        }

        /// <summary>Lines (UTF-8, without their LF) and raw data of the stream.</summary>
        class StreamInput
        {
            internal StreamInput(Stream stream)
            {
                mStream = new BufferedStream(stream);
            }

            internal string PeekLine()
            {
                if (mPeeked == null)
                    mPeeked = ReadRawLine();
                return mPeeked;
            }

            internal string ReadLine()
            {
                string result = PeekLine();
                mPeeked = null;
                return result;
            }

            internal byte[] ReadBytes(int length)
            {
                byte[] result = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int count = mStream.Read(result, read, length - read);
                    if (count == 0)
                        throw new CmException("FASTIMPORT_DATA_EXPECTED", length);
                    read += count;
                }
                return result;
            }

            string ReadRawLine()
            {
                MemoryStream line = new MemoryStream();
                int b;
                while ((b = mStream.ReadByte()) != -1 && b != '\n')
                    line.WriteByte((byte)b);

                if (b == -1 && line.Length == 0)
                    return null;
                return Encoding.UTF8.GetString(line.ToArray());
            }

            readonly Stream mStream;
            string mPeeked;
        }

        StreamInput mReader;
        readonly ICmdNotifier mNotifier;
    }
}
