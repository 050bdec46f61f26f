/*
 * Walks the user through client configuration at the console. Server auto-discovery is started
 * first and read once the language has been chosen, so a discovered server can be offered as the
 * default. The flow then asks for the repository server, credentials and an optional cache server,
 * filling ClientConfigData as it goes. The config is saved only at the end, and any abort or save
 * error returns 1.
 */
using System;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using PlasticPipe;

namespace Codice.Client.Cm.Commands
{
    internal static class ConfigureClientInteractive
    {
        public static int Configure(
            ICmdNotifier notifier,
            IConsoleReader consoleReader,
            ConfigureClientArgs configureClientArgs,
            ClientConfigData clientConfigData,
            IUnityOrgResolver unityOrgResolver)
        {
            // Discovery runs while the user answers the language prompt. Errors from starting,
            // reading or stopping it are swallowed so they never stop configuration.
            AutoDiscoveryClient autoDiscoveryClient = new AutoDiscoveryClient();
            SafeStartAutoDiscovery(autoDiscoveryClient);

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ConfigureClientInteractive));

            clientConfigData.Language = ConfigureHelper.GetLanguage(consoleReader);

            // The chosen language is applied to all three localization sets at once so every later
            // prompt appears in it.
            BaseCommandsLocalization.SetLanguage(clientConfigData.Language);
            CmLocalization.SetLanguage(clientConfigData.Language);
            ConfigureHelperLocalization.SetLanguage(clientConfigData.Language);

            WriteSeparator(notifier);

            // Read before stopping discovery; it is Invalid when nothing was found, and then the
            // server prompt carries no suggestion.
            PlasticServer autoDiscoveredPlasticServer = SafeGetAutoDiscoveredServer(autoDiscoveryClient);
            SafeStopAutoDiscovery(autoDiscoveryClient);

            PlasticServer plasticServer;
            SEIDWorkingMode seidWorkingMode;
            if (!TryGetRepositoryServerFromCli.TryGet(
                notifier, autoDiscoveredPlasticServer, consoleReader,
                unityOrgResolver, out plasticServer, out seidWorkingMode))
            {
                // The user declined to try another server; nothing has been saved.
                return 1;
            }

            WriteSeparator(notifier);

            string user;
            string password;
            Credentials credentials = GetCredentialsForServer(
                plasticServer, seidWorkingMode, consoleReader, out user, out password);

            // Null means the user gave up after bad credentials.
            if (credentials == null)
                return 1;

            clientConfigData.WorkspaceServer = plasticServer.OriginalUrl;
            clientConfigData.WorkingMode = credentials.Mode.ToString();
            // The security string is built from the typed user and password, whatever form the
            // credentials took.
            clientConfigData.SecurityConfig = UserInfo.GetSecurityConfigStr(
                credentials.Mode, user, password);

            // When the credentials carry a token as password, it is stored for this server. A
            // failure here aborts before the config file is written.
            if (AuthToken.IsToken(credentials.User.Password))
            {
                try
                {
                    CmConnection.Get().SaveAccessToken(
                        plasticServer.OriginalUrl,
                        user,
                        credentials.User.Password,
                        credentials.User.Data);
                }
                catch (Exception ex)
                {
                    notifier.NotifyError(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CouldntSaveClientConfig) + " " + ex.Message);
                    return 1;
                }
            }

            WriteSeparator(notifier);

            // A declined cache server stores null, replacing any value from the loaded config.
            clientConfigData.CacheServer = GetCacheServer(consoleReader);

            WriteSeparator(notifier);

            try
            {
                ClientConfig.SafeGetToEnsureSave().Save(clientConfigData);
            }
            catch (Exception ex)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CouldntSaveClientConfig) + " " + ex.Message);
                return 1;
            }

            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ClientConfigurationSaved));
            return 0;
        }

        static void SafeStartAutoDiscovery(AutoDiscoveryClient adc)
        {
            try
            {
                adc.Start();
            }
            catch
            { }
        }

        /// <summary>
        /// Prefers a discovered server whose address equals the local machine name, else the first
        /// one. With [build01:8087, &lt;this machine&gt;:8087] the second is returned. Any
        /// exception gives Invalid.
        /// </summary>
        static PlasticServer SafeGetAutoDiscoveredServer(AutoDiscoveryClient adc)
        {
            try
            {
                var discoveredServers = adc.GetNewDiscoveredServers();
                if (discoveredServers.Count == 0)
                    return PlasticServer.Invalid;

                foreach (var discoveredServer in discoveredServers)
                {
                    // If a discovered server is the machine the client is running on,
                    // we'll return that one. It is what the user expects normally.
                    // If not, just return the first discovered server. If the user
                    // has chosen a different server, he can type it.
                    if (discoveredServer.Address == Environment.MachineName)
                        return CmConnection.Get().GetBuildPlasticServer().FromString(
                            discoveredServer.Address + ":" + discoveredServer.Port);
                }

                return CmConnection.Get().GetBuildPlasticServer().FromString(
                    discoveredServers[0].Address + ":" + discoveredServers[0].Port);
            }
            catch
            {
                return PlasticServer.Invalid;
            }
        }

        static void SafeStopAutoDiscovery(AutoDiscoveryClient adc)
        {
            try
            {
                adc.Stop();
            }
            catch
            { }
        }

        /// <summary>
        /// Asks for credentials until they are accepted or the user declines to retry. Only
        /// CmException is retried; other exceptions propagate to the caller.
        /// </summary>
        static Credentials GetCredentialsForServer(
            PlasticServer plasticServer,
            SEIDWorkingMode workingMode,
            IConsoleReader consoleReader,
            out string userName,
            out string password)
        {
            // Set first so the out values are defined on every return path.
            userName = null;
            password = null;
            Credentials credentials;
            for (; ; )
            {
                try
                {
                    credentials = PlasticMethodExceptionHandling.AskUserForCredentials(
                        plasticServer, workingMode,
                        AskCredentialsToUser.Reason.GenericFailure,
                        CmConnection.Get(),
                        out userName, out password);
                    break;
                }
                catch (CmException ce)
                {
                    // The error goes straight to standard error, not through the notifier.
                    Console.Error.WriteLine(ce.Message);

                    if (!ConfigureHelper.GetYesOrNoAnswer(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BadCredentials), true, consoleReader))
                    {
                        credentials = null;
                        break;
                    }
                }
            }

            return credentials;
        }

        static void WriteSeparator(ICmdNotifier notifier)
        {
            notifier.NotifyMessage("\n------------\n");
        }

        /// <summary>
        /// Returns null when the user declines. Otherwise it joins the typed address and port with
        /// ':' unchecked, so 'cache' and '8085' give 'cache:8085'.
        /// </summary>
        static string GetCacheServer(IConsoleReader consoleReader)
        {
            if (!ConfigureHelper.GetYesOrNoAnswer(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.WantToConfigureCacheServer),
                        false, consoleReader))
                return null;

            string server = ConfigureHelper.GetValue(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.EnterCacheServerAddress),
                        false, false, consoleReader);

            string port = ConfigureHelper.GetValue(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.EnterCacheServerPort),
                        false, false, consoleReader);

            return server + ":" + port;
        }
    }
}
