/*
 * Runs the configure-client command. It loads the client config data named by --clientconf, builds
 * ConfigureClientArgs, then prepares the connection with its tokens, cloud regions and Unity orgs
 * config files. Only after that does it hand off to the argument-driven path when any core option
 * was given, or to the interactive console path otherwise. Every failure is reported through the
 * notifier and returns exit code 1.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    internal class ConfigureClientCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CONFIGURECLIENT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CONFIGURECLIENT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CONFIGURECLIENT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            ClientConfigData configurationData = GetClientConfigDataFromPath.GetForConfiguration(
                cla["--clientconf"]);

            ConfigureClientArgs configureClientArgs =
                ConfigureClientArgs.BuildFromCla(cla, UnityOrgResolver);

            string errorMessage;
            // Both configure paths call CmConnection.Get(), so the connection is initialized with
            // the config files first; if that fails nothing is configured.
            if (!TryInitializeCmConnectionWithConfigFiles(
                    configureClientArgs.TokensConfFilePath,
                    configureClientArgs.CloudRegionsConfFilePath,
                    configureClientArgs.UnityOrgsConfigFilePath,
                    out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // A single core option such as --language is enough to select the non-interactive
            // path, which then requires language, working mode and server.
            if (!configureClientArgs.IsInteractiveConfiguration)
            {
                return ConfigureClientFromArguments.Configure(
                    notifier,
                    configureClientArgs,
                    configurationData);
            }

            return ConfigureClientInteractive.Configure(
                notifier,
                GetConsoleReader(),
                configureClientArgs,
                configurationData,
                UnityOrgResolver);
        }

        static bool TryInitializeCmConnectionWithConfigFiles(
            string tokensConfFilePath,
            string cloudRegionsConfFilePath,
            string unityOrgsConfigFilePath,
            out string errorMessage)
        {
            // Each path goes through GetConfigFilePathWithFallback together with its default file
            // name before its folder is created.
            tokensConfFilePath = ConfigFileLocation.GetConfigFilePathWithFallback(tokensConfFilePath, "tokens.conf");
            cloudRegionsConfFilePath = ConfigFileLocation.GetConfigFilePathWithFallback(cloudRegionsConfFilePath, "cloudregions.conf");
            unityOrgsConfigFilePath = ConfigFileLocation.GetConfigFilePathWithFallback(unityOrgsConfigFilePath, "unityorgs.conf");

            // Checks stop at the first folder that cannot be created, leaving CmConnection
            // uninitialized.
            if (!TryCreateParentDirectory(tokensConfFilePath, out errorMessage))
                return false;

            if (!TryCreateParentDirectory(cloudRegionsConfFilePath, out errorMessage))
                return false;

            if (!TryCreateParentDirectory(unityOrgsConfigFilePath, out errorMessage))
                return false;

            CmConnection.InitializeWithConfigFiles(
                tokensConfFilePath, cloudRegionsConfFilePath, unityOrgsConfigFilePath);
            return true;
        }

        static bool TryCreateParentDirectory(string filePath, out string errorMessage)
        {
            // Starts as empty so the error message has a value even if GetDirectoryName itself
            // throws. A bare file name gives an empty directory, which CreateDirectory rejects, so
            // that case also ends up as an error here. An existing folder is left as is.
            var parentDir = string.Empty;
            try
            {
                parentDir = Path.GetDirectoryName(filePath);
                System.IO.Directory.CreateDirectory(parentDir);
                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = BaseCommandsLocalization.
                   GetString(BaseCommandsLocalization.Name.ErrorCreatingResource, parentDir, ex.Message);
                return false;
            }
        }
    }
}
