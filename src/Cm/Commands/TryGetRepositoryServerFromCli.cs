/*
 * Asks at the console for the repository server until one is accepted, offering a suggested server
 * when one is known. An answer must form a valid server string, and the server must report its
 * security working mode. On either failure the user may try again, and declining returns false.
 */
using System;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticPipe;

namespace Codice.Client.Cm.Commands
{
    internal static class TryGetRepositoryServerFromCli
    {
        public static bool TryGet(
            ICmdNotifier notifier,
            PlasticServer suggestedServer,
            IConsoleReader consoleReader,
            IUnityOrgResolver unityOrgResolver,
            out PlasticServer plasticServer,
            out SEIDWorkingMode seidWorkingMode)
        {
            // Defaults so the out values are set on every return path.
            plasticServer = PlasticServer.Invalid;
            seidWorkingMode = SEIDWorkingMode.NameWorkingMode;

            for (; ; )
            {
                // The prompt text and the second argument both depend on whether a suggested
                // server exists.
                string answer = ConfigureHelper.GetValue(suggestedServer == PlasticServer.Invalid ?
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.EnterServerPathHelp) :
                        BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.EnterServerWithSuggestedPath,
                                ResolveServer.ToDisplayString(suggestedServer.OriginalUrl)),
                    suggestedServer != PlasticServer.Invalid, false, consoleReader);

                // Trimming makes a blank answer count as empty, which selects the suggested
                // server. Any other answer goes through ResolveServer.FromUserInput.
                answer = answer.Trim();

                string serverName = string.IsNullOrEmpty(answer) ?
                    suggestedServer.OriginalUrl : ResolveServer.FromUserInput(answer, unityOrgResolver);

                if (!CmConnection.Get().IsValidServer(serverName))
                {
                    string invalidServerError = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.InvalidServerString, answer);
                    string tryAnotherServer = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ConfigureTryAnotherServer);

                    notifier.NotifyError(invalidServerError);

                    if (ConfigureHelper.GetYesOrNoAnswer(tryAnotherServer, true, consoleReader))
                        continue;

                    return false;
                }

                plasticServer = CmConnection.Get().GetBuildPlasticServer().FromString(serverName);

                // Querying the working mode also tests that the server answers; a failure is
                // reported with DestinationIsNotAPlasticServer.
                if (TryGetSEIDWorkingMode(plasticServer, out seidWorkingMode))
                    break;

                string notConnectedServerError = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DestinationIsNotAPlasticServer, answer);
                string tryAnotherServer2 = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ConfigureTryAnotherServer);

                notifier.NotifyError(notConnectedServerError);

                if (!ConfigureHelper.GetYesOrNoAnswer(tryAnotherServer2, true, consoleReader))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception from the query returns false with NameWorkingMode as the out value.
        /// </summary>
        static bool TryGetSEIDWorkingMode(PlasticServer plasticServer, out SEIDWorkingMode workingMode)
        {
            try
            {
                workingMode = CmConnection.Get().GetServerSecurityWorkingMode(
                    plasticServer.OriginalUrl);
                return true;
            }
            catch
            {
                workingMode = SEIDWorkingMode.NameWorkingMode;
                return false;
            }
        }
    }
}
