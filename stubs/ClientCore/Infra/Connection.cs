// Stand-in for the vendor's client library: the connection to servers (handlers, server names, credentials, certificates, sign-in, timers).
using System.Data;
using System.IO;
using Codice.CM.Common.Purge;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticPipe;
using PlasticPipe.Certificates;

namespace Codice.CM.Interfaces
{
    public interface IItemHandler
    {
        DataSet ExecuteQuery(long repId, string query);
        ChangesetInfo GetChangesetInfo(long repId, long changesetId);
        ChangesetInfo GetLastChangesetOnBranch(long repId, long branchId);
        ChangesetInfo GetParentChangesetForBranch(long repId, long branchId);
        void DeleteChangeset(long repId, long changesetId);
        Guid[] GetObjectGuids(long repId, Codice.CM.Common.Serialization.LongArray objectIds);
        void ResolveRevSpec(long repId, RevSpec revSpec);
        Guid RegisterPurgeRequest(long repId, List<PurgeFileTypeRequest> requests);
        PurgeReport GetPurgeReport(Guid purgeId, PurgeReportOptions options);
        PurgeHistoryResult GetPurgeHistory(int start, int limit, OrderType sortType, PurgeHistoryOptions options);
        bool TryExecutePurge(Guid purgeId);
        bool TryUnregisterPurgeRequest(Guid purgeId);
    }

    public interface IBranchHandler
    {
        BranchInfo GetBranchInfo(long repId, long branchId);
        List<BranchInfo> GetBranchInfos(long repId, IEnumerable<long> branchIds);
        BranchInfo GetMainBranch(long repId);
    }

}

namespace Codice.Client.Common
{
    public interface ISecurityHandler
    {
        void CalculateAcl(ObjectInfo objectInfo, out AclInfo aclInfo, out AclEntry[] aclEntries, out bool bInherited);
        void ActivateUser(SEID seid);
        void DeactivateUser(SEID seid);
        SEID GetSEIDFromName(string name, bool isGroup);
        List<AccessTokenInfo> GetAccessTokens();
        SEID RevealAccessToken(Guid tokenId);
        void RevokeAccessToken(Guid tokenId);
        ObjectInfo GetSecuredPath(RepositoryInfo repInfo, string path, string[] branches);
        ObjectInfo CreateSecuredPath(RepositoryInfo repInfo, string path, string[] branches);
        void DeleteSecuredPath(RepositoryInfo repInfo, string path, string[] branches);
        List<Codice.Client.Common.Store.UserEntry> GetUsersAndGroups();
        void ChangePassword(string user, string currentPassword, string newPassword);
        void CheckCredentials(string user, string password);
        void SetOwner(ObjectInfo objectInfo, SEID owner);
        AccessTokenInfo CreateAccessToken(string description);
        LicenseInfo GetLicenseInfo();
    }

    public interface ISelectorHandler
    {
        WorkspaceSelector GetSelector(WorkspaceInfo wkInfo, bool bUseEquivalent);
        WorkspaceSelector GetSelectorFromText(string selectorText, bool bCheckSyntax);
        string GetSelectorText(WorkspaceInfo wkInfo);
    }

    public interface IWorkspaceHandler
    {
        WorkspaceInfo GetWorkspaceFromPath(string path);
        WorkspaceInfo GetWorkspaceFromName(string name);
        WorkspaceInfo GetWorkspaceInfoFromPath(string path);
        WorkspaceInfo GetWorkspaceInfoFromName(string name);
        /// <summary>Moves the workspace folder to newPath, which must not exist yet.</summary>
        WorkspaceInfo MoveWorkspace(WorkspaceInfo wkInfo, string newPath);
    }

    public interface IOperationsHandler { }

    /// <summary>Launches external diff/merge tools.</summary>
    public interface IToolLauncher
    {
        void Launch(string tool, string arguments);
    }

    public interface IReplicationHandler
    {
        Guid GetObjectGuid(long repId, long objectId);
        long GetObjectId(long repId, Guid objectGuid);
    }

    public interface ITriggerHandler
    {
        TriggerInfo GetTrigger(EnumTriggerType type, EnumTriggerEventType eventType, int position);
    }


    /// <summary>
    /// Entry point to the servers. The handlers that need the server state are filled in by
    /// later work; what does not need a server (names, tokens, profiles) works here.
    /// </summary>
    public partial class CmConnection
    {
        public static CmConnection Get()
        {
            lock (mLock)
            {
                if (mInstance == null)
                    mInstance = new CmConnection(null, null, null);
                return mInstance;
            }
        }

        public static void InitializeWithConfigFiles(
            string tokensConfFile, string cloudRegionsConfFile, string unityOrgsConfFile)
        {
            lock (mLock)
                mInstance = new CmConnection(tokensConfFile, cloudRegionsConfFile, unityOrgsConfFile);
        }

        CmConnection(string tokensConfFile, string cloudRegionsConfFile, string unityOrgsConfFile)
        {
            mTokensConfFile = tokensConfFile;
            mUnityOrgResolver = new UnityOrgResolver();
        }

        public IUnityOrgResolver UnityOrgResolver { get { return mUnityOrgResolver; } }

        public ISelectorHandler GetSelectorHandler() { return new Codice.Client.Common.Store.SelectorHandler(); }
        public IWorkspaceHandler GetWorkspaceHandler() { return new Codice.Client.Common.Store.WorkspaceHandler(); }
        public IWorkspaceTreeHandler GetWorkspaceTreeHandler() { return WorkspaceTreeHandler.Get(); }

        public BuildPlasticServer GetBuildPlasticServer()
        {
            return mBuildPlasticServer;
        }

        public ProfileManager GetProfileManager()
        {
            lock (mLock)
            {
                if (mProfileManager == null)
                    mProfileManager = new ProfileManager();
                return mProfileManager;
            }
        }

        /// <summary>True when server is a well-formed server name.</summary>
        public bool IsValidServer(string server)
        {
            return !string.IsNullOrEmpty(server) && mBuildPlasticServer.FromString(server) != PlasticServer.Invalid;
        }

        /// <summary>The working mode the server keeps in its state (UPWorkingMode unless set).</summary>
        public SEIDWorkingMode GetServerSecurityWorkingMode(string server)
        {
            if (!IsValidServer(server))
                throw new CmException("INVALID_SERVER", server);
            return Codice.Client.Common.Store.ServerStore.For(server).GetWorkingMode();
        }

        public void InitCallContextWithDefaultUser() { }

        /// <summary>Stores an access token for server and user in tokens.conf (JSON), replacing an older one.</summary>
        public void SaveAccessToken(string server, string user, string token, string seidData)
        {
            string path = mTokensConfFile ?? ConfigFileLocation.GetConfigFilePath("tokens.conf");
            List<StoredAccessToken> tokens = File.Exists(path)
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<StoredAccessToken>>(File.ReadAllText(path))
                    ?? new List<StoredAccessToken>()
                : new List<StoredAccessToken>();
            tokens.RemoveAll(t => t.Server == server && t.User == user);
            tokens.Add(new StoredAccessToken
            {
                Server = server,
                User = user,
                SeidData = seidData,
                Token = Codice.Utils.CryptoServices.GetEncryptedPassword(token),
            });
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(tokens, Newtonsoft.Json.Formatting.Indented));
        }

        public class StoredAccessToken
        {
            public string Server;
            public string User;
            public string SeidData;
            public string Token;
        }

        readonly string mTokensConfFile;
        readonly IUnityOrgResolver mUnityOrgResolver;
        readonly BuildPlasticServer mBuildPlasticServer = new BuildPlasticServer();
        ProfileManager mProfileManager;

        static CmConnection mInstance;
        static readonly object mLock = new object();
    }

    public class Credentials
    {
        public Credentials(SEID user, SEIDWorkingMode mode)
        {
            User = user;
            Mode = mode;
        }

        public SEID User { get; private set; }
        public SEIDWorkingMode Mode { get; private set; }
    }

    /// <summary>Asking the user for credentials through the GUI the program start registers.</summary>
    public static class AskCredentialsToUser
    {
        public enum Reason
        {
            None,
            GenericFailure,
            BadCredentials,
            ExpiredCredentials,
        }

        public interface IGui
        {
            DialogData AskUserForCredentials(string server, SEIDWorkingMode seidWorkingMode);
        }

        public class DialogData
        {
            DialogData(bool bOk, Credentials credentials, SEIDWorkingMode mode)
            {
                IsOk = bOk;
                Credentials = credentials;
                WorkingMode = mode;
            }

            public bool IsOk { get; private set; }
            public Credentials Credentials { get; private set; }
            public SEIDWorkingMode WorkingMode { get; private set; }

            public static DialogData Success(Credentials credentials)
            {
                return new DialogData(true, credentials, credentials == null ? SEIDWorkingMode.UNASSIGNED : credentials.Mode);
            }

            public static DialogData Failure(SEIDWorkingMode mode)
            {
                return new DialogData(false, null, mode);
            }
        }

        /// <summary>Registration point: the GUI that asks for credentials.</summary>
        public static void SetGui(IGui gui)
        {
            mGui = gui;
        }

        public static IGui GetGui()
        {
            return mGui;
        }

        /// <summary>
        /// Asks the registered GUI; throws CmException when none is registered or the user gives
        /// up. userName and password are the typed ones.
        /// </summary>
        public static Credentials GetCredentials(
            object credentialsHandler,
            PlasticServer server,
            SEIDWorkingMode workingMode,
            Reason reason,
            CmConnection connection,
            out string userName,
            out string password)
        {
            userName = null;
            password = null;
            IGui gui = mGui;
            if (gui == null)
                throw new CmException("NO_CREDENTIALS_GUI");

            DialogData data = gui.AskUserForCredentials(
                server == null ? null : server.OriginalUrl, workingMode);
            if (data == null || !data.IsOk || data.Credentials == null)
                throw new CmException("CREDENTIALS_NOT_PROVIDED");

            userName = data.Credentials.User == null ? null : data.Credentials.User.Data;
            password = data.Credentials.User == null ? null : data.Credentials.User.Password;
            return data.Credentials;
        }

        static volatile IGui mGui;
    }
}

namespace Codice.Client.Common.Connection
{
    public static class PlasticMethodExceptionHandling
    {
        public static object GetCredentialsHandler()
        {
            return AskCredentialsToUser.GetGui();
        }

        public static Credentials AskUserForCredentials(
            PlasticServer server,
            SEIDWorkingMode workingMode,
            AskCredentialsToUser.Reason reason,
            CmConnection connection,
            out string userName,
            out string password)
        {
            return AskCredentialsToUser.GetCredentials(
                GetCredentialsHandler(), server, workingMode, reason, connection, out userName, out password);
        }
    }
}

namespace PlasticPipe
{
    /// <summary>A parsed server name: [protocol://]host:port.</summary>
    public class PlasticServer
    {
        public static readonly PlasticServer Invalid = new PlasticServer(null, null, null, 0);

        public PlasticServer(string originalUrl, string protocol, string host, int port)
        {
            OriginalUrl = originalUrl;
            Protocol = protocol;
            Host = host;
            Port = port;
        }

        public string OriginalUrl { get; private set; }
        public string Protocol { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }

        public override string ToString()
        {
            return OriginalUrl ?? string.Empty;
        }
    }

    public class BuildPlasticServer
    {
        /// <summary>The parsed server, or PlasticServer.Invalid.</summary>
        public PlasticServer FromString(string server)
        {
            if (string.IsNullOrWhiteSpace(server))
                return PlasticServer.Invalid;

            string text = server.Trim();
            string protocol = "tcp";
            int sep = text.IndexOf("://", StringComparison.Ordinal);
            if (sep >= 0)
            {
                protocol = text.Substring(0, sep).ToLowerInvariant();
                if (protocol != "tcp" && protocol != "ssl" && protocol != "local")
                    return PlasticServer.Invalid;
                text = text.Substring(sep + 3);
            }

            int colon = text.LastIndexOf(':');
            if (colon <= 0 || colon == text.Length - 1)
                return PlasticServer.Invalid;

            string host = text.Substring(0, colon);
            int port;
            if (!int.TryParse(text.Substring(colon + 1), out port) || port <= 0 || port > 65535)
                return PlasticServer.Invalid;
            if (host.IndexOfAny(new char[] { ' ', '/', '\\', '@' }) >= 0)
                return PlasticServer.Invalid;

            return new PlasticServer(server.Trim(), protocol, host, port);
        }
    }

    public class DiscoveredServer
    {
        public string Address;
        public int Port;
    }

    /// <summary>Finding servers on the local network: none are announced in the stand-in.</summary>
    public class AutoDiscoveryClient
    {
        public void Start() { }
        public void Stop() { }

        public List<DiscoveredServer> GetNewDiscoveredServers()
        {
            return new List<DiscoveredServer>();
        }
    }

    public static class AuthToken
    {
        public const string PREFIX = "TOKEN:";

        public static bool IsToken(string password)
        {
            return password != null && password.StartsWith(PREFIX, StringComparison.Ordinal);
        }
    }
}

namespace PlasticPipe.Certificates
{
    public enum CertOperationResult
    {
        Accept,
        Reject,
        Cancel,
    }

    public class PlasticCertInfo
    {
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Format { get; set; }
        public string ExpirationDateString { get; set; }
        public string KeyAlgorithm { get; set; }
        public string CertHashString { get; set; }
    }

    public interface IChannelCertificateUI
    {
        CertOperationResult AcceptNewServerCertificate(PlasticCertInfo serverCertificate);
        CertOperationResult AcceptChangedServerCertificate(PlasticCertInfo serverCertificate);
        bool AcceptInvalidHostname(string certHostname, string serverHostname);
    }

    /// <summary>Registration point: the UI that decides about server certificates.</summary>
    public static class ChannelCertificateUi
    {
        public static void Set(IChannelCertificateUI ui)
        {
            mUi = ui;
        }

        public static IChannelCertificateUI Get()
        {
            return mUi;
        }

        static volatile IChannelCertificateUI mUi;
    }
}

namespace Codice.Client.Common.Threading
{
    public class ThreadWaiter
    {
        public delegate void TimerTick();
    }

    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }

    public interface IPlasticTimerBuilder
    {
        IPlasticTimer Get(bool bModalMode, ThreadWaiter.TimerTick timerTickDelegate);
        IPlasticTimer Get(bool bModalMode, int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate);
    }

    public static class ThreadWaiterBuilder
    {
        public static void Initialize(IPlasticTimerBuilder timerBuilder)
        {
            mTimerBuilder = timerBuilder;
        }

        static IPlasticTimerBuilder mTimerBuilder;
    }
}

namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi { }

    /// <summary>The web services of the vendor: not reachable from the stand-in.</summary>
    public class PlasticWebRestApi : IPlasticWebRestApi { }
}

namespace Codice.Client.Common.Authentication
{
    public class AuthProvider
    {
        public enum ProviderType
        {
            UserPassword,
            OAuth,
            OpenIdConnect,
            Saml,
        }

        public AuthProvider(string providerName, ProviderType type, string server)
        {
            ProviderName = providerName;
            Type = type;
            Server = server;
        }

        public string ProviderName { get; private set; }
        public ProviderType Type { get; private set; }
        public string Server { get; private set; }
    }

    public interface IAuthenticationProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
    }

    public class GetAuthProviders
    {
        public class GetOnPremSignInInfo { }

        GetAuthProviders(string server)
        {
            Server = server;
        }

        public string Server { get; private set; }

        public static GetAuthProviders Build(
            string server, Guid stateGuid, SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi, GetOnPremSignInInfo onPremSignInInfo)
        {
            return new GetAuthProviders(server);
        }

        /// <summary>Single sign-on is not available: the only provider is user/password on the server.</summary>
        public List<AuthProvider> Run()
        {
            return new List<AuthProvider>
            {
                new AuthProvider("User and password", AuthProvider.ProviderType.UserPassword, Server),
            };
        }
    }

    public static class RunGetAuthProviders
    {
        public interface INotify
        {
            void Success(string server, List<AuthProvider> authProviders);
            void Error(string message);
        }

        public static void RunInThreadWaiter(
            string server, GetAuthProviders getAuthProviders,
            IAuthenticationProgressControls progressControls, INotify notify)
        {
            try
            {
                notify.Success(server, getAuthProviders.Run());
            }
            catch (Exception ex)
            {
                notify.Error(ex.Message);
            }
        }
    }

    public interface IGetCredentialsFromState { }

    public class GetCredentialsFromState : IGetCredentialsFromState
    {
        public static IGetCredentialsFromState Build(
            string server, Guid stateGuid, SEIDWorkingMode workingMode, IPlasticWebRestApi restApi)
        {
            return new GetCredentialsFromState();
        }
    }

    public class OAuthSignIn
    {
        public interface INotify
        {
            void SignedInForCloud(string authProviderName, Credentials credentials);
            void SignedInForOnPremise(string server, string proxy, Credentials credentials);
            void Cancel(string errorMessage);
        }

        public interface IOpenBrowser
        {
            void TryOpen(string url);
        }

        /// <summary>Browser sign-in is not available in the stand-in: it always cancels.</summary>
        public void SignInForProviderInThreadWaiter(
            AuthProvider provider, string proxy,
            IAuthenticationProgressControls progressControls, INotify notify,
            IOpenBrowser openBrowser, IGetCredentialsFromState getCredentialsFromState)
        {
            notify.Cancel("Browser sign-in is not available");
        }
    }
}

namespace Codice.Client.BaseCommands.Find
{
    /// <summary>Resolves the current user on a server: the OS user.</summary>
    public class FindSeidResolver : Codice.CM.Common.AttributeChecker.ISeidResolver
    {
        public FindSeidResolver(string server)
        {
            mServer = server;
        }

        SEID Codice.CM.Common.AttributeChecker.ISeidResolver.GetCurrentUser()
        {
            return UserInfo.Get().GetCurrentSEID();
        }

        readonly string mServer;
    }
}

namespace Codice.CM.Common.AttributeChecker
{
    public interface ISeidResolver
    {
        SEID GetCurrentUser();
    }
}
