/*
 * Loads the client config data that configure-client will edit. A missing file yields default data
 * with ClientConfig pointed at the target path, and an unreadable file is moved to a backup before
 * the load is retried. Afterwards, merge tools, diff tools and extensions are copied from the
 * current ClientConfig.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    internal static class GetClientConfigDataFromPath
    {
        internal static ClientConfigData GetForConfiguration(string path)
        {
            var result = Get(path);

            PreserveConfiguredToolsAndExtensions(result);
            return result;
        }

        static ClientConfigData Get(string path)
        {
            path = ConfigFileLocation.GetConfigFilePathWithFallback(path, "client.conf");

            if (!File.Exists(path))
            {
                ClientConfigData result = GetDefaultClientConfigData();
                ClientConfig.InitAndSetPathForConfigureClient(result, path);
                return result;
            }

            try
            {
                ClientConfig.Init(path);
                return ClientConfig.Get().GetClientConfigData();
            }
            catch
            {
                // After the move the path no longer exists, so the retry takes the missing-file
                // branch and does not recurse again. If the move fails, the original exception is
                // rethrown.
                if (TryBackupMalformedClientConfigFile(path))
                    return Get(path);

                throw;
            }
        }

        static bool TryBackupMalformedClientConfigFile(string path)
        {
            try
            {
                File.Move(path, GetNextBackupPath(path));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries 'client.conf.old' first, then 'client.conf.old0', 'client.conf.old1' and so on,
        /// returning the first name not taken.
        /// </summary>
        static string GetNextBackupPath(string path)
        {
            var newPath = path + ".old";
            if (!File.Exists(newPath))
                return newPath;

            var suffix = ".old{0}";
            var counter = 0;
            while (true)
            {
                var counterNewPath = path + string.Format(suffix, counter);

                if (!File.Exists(counterNewPath))
                    return counterNewPath;

                counter++;
            }
        }

        static ClientConfigData GetDefaultClientConfigData()
        {
            // Uses the currently loaded config when it is valid, else an empty one.
            if (!ClientConfig.IsValid())
                return new ClientConfigData();

            return ClientConfig.Get().GetClientConfigData();
        }

        static void PreserveConfiguredToolsAndExtensions(ClientConfigData newConfigData)
        {
            // Failures are ignored, leaving whatever values the loaded data already had.
            try
            {
                newConfigData.MergeTools = ClientConfig.Get().GetClientConfigData().MergeTools;
                newConfigData.DiffTools = ClientConfig.Get().GetClientConfigData().DiffTools;
                newConfigData.Extensions = ClientConfig.Get().GetClientConfigData().Extensions;
            }
            catch (Exception)
            {
                //Ignore this. It could happen this is the first client configuration and
                //there is no config data.
            }
        }
    }
}
