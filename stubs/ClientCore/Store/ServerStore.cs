// Stand-in for the vendor's client library: the state of a server (its repositories and what they hold), as JSON files under the config folder.
using System.IO;
using Newtonsoft.Json;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// One folder per server under "servers" in the config folder: "server.json" lists the
    /// repositories, and each repository keeps its objects in its own database folder
    /// ("databases/&lt;database&gt;/repository.json"). Deleting a repository unplugs it from the
    /// list and leaves its database, which "repository add" plugs in again.
    /// </summary>
    public partial class ServerStore
    {
        /// <summary>The store of a server; null or empty means the configured server.</summary>
        public static ServerStore For(string server)
        {
            if (string.IsNullOrEmpty(server))
                server = ClientConfig.Get().GetWorkspaceServer();

            return new ServerStore(server);
        }

        ServerStore(string server)
        {
            Server = server;
            mFolder = Path.Combine(
                ConfigFileLocation.GetConfigFolder(), "servers", ToFileName(server.ToLowerInvariant()));
        }

        public string Server { get; private set; }

        /// <summary>The WorkingMode of server.json (a SEIDWorkingMode name); UPWorkingMode unless set.</summary>
        public SEIDWorkingMode GetWorkingMode()
        {
            string mode = LoadServer().WorkingMode;
            return string.IsNullOrEmpty(mode)
                ? SEIDWorkingMode.UPWorkingMode : (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), mode);
        }

        public List<RepositoryInfo> GetRepositories()
        {
            return LoadServer().Repositories.Cast<RepositoryInfo>().ToList();
        }

        public RepositoryInfo FindRepository(string name)
        {
            return LoadServer().Repositories.FirstOrDefault(r => r.Name == name);
        }

        public RepositoryInfo CreateRepository(string name, RepositoryType type)
        {
            ServerState state = LoadServer();
            CheckNewName(state, name);

            StoredRepository result = new StoredRepository
            {
                Id = ++state.LastRepositoryId,
                Name = name,
                Server = Server,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                Type = type,
                UtcTimeStamp = DateTime.UtcNow,
            };
            result.Database = "rep_" + result.Id.id;

            SaveRepository(result, RepositoryState.CreateEmpty(result));
            state.Repositories.Add(result);
            SaveServer(state);
            return result;
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            ServerState state = LoadServer();
            StoredRepository stored = GetStored(state, repInfo);
            CheckNewName(state, newName);

            stored.Name = newName;
            SaveServer(state);
            return stored;
        }

        public void DeleteRepository(RepositoryInfo repInfo)
        {
            ServerState state = LoadServer();
            state.Repositories.Remove(GetStored(state, repInfo));
            SaveServer(state);
        }

        /// <summary>Plugs in a database that no listed repository uses, under a new name.</summary>
        public RepositoryInfo AddRepository(string database, string name)
        {
            ServerState state = LoadServer();

            if (!File.Exists(GetRepositoryFile(database)) ||
                state.Repositories.Any(r => r.Database == database))
                throw new CmException("DATABASE_NOT_AVAILABLE", database, Server);

            CheckNewName(state, name);

            StoredRepository result = new StoredRepository
            {
                Id = ++state.LastRepositoryId,
                Name = name,
                Server = Server,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
                Database = database,
            };

            state.Repositories.Add(result);
            SaveServer(state);
            return result;
        }

        public RepositoryState LoadRepository(RepositoryInfo repInfo)
        {
            StoredRepository stored = GetStored(LoadServer(), repInfo);
            return JsonStore.Read<RepositoryState>(GetRepositoryFile(stored.Database));
        }

        public void SaveRepository(RepositoryInfo repInfo, RepositoryState state)
        {
            CheckWritable();
            StoredRepository stored = repInfo as StoredRepository ?? GetStored(LoadServer(), repInfo);
            JsonStore.Write(GetRepositoryFile(stored.Database), state);
        }

        StoredRepository GetStored(ServerState state, RepositoryInfo repInfo)
        {
            StoredRepository result = state.Repositories.FirstOrDefault(r => r.Id == repInfo.Id);

            if (result == null)
                throw new CmException("REP_NOT_FOUND", repInfo.Name);

            return result;
        }

        static void CheckNewName(ServerState state, string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(INVALID_NAME_CHARS) >= 0)
                throw new CmException("INVALID_REP_NAME", name);

            if (state.Repositories.Any(r => r.Name == name))
                throw new CmException("REP_ALREADY_EXISTS", name);
        }

        ServerState LoadServer()
        {
            ServerState result = JsonStore.Read<ServerState>(Path.Combine(mFolder, "server.json"))
                ?? new ServerState();

            foreach (StoredRepository rep in result.Repositories)
                rep.Server = Server;

            return result;
        }

        void SaveServer(ServerState state)
        {
            CheckWritable();
            JsonStore.Write(Path.Combine(mFolder, "server.json"), state);
        }

        string GetRepositoryFile(string database)
        {
            return Path.Combine(mFolder, "databases", ToFileName(database), "repository.json");
        }

        internal static string ToFileName(string name)
        {
            StringBuilder result = new StringBuilder();

            foreach (char c in name)
                result.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 || c == ':' ? '_' : c);

            return result.ToString();
        }

        readonly string mFolder;

        static readonly char[] INVALID_NAME_CHARS = { '@', '/', '\\', ':' };

        class ServerState
        {
            public long LastRepositoryId;
            public string WorkingMode;
            public List<StoredRepository> Repositories = new List<StoredRepository>();
        }

        class StoredRepository : RepositoryInfo
        {
            public string Database;
        }
    }

    /// <summary>What a repository holds: branches and changesets (each with the tree it loads).</summary>
    public partial class RepositoryState
    {
        public long LastObjectId;
        public List<BranchInfo> Branches = new List<BranchInfo>();
        public List<ChangesetState> Changesets = new List<ChangesetState>();

        /// <summary>Branch /main with changeset 0, whose tree is an empty root directory.</summary>
        internal static RepositoryState CreateEmpty(RepositoryInfo repInfo)
        {
            RepositoryState result = new RepositoryState();

            BranchInfo main = new BranchInfo
            {
                Id = result.NewObjectId(),
                Name = "/main",
                Changeset = 0,
                BaseChangeset = -1,
                RepId = repInfo.Id,
                GUID = Guid.NewGuid(),
                Owner = repInfo.Owner,
                UtcTimeStamp = repInfo.UtcTimeStamp,
            };
            result.Branches.Add(main);

            ChangesetState root = new ChangesetState
            {
                Id = result.NewObjectId(),
                ChangesetId = 0,
                BranchId = main.Id,
                RepId = repInfo.Id,
                GUID = Guid.NewGuid(),
                Owner = repInfo.Owner,
                UtcTimeStamp = repInfo.UtcTimeStamp,
            };
            root.Tree = new TreeNode(string.Empty, new RevisionInfo
            {
                Id = result.NewObjectId(),
                ItemId = result.NewObjectId(),
                BranchId = main.Id,
                Changeset = 0,
                Type = EnumRevisionType.Directory,
                RepId = repInfo.Id,
                Owner = repInfo.Owner,
                UtcTimeStamp = repInfo.UtcTimeStamp,
            });
            root.RootRevisionId = root.Tree.RevInfo.Id;
            result.Changesets.Add(root);

            return result;
        }

        public long NewObjectId()
        {
            return ++LastObjectId;
        }

        public BranchInfo FindBranch(string name)
        {
            return Branches.FirstOrDefault(b => b.Name == name);
        }

        public ChangesetState FindChangeset(long changesetId)
        {
            return Changesets.FirstOrDefault(c => c.ChangesetId == changesetId);
        }
    }

    public partial class ChangesetState : ChangesetInfo
    {
        public TreeNode Tree;
    }

    /// <summary>JSON files read and written whole; a write goes through a temporary file.</summary>
    public static class JsonStore
    {
        public static T Read<T>(string path) where T : class
        {
            if (!File.Exists(path))
                return null;

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), SETTINGS);
        }

        public static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmpPath = path + ".tmp";
            File.WriteAllText(tmpPath, JsonConvert.SerializeObject(value, Formatting.Indented, SETTINGS));
            File.Move(tmpPath, path, true);
        }

        static readonly JsonSerializerSettings SETTINGS = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        };
    }
}
