/*
 * Configures the client from command-line options without prompting. Configure first validates
 * every option and fills the passed ClientConfigData. Only when that succeeds does it save the
 * config and, for some working modes, store an access token. The nested Check class validates the
 * language, working mode and server strings, each returning a localized error instead of throwing.
 */
using System;

using Codice.CM.ConfigureHelper;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;
using PlasticPipe;

namespace Codice.Client.Cm.Commands
{
    internal static class ConfigureClientFromArguments
    {
        /// <summary>
        /// Returns 0 on success and 1 on any validation or save failure, after reporting it through
        /// the notifier.
        /// </summary>
        public static int Configure(ICmdNotifier notifier, ConfigureClientArgs configureClientArgs, ClientConfigData clientConfigData)
        {
            string errorMessage;
            if (!TryConfigureClientConfigDataFromArgs(configureClientArgs, clientConfigData, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            try
            {
                // The working mode is parsed again from the raw argument, ignoring case; any throw
                // here lands in the catch below.
                SEIDWorkingMode cleanWorkingMode = (SEIDWorkingMode)Enum.Parse(
                    typeof(SEIDWorkingMode), configureClientArgs.WorkingMode, true);
                // The config is saved before the token, so a failing token save still leaves the
                // new config on disk while the method returns 1.
                ClientConfig.SafeGetToEnsureSave().Save(clientConfigData);
                SaveAccessTokenIfNecessary(
                    cleanWorkingMode,
                    configureClientArgs.Server,
                    configureClientArgs.User,
                    configureClientArgs.Token);
            }
            catch (Exception ex)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CouldntSaveClientConfig) + " " + ex.Message);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// All checks run before any field of clientConfigData is assigned, so a rejected argument
        /// leaves it unchanged. Any exception inside becomes the generic CouldntParseArguments
        /// message.
        /// </summary>
        static bool TryConfigureClientConfigDataFromArgs(ConfigureClientArgs args, ClientConfigData clientConfigData, out string errorMessage)
        {
            try
            {
                if (!Check.LanguageParameterPresentAndValid(args.Language, out errorMessage))
                    return false;

                SEIDWorkingMode cleanWorkingMode;
                if (!Check.WorkingModeParameterPresentAndValid(args.WorkingMode, out cleanWorkingMode, out errorMessage))
                    return false;

                // The working mode stored at the end comes from this result, not straight from the
                // argument.
                ClientConfigurationArguments.CheckAuthenticationParametersResult checkAuthenticationResult =
                    ClientConfigurationArguments.CheckUserAndCredentialsParameters(
                        cleanWorkingMode, args.User, args.Password, args.Token);
                if (!checkAuthenticationResult.Success)
                {
                    errorMessage = checkAuthenticationResult.ErrorMessage;
                    return false;
                }

                PlasticServer plasticServer;
                // The server may be a full server string or a host completed by the separate port.
                if (!Check.ServerParameterPresentAndValid(args.Server, args.Port, out plasticServer, out errorMessage))
                    return false;

                // Note that we ignore "port" for the --cacheserver key; we only allow PlasticSCM 2.0 strings.
                PlasticServer cacheServer;
                string dummyError;
                // With an empty port, a cache server that needs one fails, and any failure just
                // leaves it invalid.
                if (!Check.ServerParameterPresentAndValid(args.CacheServer, string.Empty, out cacheServer, out dummyError))
                    cacheServer = PlasticServer.Invalid; // Cache server is not mandatory.

                clientConfigData.Language = args.Language;
                clientConfigData.WorkingMode = checkAuthenticationResult.WorkingMode.ToString();
                // A given token selects the token-based security string; otherwise the user and
                // password are used.
                clientConfigData.SecurityConfig = string.IsNullOrEmpty(args.Token) ?
                    UserInfo.GetSecurityConfigStr(checkAuthenticationResult.WorkingMode, args.User, args.Password) :
                    UserInfo.GetSecurityConfigStrUsingToken(checkAuthenticationResult.WorkingMode, args.User, args.Token);
                clientConfigData.WorkspaceServer = plasticServer.OriginalUrl;
                // Without a valid cache server, the CacheServer value already in the loaded config
                // is kept.
                if (cacheServer != PlasticServer.Invalid)
                    clientConfigData.CacheServer = cacheServer.OriginalUrl;

                return true;
            }
            catch
            {
                errorMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CouldntParseArguments);
                return false;
            }
        }

        static void SaveAccessTokenIfNecessary(SEIDWorkingMode workingMode, string server, string user, string token)
        {
            // Tokens are saved only for the Unity, LDAP and two email working modes, and only when
            // a token was given. The user name is passed both as the user and as the last
            // argument.
            if (workingMode != SEIDWorkingMode.UnityMode &&
                workingMode != SEIDWorkingMode.LDAPWorkingMode &&
                workingMode != SEIDWorkingMode.EmailWorkingMode &&
                workingMode != SEIDWorkingMode.EmailWorkingModeAndroid)
                return;

            if (string.IsNullOrEmpty(token))
                return;

            CmConnection.Get().SaveAccessToken(server, user, token, user);
        }

        static class Check
        {
            /// <summary>
            /// Compares the language with the culture ID of every available culture, ignoring case,
            /// so 'EN' matches an ID of 'en'.
            /// </summary>
            internal static bool LanguageParameterPresentAndValid(string language, out string errorMessage)
            {
                if (!ParameterPresent("language", language, out errorMessage))
                    return false;

                foreach (string strLanguage in Localization.GetAvailableCultures())
                {
                    if (Localization.GetCultureId(strLanguage).ToLower().Equals(language.ToLower()))
                        return true;
                }

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.LanguageParamIsInvalid, language);
                return false;
            }

            internal static bool WorkingModeParameterPresentAndValid(
                string workingMode,
                out SEIDWorkingMode cleanWorkingMode,
                out string errorMessage)
            {
                // Given a value up front because out parameters must be assigned before the early
                // returns.
                cleanWorkingMode = SEIDWorkingMode.LocalWorkingMode;

                if (!ParameterPresent("workingmode", workingMode, out errorMessage))
                    return false;

                if (EnumNet35.TryParse(workingMode, true, out cleanWorkingMode))
                    return true;

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.WorkingModeParamIsInvalid, workingMode);
                return false;
            }

            internal static bool ServerParameterPresentAndValid(
                string server, string port, out PlasticServer plasticServer, out string errorMessage)
            {
                plasticServer = PlasticServer.Invalid;

                if (!ParameterPresent("server", server, out errorMessage))
                    return false;

                // Parse using PlasticSCM 2.0 syntax.
                BuildPlasticServer buildPlasticServer = CmConnection.Get().GetBuildPlasticServer();
                // The server string is tried alone first. Only if that fails is a port required
                // and the two joined, so 'host' and '8087' become 'host:8087'.
                plasticServer = buildPlasticServer.FromString(server);

                // If failed to parse, attempt using cloudedition syntax.
                if (plasticServer == PlasticServer.Invalid)
                {
                    if (!ParameterPresent("port", port, out errorMessage))
                        return false;

                    plasticServer = buildPlasticServer.FromString(server + ":" + port);
                }

                if (plasticServer != PlasticServer.Invalid)
                    return true;

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ServerParamIsInvalid);
                return false;
            }

            /// <summary>
            /// A null or empty value fails with the ParameterIsMandatory message naming the
            /// parameter.
            /// </summary>
            static bool ParameterPresent(string parameterName, string parameterValue, out string errorMessage)
            {
                if (!String.IsNullOrEmpty(parameterValue))
                {
                    errorMessage = string.Empty;
                    return true;
                }

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ParameterIsMandatory, parameterName);
                return false;
            }
        }
    }
}
