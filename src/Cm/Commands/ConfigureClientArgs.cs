/*
 * Gathers the configure-client options from parsed command-line arguments into read-only
 * properties. BuildFromCla takes the first non-empty value among each option's aliases and passes
 * a given server through ResolveServer.FromUserInput. IsInteractiveConfiguration then tells the
 * caller whether any core setting came from the command line.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ConfigureClientArgs
    {
        public bool IsInteractiveConfiguration
        {
            get
            {
                // The three config-file path options are not checked, so a call with only
                // --tokensconf still counts as interactive.
                return
                    string.IsNullOrEmpty(Language) &&
                    string.IsNullOrEmpty(WorkingMode) &&
                    string.IsNullOrEmpty(User) &&
                    string.IsNullOrEmpty(Password) &&
                    string.IsNullOrEmpty(Token) &&
                    string.IsNullOrEmpty(Server) &&
                    string.IsNullOrEmpty(Port) &&
                    string.IsNullOrEmpty(CacheServer);
            }
        }

        public string Language { get; private set; }
        public string WorkingMode { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string Token { get; private set; }
        public string Server { get; private set; }
        public string CacheServer { get; private set; }
        public string Port { get; private set; }
        public string TokensConfFilePath { get; private set; }
        public string CloudRegionsConfFilePath { get; private set; }
        public string UnityOrgsConfigFilePath { get; private set; }

        public static ConfigureClientArgs BuildFromCla(CommandLineArguments cla, IUnityOrgResolver unityOrgResolver)
        {
            ConfigureClientArgs result = new ConfigureClientArgs();

            result.Language = cla["--language"];
            result.WorkingMode = cla["--workingmode"];
            // Alias order sets precedence: with both --user and --LDAPuser given, --user wins.
            result.User = FirstNotNullOrEmpty(
                cla["--user"], cla["--username"], cla["--LDAPuser"]);
            result.Password = FirstNotNullOrEmpty(
                cla["--password"], cla["--LDAPpassword"]);
            result.Token = cla["--token"];
            result.Server = FirstNotNullOrEmpty(
                cla["--server"], cla["--plasticserver"]);
            // Resolution runs only for a non-empty server, so an absent server stays null or
            // empty.
            if (!string.IsNullOrEmpty(result.Server))
                result.Server = ResolveServer.FromUserInput(result.Server, unityOrgResolver);

            result.Port = FirstNotNullOrEmpty(
                cla["--port"], cla["--plasticserverport"]);
            result.CacheServer = FirstNotNullOrEmpty(
                cla["--cacheserver"], cla["--proxyserver"]);
            result.TokensConfFilePath = cla["--tokensconf"];
            result.CloudRegionsConfFilePath = cla["--cloudregionsconf"];
            result.UnityOrgsConfigFilePath = cla["--unityorgsconf"];

            return result;
        }

        /// <summary>
        /// Returns the first non-empty argument. When all are empty it returns args[0], so ("",
        /// null) gives "" rather than null. An empty array would make args[0] throw, but every call
        /// here passes at least two values.
        /// </summary>
        static string FirstNotNullOrEmpty(params string[] args)
        {
            foreach (string arg in args)
            {
                if (!string.IsNullOrEmpty(arg))
                    return arg;
            }

            return args[0];
        }
    }
}
