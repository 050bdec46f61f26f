/*
 * Creates or updates a server profile, either from command-line options or by asking the user for
 * the server and credentials. Execute takes the options path as soon as any of --server,
 * --username, --workingmode, --password or --token is present, and the interactive path otherwise.
 * Both end in CreateProfileFromInformation. It builds a security config string, then adds or edits
 * the profile keyed by server through the ProfileManager from CmConnection, and for token-based
 * working modes also saves an access token. Only modes in SupportedWorkingModes produce a profile.
 */
using System;

using Codice.CM.ConfigureHelper;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.CM.Common;
using PlasticPipe;

namespace Codice.Client.Cm.Commands
{
    internal class ProfileCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            if (!CheckCommandOptions.Check(cla, null, out string notSupportedOption))
            {
                notifier.NotifyError(notSupportedOption);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Presence is tested against null, so an option given with an empty value still
            // selects the options path, where AnyMissing then rejects it with usage.
            if (!NonePresent(cla, "--server", "--username", "--workingmode", "--password", "--token"))
                return CreateProfileFromOptions(notifier, cla, UnityOrgResolver);

            return CreateProfileInteractive(
                notifier, GetConsoleReader(), UnityOrgResolver);
        }

        static int CreateProfileInteractive(
            ICmdNotifier notifier,
            IConsoleReader consoleReader,
            IUnityOrgResolver unityOrgResolver)
        {
            // The server and working mode come from the console; failure exits with 1 before any
            // credentials are asked for.
            if (!TryGetRepositoryServerFromCli.TryGet(
                    notifier,
                    PlasticServer.Invalid,
                    consoleReader,
                    unityOrgResolver,
                    out PlasticServer plasticServer,
                    out SEIDWorkingMode workingMode))
                return 1;

            return DoCreateProfileInteractive(
                notifier, plasticServer, workingMode, consoleReader);
        }

        static int DoCreateProfileInteractive(
            ICmdNotifier notifier,
            PlasticServer plasticServer,
            SEIDWorkingMode workingMode,
            IConsoleReader consoleReader)
        {
            string userName;
            string password;
            Credentials cred;

            // Retries until credentials are obtained; each CmException is shown and the user is
            // asked whether to try again, and a no answer exits with 1.
            while (true)
            {
                try
                {
                    cred = AskCredentialsToUser.GetCredentials(
                        PlasticMethodExceptionHandling.GetCredentialsHandler(),
                        plasticServer,
                        workingMode,
                        AskCredentialsToUser.Reason.None,
                        CmConnection.Get(),
                        out userName,
                        out password);
                    break;
                }
                catch (CmException ex)
                {
                    notifier.NotifyError(ex.Message);

                    if (!ConfigureHelper.GetYesOrNoAnswer(
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.REPEAT_ACCESS_CREDENTIALS),
                            true, consoleReader))
                        return 1;
                }
            }

            // A mode outside SupportedWorkingModes ends with exit code 0 and writes no profile,
            // e.g. WebApiUnity returned by the credentials prompt.
            if (!IsAny(cred.Mode, SupportedWorkingModes))
                return 0;

            // For the four token-based modes the stored secret is cred.User.Password from the
            // credentials result; other modes, e.g. LDAPWorkingMode, use the password out value
            // from the prompt.
            string passwordOrToken = cred.Mode == SEIDWorkingMode.WebApi ||
                    cred.Mode == SEIDWorkingMode.WebApiLocal ||
                    cred.Mode == SEIDWorkingMode.WebApiUnity ||
                    cred.Mode == SEIDWorkingMode.CloudEdition ?
                        cred.User.Password :
                        password;

            // The server is stored by its OriginalUrl, and cred.User.Data is passed as the data
            // saved with any access token.
            CreateProfileFromInformation(
                notifier,
                plasticServer.OriginalUrl,
                userName,
                cred.User.Data,
                passwordOrToken,
                cred.Mode);

            return 0;
        }

        int CreateProfileFromOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver)
        {
            // The options path needs non-empty server, username and working mode, plus exactly one
            // of password and token, checked below.
            if (AnyMissing(cla, "--server", "--username", "--workingmode"))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The raw option goes through ResolveServer.FromUserInput first, so the validated and
            // stored server is the resolved form.
            string server = ResolveServer.FromUserInput(cla["--server"], unityOrgResolver);

            if (!CmConnection.Get().IsValidServer(server))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.InvalidServer, server));
                return 1;
            }

            // Equal emptiness means both or neither were given; e.g. passing --password and
            // --token together fails with CreateProfilePasswordOrToken, as does passing neither.
            if (string.IsNullOrEmpty(cla["--password"]) ==
                string.IsNullOrEmpty(cla["--token"]))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CreateProfilePasswordOrToken));
                return 1;
            }

            // Enum.Parse without ignoreCase is case-sensitive: "LDAPWorkingMode" parses and
            // "ldapworkingmode" fails. A numeric string parses even for an undefined value, which
            // the IsAny check below then rejects.
            if (!TryParseWorkingMode(cla["--workingmode"], out SEIDWorkingMode mode))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CreateProfileInvalidWorkingMode,
                    cla["--workingmode"]));
                return 1;
            }

            if (!IsAny(mode, SupportedWorkingModes))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CreateProfileNotSupportedWorkingMode, mode));
                return 1;
            }

            // Exactly one of the two is non-empty at this point, so whichever was given becomes
            // the secret.
            string passwordOrToken = string.IsNullOrEmpty(cla["--password"])
                ? cla["--token"] : cla["--password"];

            // The user name doubles as the SEID data here, where the interactive path passes
            // cred.User.Data instead.
            CreateProfileFromInformation(notifier,
                server,
                cla["--username"],
                cla["--username"],
                passwordOrToken,
                mode);

            return 0;
        }

        static void CreateProfileFromInformation(
            ICmdNotifier notifier,
            string server,
            string username,
            string seidData,
            string passwordOrToken,
            SEIDWorkingMode workingMode)
        {
            ProfileManager profileManager = CmConnection.Get().GetProfileManager();

            string securityconfig = UserInfo.GetSecurityConfigStr(workingMode, username, passwordOrToken);

            // An existing profile for the same server keeps its Name and ConnectionType and takes
            // the new working mode and security config; otherwise ProfileManager.CreateProfile
            // builds a new one. Either is then written through AddOrEditProfileByServer.
            ServerProfile prevProfile = profileManager.GetProfileForServer(server);
            ServerProfile profile = prevProfile == null
                ? ProfileManager.CreateProfile(server, workingMode, securityconfig)
                : new ServerProfile(prevProfile.Name, server,
                    workingMode.ToString(), securityconfig, prevProfile.ConnectionType);

            profileManager.AddOrEditProfileByServer(profile);

            // Only these four modes save an access token; among the supported modes,
            // LDAPWorkingMode gets the profile alone.
            if (workingMode == SEIDWorkingMode.WebApi ||
                workingMode == SEIDWorkingMode.WebApiLocal ||
                workingMode == SEIDWorkingMode.WebApiUnity ||
                workingMode == SEIDWorkingMode.CloudEdition)
            {
                CmConnection.Get().SaveAccessToken(server, username, passwordOrToken, seidData);
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CreateProfileConfirmation, profile.Name));
        }

        /// <summary>
        /// Returns false at the first option with a non-null value; an empty option list returns
        /// true.
        /// </summary>
        static bool NonePresent(CommandLineArguments cla, params string[] options)
        {
            foreach (string option in options)
            {
                if (cla[option] == null)
                    continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats an empty value like an absent one, unlike NonePresent, which only looks for null.
        /// </summary>
        static bool AnyMissing(CommandLineArguments cla, params string[] options)
        {
            foreach (string option in options)
            {
                if (string.IsNullOrEmpty(cla[option]))
                    return true;
            }

            return false;
        }

        static bool IsAny(SEIDWorkingMode workingMode, params SEIDWorkingMode[] targetWorkingModes)
        {
            foreach (SEIDWorkingMode mode in targetWorkingModes)
            {
                if (workingMode == mode)
                    return true;
            }

            return false;
        }

        static bool TryParseWorkingMode(string arg, out SEIDWorkingMode result)
        {
            // Enum.Parse throws on a null, empty or unknown value; the catch turns any of these
            // into UNASSIGNED and false.
            try
            {
                result = (SEIDWorkingMode)Enum.Parse(
                    typeof(SEIDWorkingMode), arg);
                return true;
            }
            catch
            {
                result = SEIDWorkingMode.UNASSIGNED;
                return false;
            }
        }

        /// <summary>
        /// WebApiUnity is not listed, so the options path rejects it and the interactive path ends
        /// without writing a profile.
        /// </summary>
        static readonly SEIDWorkingMode[] SupportedWorkingModes = {
            SEIDWorkingMode.LDAPWorkingMode,
            SEIDWorkingMode.CloudEdition,
            SEIDWorkingMode.WebApi,
            SEIDWorkingMode.WebApiLocal
        };
    }
}
