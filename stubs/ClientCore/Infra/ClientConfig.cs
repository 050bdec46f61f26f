// Stand-in for the vendor's client library: the client configuration (client.conf in the config folder), profiles and working modes.
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Codice.Client.Commands;
using PlasticPipe;

namespace Codice.CM.Common
{
    /// <summary>How a user is identified against a server.</summary>
    public enum SEIDWorkingMode
    {
        UNASSIGNED = 0,
        NameWorkingMode = 1,
        NameIDWorkingMode = 2,
        LDAPWorkingMode = 3,
        ADWorkingMode = 4,
        UPWorkingMode = 5,
        LocalWorkingMode = 6,
        EmailWorkingMode = 7,
        EmailWorkingModeAndroid = 8,
        UnityMode = 9,
        CloudEdition = 10,
        WebApi = 11,
        WebApiLocal = 12,
        WebApiUnity = 13,
        ON_PREMISE_SEID = 14,
        CLOUD_SSO_SEID = 15,
        ON_PREMISE_SSO_SEID = 16,
        CLOUD_SSO_OIDC = 17,
    }

    /// <summary>Lookup of repository server names typed by the user (organization aliases).</summary>
    public interface IUnityOrgResolver
    {
        bool TryResolve(string userInput, out string server);
    }
}

namespace Codice.Client.Common
{
    /// <summary>Plain resolver: "org@unity" style aliases are not known, so nothing resolves.</summary>
    public class UnityOrgResolver : IUnityOrgResolver
    {
        public bool TryResolve(string userInput, out string server)
        {
            server = null;
            return false;
        }
    }

    /// <summary>The client's config folder ($HOME/.cmclient) and files in it.</summary>
    public static class ConfigFileLocation
    {
        public const string CONFIG_FOLDER_NAME = ".cmclient";

        /// <summary>The config folder, created on demand.</summary>
        public static string GetConfigFolder()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home))
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string folder = Path.Combine(home, CONFIG_FOLDER_NAME);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetConfigFilePath(string fileName)
        {
            return Path.Combine(GetConfigFolder(), fileName);
        }

        /// <summary>path when given, else the config folder's file named fileName.</summary>
        public static string GetConfigFilePathWithFallback(string path, string fileName)
        {
            if (!string.IsNullOrEmpty(path))
                return Path.GetFullPath(path);
            return GetConfigFilePath(fileName);
        }
    }

    /// <summary>The contents of client.conf (XML).</summary>
    [XmlRoot("ClientConfigData")]
    public class ClientConfigData
    {
        public string Language;
        public string WorkspaceServer;
        public string CacheServer;
        public string WorkingMode;
        public string SecurityConfig;
        public string SetFilesAsReadOnly = "false";
        public string OutputDateFormat;
        public string FindOutputDateFormat;
        public bool ServerSideMerge;
        public bool PurgeEnabled = false;
        public string PendingChangesOnSwitchAction;
        public bool MergeWithPendingChanges = true;
        public string WorkspaceConfigDir;
        [XmlArrayItem("Tool")]
        public string[] MergeTools;
        [XmlArrayItem("Tool")]
        public string[] DiffTools;
        [XmlArrayItem("Extension")]
        public string[] Extensions;

        public bool IsServerSideMergeEnabled()
        {
            return ServerSideMerge;
        }
    }

    public class ClientConfig
    {
        public const string CLIENT_CONF = "client.conf";
        public const string DEFAULT_SERVER = "localhost:8087";

        ClientConfig(ClientConfigData data, string path, bool bLoadedFromFile)
        {
            mData = data ?? new ClientConfigData();
            mPath = path;
            mbLoadedFromFile = bLoadedFromFile;
        }

        /// <summary>
        /// The current configuration; the first call loads client.conf from the config folder, or
        /// uses defaults when it is missing or unreadable.
        /// </summary>
        public static ClientConfig Get()
        {
            lock (mLock)
            {
                if (mCurrent != null)
                    return mCurrent;

                string path = ConfigFileLocation.GetConfigFilePath(CLIENT_CONF);
                try
                {
                    mCurrent = File.Exists(path)
                        ? new ClientConfig(Load(path), path, true)
                        : new ClientConfig(new ClientConfigData(), path, false);
                }
                catch
                {
                    mCurrent = new ClientConfig(new ClientConfigData(), path, false);
                }
                return mCurrent;
            }
        }

        /// <summary>Loads the file at path (throws when it cannot be read or parsed).</summary>
        public static void Init(string path)
        {
            ClientConfigData data = Load(path);
            lock (mLock)
                mCurrent = new ClientConfig(data, path, true);
        }

        public static void InitAndSetPathForConfigureClient(ClientConfigData data, string path)
        {
            lock (mLock)
                mCurrent = new ClientConfig(data, path, false);
        }

        /// <summary>True when a configuration file was loaded.</summary>
        public static bool IsValid()
        {
            return Get().mbLoadedFromFile;
        }

        public static ClientConfig SafeGetToEnsureSave()
        {
            return Get();
        }

        public static void Reset()
        {
            lock (mLock)
                mCurrent = null;
        }

        public ClientConfigData GetClientConfigData()
        {
            return mData;
        }

        public string GetClientConfigFullPath()
        {
            return mPath;
        }

        public string GetWkConfigDir()
        {
            if (!string.IsNullOrEmpty(mData.WorkspaceConfigDir))
                return mData.WorkspaceConfigDir;
            return Path.GetDirectoryName(mPath) ?? ConfigFileLocation.GetConfigFolder();
        }

        /// <summary>The configured server, else localhost:8087.</summary>
        public string GetWorkspaceServer()
        {
            return string.IsNullOrEmpty(mData.WorkspaceServer) ? DEFAULT_SERVER : mData.WorkspaceServer;
        }

        public string GetLanguage()
        {
            return string.IsNullOrEmpty(mData.Language) ? null : mData.Language;
        }

        public SEIDWorkingMode GetWorkingMode()
        {
            return SEIDWorkingModeConverter.GetEnumWorkingMode(mData.WorkingMode);
        }

        public UserAction GetPendingChangesOnSwitchAction()
        {
            object value;
            foreach (string text in new string[] { mData.PendingChangesOnSwitchAction, "Warn", "None" })
            {
                if (!string.IsNullOrEmpty(text) && Enum.TryParse(typeof(UserAction), text, true, out value))
                    return (UserAction)value;
            }
            return default(UserAction);
        }

        public bool IsPurgeEnabled()
        {
            return mData.PurgeEnabled;
        }

        public bool MergeWithPendingChanges()
        {
            return mData.MergeWithPendingChanges;
        }

        /// <summary>Writes data to this configuration's file and makes it the current one.</summary>
        public void Save(ClientConfigData data)
        {
            string dir = Path.GetDirectoryName(mPath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            XmlSerializer serializer = new XmlSerializer(typeof(ClientConfigData));
            string tmp = mPath + ".tmp";
            using (StreamWriter writer = new StreamWriter(tmp, false, new UTF8Encoding(false)))
                serializer.Serialize(writer, data);
            File.Move(tmp, mPath, true);

            mData = data;
            mbLoadedFromFile = true;
        }

        static ClientConfigData Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ClientConfigData));
            using (FileStream fs = File.OpenRead(path))
            {
                ClientConfigData data = (ClientConfigData)serializer.Deserialize(fs);
                if (data == null)
                    throw new InvalidDataException("Empty client configuration: " + path);
                return data;
            }
        }

        ClientConfigData mData;
        readonly string mPath;
        bool mbLoadedFromFile;

        static ClientConfig mCurrent;
        static readonly object mLock = new object();
    }

    public static class GetClientLanguage
    {
        /// <summary>The configured language, else "en".</summary>
        public static string ToUse()
        {
            try
            {
                string language = ClientConfig.Get().GetLanguage();
                return string.IsNullOrEmpty(language) ? "en" : language;
            }
            catch
            {
                return "en";
            }
        }
    }

    /// <summary>Checks of the authentication options given to configure.</summary>
    public static class ClientConfigurationArguments
    {
        public class CheckAuthenticationParametersResult
        {
            public bool Success;
            public string ErrorMessage;
            public SEIDWorkingMode WorkingMode;
        }

        /// <summary>
        /// Modes that identify the user by name alone need nothing else; the others need a user and
        /// a password or a token.
        /// </summary>
        public static CheckAuthenticationParametersResult CheckUserAndCredentialsParameters(
            SEIDWorkingMode workingMode, string user, string password, string token)
        {
            CheckAuthenticationParametersResult result = new CheckAuthenticationParametersResult();
            result.WorkingMode = workingMode;

            if (!NeedsCredentials(workingMode))
            {
                result.Success = true;
                return result;
            }

            if (string.IsNullOrEmpty(user))
                return Fail(result, "user");

            if (string.IsNullOrEmpty(password) && string.IsNullOrEmpty(token))
                return Fail(result, "password");

            result.Success = true;
            return result;
        }

        public static bool NeedsCredentials(SEIDWorkingMode mode)
        {
            return mode != SEIDWorkingMode.NameWorkingMode &&
                   mode != SEIDWorkingMode.NameIDWorkingMode &&
                   mode != SEIDWorkingMode.LocalWorkingMode &&
                   mode != SEIDWorkingMode.ADWorkingMode &&
                   mode != SEIDWorkingMode.UNASSIGNED;
        }

        static CheckAuthenticationParametersResult Fail(
            CheckAuthenticationParametersResult result, string parameter)
        {
            result.Success = false;
            result.ErrorMessage = Codice.CM.ConfigureHelper.ConfigureHelperLocalization.GetString(
                Codice.CM.ConfigureHelper.ConfigureHelperLocalization.Name.ParameterIsMandatory, parameter);
            return result;
        }
    }

    public static class SEIDWorkingModeConverter
    {
        public static SEIDWorkingMode GetEnumWorkingMode(string workingMode)
        {
            SEIDWorkingMode result;
            if (!string.IsNullOrEmpty(workingMode) &&
                Enum.TryParse(workingMode, true, out result) &&
                Enum.IsDefined(typeof(SEIDWorkingMode), result))
                return result;
            return SEIDWorkingMode.UNASSIGNED;
        }
    }

    /// <summary>A saved connection profile: a server and how to authenticate against it.</summary>
    public class ServerProfile
    {
        public ServerProfile() { }

        public ServerProfile(string name, string server, string workingMode,
            string securityConfig, string connectionType)
        {
            Name = name;
            Server = server;
            WorkingMode = workingMode;
            SecurityConfig = securityConfig;
            ConnectionType = connectionType;
        }

        public string Name { get; set; }
        public string Server { get; set; }
        public string WorkingMode { get; set; }
        public string SecurityConfig { get; set; }
        public string ConnectionType { get; set; }
    }

    /// <summary>The profiles of the config folder's profiles.conf (JSON).</summary>
    public class ProfileManager
    {
        public const string PROFILES_CONF = "profiles.conf";

        public ProfileManager() : this(ConfigFileLocation.GetConfigFilePath(PROFILES_CONF)) { }

        public ProfileManager(string path)
        {
            mPath = path;
            mProfiles = Load(path);
        }

        public static ServerProfile CreateProfile(
            string server, SEIDWorkingMode workingMode, string securityConfig)
        {
            return new ServerProfile(
                BuildProfileName(server, workingMode), server, workingMode.ToString(), securityConfig, "Direct");
        }

        public static string BuildProfileName(string server, SEIDWorkingMode workingMode)
        {
            return string.Format("{0}_{1}", server, workingMode);
        }

        public ServerProfile[] GetPersistentProfiles()
        {
            return mProfiles.ToArray();
        }

        public ServerProfile GetProfileForServer(string server)
        {
            return mProfiles.FirstOrDefault(p => string.Equals(p.Server, server, StringComparison.OrdinalIgnoreCase));
        }

        public ServerProfile GetProfileByName(string name)
        {
            return mProfiles.FirstOrDefault(p => p.Name == name);
        }

        public bool ExistsProfileWithName(string name)
        {
            return GetProfileByName(name) != null;
        }

        /// <summary>Replaces the profile of the same server (or adds it) and saves.</summary>
        public void AddOrEditProfileByServer(ServerProfile profile)
        {
            int index = mProfiles.FindIndex(p => string.Equals(p.Server, profile.Server, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                mProfiles[index] = profile;
            else
                mProfiles.Add(profile);
            Save();
        }

        /// <summary>Removes the profile in memory; Save makes it persist.</summary>
        public void DeleteProfile(string name)
        {
            mProfiles.RemoveAll(p => p.Name == name);
        }

        public void Save()
        {
            string dir = Path.GetDirectoryName(mPath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(mPath, JsonConvert.SerializeObject(mProfiles, Formatting.Indented));
        }

        static List<ServerProfile> Load(string path)
        {
            if (!File.Exists(path))
                return new List<ServerProfile>();
            return JsonConvert.DeserializeObject<List<ServerProfile>>(File.ReadAllText(path))
                ?? new List<ServerProfile>();
        }

        readonly string mPath;
        readonly List<ServerProfile> mProfiles;
    }

    /// <summary>The user name stored in a security config.</summary>
    public class UserNameResolver
    {
        public string GetUserName(SEIDWorkingMode workingMode, string securityConfig, string server)
        {
            string user = UserInfo.GetUserFromSecurityConfig(securityConfig);
            if (!string.IsNullOrEmpty(user))
                return user;
            return workingMode == SEIDWorkingMode.NameWorkingMode ? Environment.UserName : string.Empty;
        }
    }

    /// <summary>Codes of the workspace working object: BR (branch), LB (label), CS (changeset), SH (shelve).</summary>
    public static class WorkingModeCode
    {
        public const string BRANCH = "BR";
        public const string LABEL = "LB";
        public const string CHANGESET = "CS";
        public const string SHELVE = "SH";

        public static string GetWorkingModeString(string code)
        {
            switch ((code ?? string.Empty).ToUpperInvariant())
            {
                case BRANCH: return "Branch";
                case LABEL: return "Label";
                case CHANGESET: return "Changeset";
                case SHELVE: return "Shelve";
                default: return code;
            }
        }

        public static string GetSpecPrefix(string code)
        {
            switch ((code ?? string.Empty).ToUpperInvariant())
            {
                case BRANCH: return "br:";
                case LABEL: return "lb:";
                case CHANGESET: return "cs:";
                case SHELVE: return "sh:";
                default: return string.Empty;
            }
        }
    }
}

namespace Codice.Client.BaseCommands.Config
{
    /// <summary>Configuration shared by all workspaces (files in the config folder).</summary>
    public class GlobalConfig
    {
        public static GlobalConfig Instance { get { return mInstance; } }

        public string GetConfigFolder()
        {
            return Codice.Client.Common.ConfigFileLocation.GetConfigFolder();
        }

        /// <summary>The global copy of a configuration file (e.g. "cloaked.conf"), or null.</summary>
        public string GetConfigFilePath(string fileName)
        {
            string path = System.IO.Path.Combine(GetConfigFolder(), fileName);
            return System.IO.File.Exists(path) ? path : null;
        }

        static readonly GlobalConfig mInstance = new GlobalConfig();
    }
}
