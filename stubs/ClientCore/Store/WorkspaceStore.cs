// Stand-in for the vendor's client library: the workspaces of this machine (the list in the config folder, the metadata inside each workspace).
using System.IO;
using Codice.CM.Common.Selectors;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// The list of workspaces is "workspaces.json" in the config folder; each workspace keeps its
    /// metadata in the hidden folder ".cmwk" inside it.
    /// </summary>
    public static partial class WorkspaceStore
    {
        public const string METADATA_FOLDER = ".cmwk";

        public static List<WorkspaceInfo> GetAll()
        {
            return JsonStore.Read<List<WorkspaceInfo>>(GetListFile()) ?? new List<WorkspaceInfo>();
        }

        /// <summary>The workspace that holds path (the deepest one); null when none does.</summary>
        public static WorkspaceInfo FindByPath(string path)
        {
            string fullPath = Path.GetFullPath(path);

            return GetAll()
                .Where(wk => IsSameOrInside(fullPath, wk.ClientPath))
                .OrderByDescending(wk => wk.ClientPath.Length)
                .FirstOrDefault();
        }

        public static WorkspaceInfo FindByName(string name)
        {
            return GetAll().FirstOrDefault(wk => wk.Name == name);
        }

        /// <summary>Registers a workspace at path working on branch /main of the repository and loads its head.</summary>
        public static WorkspaceInfo Create(string path, string name, RepositoryInfo repInfo)
        {
            List<WorkspaceInfo> all = GetAll();
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

            CheckNewName(all, name);
            CheckFreePath(all, fullPath);

            WorkspaceInfo result = new WorkspaceInfo(name, fullPath)
            {
                Id = Guid.NewGuid(),
                ClientMachine = Environment.MachineName,
            };

            ServerStore store = ServerStore.For(repInfo.Server);
            RepositoryState repState = store.LoadRepository(repInfo);
            BranchInfo main = repState.FindBranch(MAIN_BRANCH);

            WorkspaceState state = new WorkspaceState
            {
                Server = repInfo.Server,
                RepositoryId = repInfo.Id,
                Rule = new ItemSelector("/") { branch = new BranchSelector(MAIN_BRANCH, null) },
                ChangesetId = main.Changeset,
                // Nothing is on disk yet: only the root is loaded until the first update.
                Tree = new TreeNode(string.Empty, repState.FindChangeset(main.Changeset).Tree.RevInfo),
            };

            Directory.CreateDirectory(fullPath);
            Save(result, state);

            all.Add(result);
            SaveAll(all);
            return result;
        }

        public static WorkspaceInfo Rename(WorkspaceInfo wkInfo, string newName)
        {
            List<WorkspaceInfo> all = GetAll();
            WorkspaceInfo stored = GetStored(all, wkInfo);
            CheckNewName(all, newName);

            stored.Name = newName;
            SaveAll(all);
            return stored;
        }

        /// <summary>Moves the workspace folder, with its files and metadata, to newPath.</summary>
        public static WorkspaceInfo Move(WorkspaceInfo wkInfo, string newPath)
        {
            List<WorkspaceInfo> all = GetAll();
            WorkspaceInfo stored = GetStored(all, wkInfo);
            string fullPath = Path.GetFullPath(newPath).TrimEnd(Path.DirectorySeparatorChar);

            CheckFreePath(all.Where(wk => wk != stored).ToList(), fullPath);
            if (Directory.Exists(fullPath) || IsSameOrInside(fullPath, stored.ClientPath))
                throw new CmException("WK_PATH_ALREADY_EXISTS", fullPath);

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            Directory.Move(stored.ClientPath, fullPath);

            stored.ClientPath = fullPath;
            SaveAll(all);
            return stored;
        }

        /// <summary>Unregisters the workspace; its files stay, and its metadata too with bKeepMetadata.</summary>
        public static void Delete(WorkspaceInfo wkInfo, bool bKeepMetadata)
        {
            List<WorkspaceInfo> all = GetAll();
            WorkspaceInfo stored = GetStored(all, wkInfo);

            all.Remove(stored);
            SaveAll(all);

            string metadata = Path.Combine(stored.ClientPath, METADATA_FOLDER);
            if (!bKeepMetadata && Directory.Exists(metadata))
                Directory.Delete(metadata, true);
        }

        public static WorkspaceState Load(WorkspaceInfo wkInfo)
        {
            WorkspaceState result = JsonStore.Read<WorkspaceState>(GetMetadataFile(wkInfo));

            if (result == null)
                throw new CmException("ISNOT_WK", wkInfo.ClientPath);

            return result;
        }

        public static void Save(WorkspaceInfo wkInfo, WorkspaceState state)
        {
            string metadataFolder = Path.Combine(wkInfo.ClientPath, METADATA_FOLDER);
            Directory.CreateDirectory(metadataFolder);
            File.SetAttributes(metadataFolder, File.GetAttributes(metadataFolder) | FileAttributes.Hidden);
            JsonStore.Write(GetMetadataFile(wkInfo), state);
        }

        /// <summary>The repository the workspace loads, as it is named now on its server.</summary>
        public static RepositoryInfo GetRepository(WorkspaceState state)
        {
            return ServerStore.For(state.Server).GetRepositories().FirstOrDefault(r => r.Id == state.RepositoryId);
        }

        static WorkspaceInfo GetStored(List<WorkspaceInfo> all, WorkspaceInfo wkInfo)
        {
            WorkspaceInfo result = all.FirstOrDefault(wk => wk.Equals(wkInfo));

            if (result == null)
                throw new CmException("ISNOT_WK", wkInfo.ClientPath);

            return result;
        }

        static void CheckNewName(List<WorkspaceInfo> all, string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(INVALID_NAME_CHARS) >= 0)
                throw new CmException("INVALID_WK_NAME", name);

            if (all.Any(wk => wk.Name == name))
                throw new CmException("WK_ALREADY_EXISTS", name);
        }

        static void CheckFreePath(List<WorkspaceInfo> all, string fullPath)
        {
            WorkspaceInfo other = all.FirstOrDefault(wk =>
                IsSameOrInside(fullPath, wk.ClientPath) || IsSameOrInside(wk.ClientPath, fullPath));

            if (other != null)
                throw new CmException("WK_PATH_IN_USE", fullPath, other.Name);
        }

        static bool IsSameOrInside(string path, string folder)
        {
            return path == folder || path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        static void SaveAll(List<WorkspaceInfo> all)
        {
            JsonStore.Write(GetListFile(), all);
        }

        static string GetListFile()
        {
            return Path.Combine(ConfigFileLocation.GetConfigFolder(), "workspaces.json");
        }

        static string GetMetadataFile(WorkspaceInfo wkInfo)
        {
            return Path.Combine(wkInfo.ClientPath, METADATA_FOLDER, "workspace.json");
        }

        const string MAIN_BRANCH = "/main";

        static readonly char[] INVALID_NAME_CHARS = { '@', '/', '\\', ':' };
    }

    /// <summary>
    /// The metadata of a workspace: the repository it works on (by server and id, so that a
    /// renamed repository keeps its workspaces), the selector rule, and the tree it loaded.
    /// </summary>
    public partial class WorkspaceState
    {
        public string Server;
        public RepId RepositoryId;
        public ItemSelector Rule;
        public long ChangesetId;
        public TreeNode Tree;
    }
}
