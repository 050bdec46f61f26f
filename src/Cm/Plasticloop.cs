/*
 * Implements the console side of client interaction: certificate trust prompts, the entry that
 * maps command names to a command, localized string lookup, and credential collection. Certificate
 * prompts print localized details, then loop reading a one-letter answer through an optional
 * injected printer and reader, or through System.Console. For user/password modes, credentials are
 * typed at the console. SSO modes fetch the auth providers on a background worker, let the user
 * pick one, and run an OAuth sign-in whose URL is printed. Both background steps report through
 * notify objects whose volatile flags the calling thread polls every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PlasticPipe.Certificates;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.Connection;
using Codice.Utils;


namespace Codice.Client.Cm
{
    /// <summary>
    /// Answers channel certificate questions interactively: a new or changed certificate yields
    /// Accept, Reject or Cancel, and a hostname mismatch yields true or false.
    /// </summary>
    public class CertificateUiImpl : IChannelCertificateUI
    {
        /// <summary>
        /// Optional; until it is set, output goes straight to System.Console.
        /// </summary>
        public void SetConsolePrinter(IConsolePrinter printer)
        {
            mConsolePrinter = printer;
        }

        /// <summary>
        /// Optional; until it is set, input is read from System.Console.
        /// </summary>
        public void SetConsoleReader(IConsoleReader reader)
        {
            mConsoleReader = reader;
        }

        public CertOperationResult AcceptNewServerCertificate(PlasticCertInfo serverCertificate)
        {
            return GetUserResponse(
                CmLocalization.Name.CmNewCertificatePrompt,
                CmLocalization.Name.CmNewCertificate,
                serverCertificate);
        }

        public CertOperationResult AcceptChangedServerCertificate(PlasticCertInfo serverCertificate)
        {
            return GetUserResponse(
                CmLocalization.Name.CmExistingCertificateChangedPrompt,
                CmLocalization.Name.CmExistingCertificateChanged,
                serverCertificate);
        }

        /// <summary>
        /// Prints the hostname the certificate names and the server that was contacted. Returns
        /// true only for a reply whose first letter is y; n, or an empty line (returned as ' '),
        /// gives false.
        /// </summary>
        public bool AcceptInvalidHostname(string certHostname, string serverHostname)
        {
            string certInfo = string.Format(
                CmLocalization.GetString(CmLocalization.Name.CmInvalidCertificateHostname),
                certHostname,
                serverHostname);
            string prompt = CmLocalization.GetString(
                CmLocalization.Name.CmInvalidCertificateHostnamePrompt);

            WriteLine(certInfo);
            return (GetUserResponse(prompt, 'y', 'n') == 'y');
        }

        private void WriteLine(string msg)
        {
            if (mConsolePrinter == null)
            {
                Console.WriteLine(msg);
                return;
            }

            mConsolePrinter.WriteLine(msg);
        }

        private void Write(string msg)
        {
            if (mConsolePrinter == null)
            {
                Console.Write(msg);
                return;
            }

            mConsolePrinter.Write(msg);
        }

        private string ReadLine()
        {
            if (mConsoleReader == null)
                return Console.ReadLine();

            return mConsoleReader.ReadLine();
        }

        /// <summary>
        /// Fills the localized template with six certificate fields in a fixed order (subject,
        /// issuer, format, expiration, key algorithm, hash), so the template's placeholders {0} to
        /// {5} must follow that order.
        /// </summary>
        CertOperationResult GetUserResponse(
            CmLocalization.Name promptKey,
            CmLocalization.Name textKey,
            PlasticCertInfo serverCertificate)
        {
            string certInfo = string.Format(
                CmLocalization.GetString(textKey),
                serverCertificate.Subject,
                serverCertificate.Issuer,
                serverCertificate.Format,
                serverCertificate.ExpirationDateString,
                serverCertificate.KeyAlgorithm,
                serverCertificate.CertHashString);
            string prompt = CmLocalization.GetString(
                promptKey);

            WriteLine(certInfo);
            // Example: typing "No" is lowercased to "n" and gives Reject, while pressing Enter on
            // an empty line returns ' ', which falls to the default branch and gives Cancel.
            char response = GetUserResponse(prompt, 'y', 'n', 'c');

            switch (response)
            {
                case 'y':
                    return CertOperationResult.Accept;
                case 'n':
                    return CertOperationResult.Reject;
                default:
                    return CertOperationResult.Cancel;
            }
        }

        /// <summary>
        /// Only the first character of the lowercased input counts, so "yes" and "y" both match
        /// 'y'. An unrecognised first character prints an error and prompts again. Null or empty
        /// input ends the loop with a space, which matches no option.
        /// </summary>
        char GetUserResponse(string prompt, params char[] validOptions)
        {
            while (true)
            {
                Write(prompt);

                string input = ReadLine();

                if (string.IsNullOrEmpty(input))
                    return ' ';

                char inputChar = input.ToLower()[0];
                foreach (char c in validOptions)
                {
                    if (c == inputChar)
                        return c;
                }

                WriteLine(CmLocalization.GetString(
                              CmLocalization.Name.CmInvalidCertuiResponse));
            }
        }

        IConsolePrinter mConsolePrinter;
        IConsoleReader mConsoleReader;
    }

    /// <summary>
    /// Pairs a command with the names it can be invoked by; new entries are visible and Essential
    /// unless the setters change them.
    /// </summary>
    public class CommandWithName
    {
        public string ShortCommandName { get { return mShortCommandName; } }
        public string LongCommandName { get { return mLongCommandName; } }
        public ICommand Command { get { return mCommand; } }

        public bool IsVisible
        {
            get { return mbVisible; }
            set { mbVisible = value; }
        }

        public CommandType CommandType
        {
            get { return mCommandType; }
            set { mCommandType = value; }
        }

        string mShortCommandName = string.Empty;
        string mLongCommandName = string.Empty;
        bool mbVisible = true;
        CommandType mCommandType = CommandType.Essential;

        /// <summary>
        /// Leaves the short name empty, so RegisterCommand adds only the long name.
        /// </summary>
        public CommandWithName(string longCommandName, ICommand command)
        {
            mShortCommandName = string.Empty;
            mLongCommandName = longCommandName;
            mCommand = command;
        }

        public CommandWithName(string shortCommandName,
                               string longCommandName,
                               ICommand command)
        {
            mShortCommandName = shortCommandName;
            mLongCommandName = longCommandName;
            mCommand = command;
        }

        public CommandWithName(string shortCommandName,
                               string longCommandName,
                               string[] alternativeCommandNames,
                               ICommand command)
        {
            mShortCommandName = shortCommandName;
            mLongCommandName = longCommandName;
            mAlternativeCommandNames = alternativeCommandNames;
            mCommand = command;
        }

        /// <summary>
        /// Adds one key per non-empty name, each pointing at this entry. Dictionary.Add throws
        /// ArgumentException if a name is already a key, so names must be unique across all
        /// registered commands. A throw partway through leaves this command's earlier names already
        /// added.
        /// </summary>
        public void RegisterCommand(ref Dictionary<string, CommandWithName> commands)
        {
            if (ShortCommandName != string.Empty)
                commands.Add(ShortCommandName, this);

            if (LongCommandName != string.Empty)
                commands.Add(LongCommandName, this);

            if (mAlternativeCommandNames == null)
                return;

            foreach (string commandName in mAlternativeCommandNames)
                commands.Add(commandName, this);
        }

        string[] mAlternativeCommandNames;
        ICommand mCommand;
    }

    /// <summary>
    /// Looks up translated strings in the "cm" localization file for the current language.
    /// </summary>
    public class CmLocalization
    {
        [System.Reflection.ObfuscationAttribute(Exclude = true)]
        public enum Name
        {
            CmExistingCertificateChanged,
            CmExistingCertificateChangedPrompt,
            CmInvalidCertificateHostname,
            CmInvalidCertificateHostnamePrompt,
            CmInvalidCertuiResponse,
            CmNewCertificate,
            CmNewCertificatePrompt,
            CmdListCommandsAdditionalHeader,
            CmdListCommandsAdministrativeHeader,
            CmdListCommandsAutomationHeader,
            CmdListCommandsCommandTypes,
            CmdListCommandsEnd,
            CmdListCommandsEssentialHeader,
            CmdListCommandsSecurityHeader,
            Description,
            EnterPassword,
            EnterUser,
            EnterUserCredentials,
            LongName,
            MsgCommandnotfound,
            MsgError,
            MsgNocommands,
            ShortName,
            WkUpgradeFinished,
            WkUpgradeStarted,
            SelectSignInProvider,
            SelectYourProviderToSignin,
            OpenThisUrlInYourBrowser,
        }

        /// <summary>
        /// Clears the cached translator so the next lookup loads the file for the new language;
        /// lookups before any call use a null language.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
            mTranslator = null;
        }

        /// <summary>
        /// The translated text serves as the format string, e.g. EnterUserCredentials with the
        /// server's display name in {0}.
        /// </summary>
        public static string GetString(Name name, params object[] args)
        {
            return string.Format(
                GetString(name),
                args);
        }

        /// <summary>
        /// When the translation is missing or empty, the enum member name is returned instead, e.g.
        /// "EnterPassword", so the result is never empty.
        /// </summary>
        public static string GetString(Name name)
        {
            string translation = GetTranslation(name);
            if (!string.IsNullOrEmpty(translation))
                return translation;

            return name.ToString();
        }

        static string GetTranslation(Name name)
        {
            return GetTranslator(
                "cm", mLanguage).Translate(name);
        }

        /// <summary>
        /// Builds the translator once and reuses it; fileName and culture only matter on the first
        /// build after SetLanguage.
        /// </summary>
        static LocalizationTranslator<Name> GetTranslator(string fileName, string culture)
        {
            if (mTranslator == null)
                mTranslator = LocalizationTranslator<Name>.BuildFromLocalizationFile(
                    fileName, culture);

            return mTranslator;
        }

        static string mLanguage = null;
        static LocalizationTranslator<Name> mTranslator = null;
    }

    /// <summary>
    /// Collects credentials on the console, choosing by working mode between browser-based sign-in
    /// and a typed user name and password.
    /// </summary>
    internal sealed class CommandLineCredentialsUI : AskCredentialsToUser.IGui
    {
        AskCredentialsToUser.DialogData AskCredentialsToUser.IGui.
            AskUserForCredentials(string server, SEIDWorkingMode seidWorkingMode)
        {
            // The two SSO SEID modes and cloud OIDC use the browser flow with a fresh web REST
            // client; every other mode asks for a user name and password.
            switch (seidWorkingMode)
            {
                case SEIDWorkingMode.CLOUD_SSO_SEID:
                case SEIDWorkingMode.ON_PREMISE_SSO_SEID:
                case SEIDWorkingMode.CLOUD_SSO_OIDC:
                {
                    return AskForBrowserBasedAuthCredentials(
                        server,
                        seidWorkingMode,
                        new PlasticWebRestApi());
                }
                default:
                    return AskForUserPasswordCredentials(server, seidWorkingMode);
            }
        }

        static AskCredentialsToUser.DialogData AskForUserPasswordCredentials(
            string server,
            SEIDWorkingMode seidWorkingMode)
        {
            Console.WriteLine(
                CmLocalization.GetString(CmLocalization.Name.EnterUserCredentials,
                    ResolveServer.ToDisplayString(server)));

            Console.Write(
                CmLocalization.GetString(CmLocalization.Name.EnterUser));
            string username = Console.ReadLine();

            Console.Write(
                CmLocalization.GetString(CmLocalization.Name.EnterPassword));
            string password = Utils.ConsoleUtils.ReadPassword();

            // Always reports Success; empty user name or password input is passed through as it
            // was typed.
            return AskCredentialsToUser.DialogData.Success(
                new Credentials(new SEID(username, false, password), seidWorkingMode));
        }

        static AskCredentialsToUser.DialogData AskForBrowserBasedAuthCredentials(
            string cloudServer, 
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi = null)
        {
            return BrowserBasedAuthCredentials.AskForAuth(cloudServer, workingMode, restApi);
        }

        static class BrowserBasedAuthCredentials
        {
            internal static AskCredentialsToUser.DialogData AskForAuth(
                string cloudServer, SEIDWorkingMode workingMode,
                IPlasticWebRestApi restApi = null)
            {
                GetAuthProvidersNotify notify = new GetAuthProvidersNotify();
                ProgressControls progressControls = new ProgressControls();
                // Installs the console timer builder so the thread waiters started below get their
                // ticks from ConsoleTimer.
                ThreadWaiterBuilder.Initialize(new ConsoleTimerBuilder());

                // The same GUID goes to the provider lookup and to GetCredentialsFromState, so
                // both calls share one sign-in state.
                Guid stateGuid = Guid.NewGuid();

                Codice.Client.Common.Authentication.RunGetAuthProviders.RunInThreadWaiter(
                    cloudServer,
                    Codice.Client.Common.Authentication.GetAuthProviders.Build(
                        cloudServer, 
                        stateGuid, 
                        workingMode,
                        restApi,
                        new Codice.Client.Common.Authentication.GetAuthProviders.GetOnPremSignInInfo()), 
                    progressControls, 
                    notify);

                // Blocks the calling thread, polling every 100 ms, until the Success or Error
                // callback sets the finished flag; there is no timeout.
                while (!notify.Finished())
                    Thread.Sleep(100);

                if (notify.Failed())
                    return AskCredentialsToUser.DialogData.Failure(workingMode);

                Codice.Client.Common.Authentication.AuthProvider authProvider =
                    ChooseProvider(cloudServer, notify);

                // A UserPassword provider falls back to typed credentials against that provider's
                // server, always in ON_PREMISE_SEID mode, whatever working mode was requested.
                if (authProvider.Type == Codice.Client.Common.Authentication.AuthProvider.ProviderType.UserPassword)
                    return AskForUserPasswordCredentials(authProvider.Server, SEIDWorkingMode.ON_PREMISE_SEID);

                Codice.Client.Common.Authentication.IGetCredentialsFromState getCredentialsFromState =
                    Codice.Client.Common.Authentication.GetCredentialsFromState.Build(
                        cloudServer, 
                        stateGuid, 
                        workingMode, 
                        restApi);

                OAuthSignInNotify signInNotify = new OAuthSignInNotify();
                // Sign-in runs in a thread waiter; OpenBrowser only prints the URL, so the user
                // completes sign-in in their own browser while this thread waits below.
                new Codice.Client.Common.Authentication.OAuthSignIn().SignInForProviderInThreadWaiter(
                    authProvider,
                    string.Empty,
                    progressControls,
                    signInNotify,
                    new OpenBrowser(),
                    getCredentialsFromState);

                while (!signInNotify.Finished())
                    Thread.Sleep(100);

                // Success is returned only when Cancel was never called, carrying the credentials
                // delivered by either sign-in callback.
                if (!signInNotify.Failed())
                    return AskCredentialsToUser.DialogData.Success(signInNotify.Credentials);

                return AskCredentialsToUser.DialogData.Failure(workingMode);
            }

            /// <summary>
            /// Example: with 3 providers the list prints "0 - ...", "1 - ..." and "2 - ...", idx
            /// ends at 3, the prompt shows the range 0 to 2, and inputs such as "3", "-1" or "abc"
            /// repeat the prompt.
            /// </summary>
            static Codice.Client.Common.Authentication.AuthProvider ChooseProvider(
                string cloudServer, GetAuthProvidersNotify notify)
            {
                IList<Codice.Client.Common.Authentication.AuthProvider> authProviders =
                    notify.Providers;

                // With a single provider, the user is not asked.
                if (authProviders.Count == 1)
                    return authProviders[0];

                Console.WriteLine(
                    CmLocalization.GetString(
                        CmLocalization.Name.SelectSignInProvider,
                        ResolveServer.ToDisplayString(cloudServer)));

                int idx = 0;
                foreach (Codice.Client.Common.Authentication.AuthProvider authProvider in authProviders)
                {
                    Console.WriteLine("{0} - {1}", idx++, authProvider.ProviderName);
                }

                int selectedProvider;
                do
                {
                    Console.Write(
                        CmLocalization.GetString(
                            CmLocalization.Name.SelectYourProviderToSignin, 0, idx - 1));
                } while (!int.TryParse(Console.ReadLine(), out selectedProvider) ||
                         selectedProvider < 0 || selectedProvider >= authProviders.Count);

                return authProviders[selectedProvider];
            }

            /// <summary>
            /// Supplies ConsoleTimer instances to ThreadWaiter; modal mode is ignored, and the
            /// overload without an interval uses 100 ms.
            /// </summary>
            class ConsoleTimerBuilder : IPlasticTimerBuilder
            {
                const int DEFAULT_TIMER_INTERVAL = 100;
                IPlasticTimer IPlasticTimerBuilder.Get(bool bModalMode, ThreadWaiter.TimerTick timerTickDelegate)
                {
                    return new ConsoleTimer(
                        DEFAULT_TIMER_INTERVAL, timerTickDelegate);
                }

                IPlasticTimer IPlasticTimerBuilder.Get(bool bModalMode, int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate)
                {
                    return new ConsoleTimer(
                        timerIntervalMilliseconds, timerTickDelegate);
                }
            }

            /// <summary>
            /// Wraps System.Timers.Timer, whose Elapsed event is raised on a thread-pool thread, so
            /// the tick delegate runs away from the calling thread.
            /// </summary>
            class ConsoleTimer : IPlasticTimer
            {
                public ConsoleTimer(int timerInterval,
                    ThreadWaiter.TimerTick timerTickDelegate)
                {
                    mTimerInterval = timerInterval;
                    mTimerTickDelegate = timerTickDelegate;
                }

                /// <summary>
                /// Each Start creates a new timer; Stop must follow a Start, since mTimer exists
                /// only after it.
                /// </summary>
                void IPlasticTimer.Start()
                {
                    mTimer = new System.Timers.Timer();
                    mTimer.Interval = mTimerInterval;
                    mTimer.Elapsed += OnTimerTick;
                    mTimer.Start();
                }

                /// <summary>
                /// Detaches the handler before disposing, so this timer no longer forwards ticks to
                /// the delegate.
                /// </summary>
                void IPlasticTimer.Stop()
                {
                    mTimer.Stop();
                    mTimer.Elapsed -= OnTimerTick;
                    mTimer.Dispose();
                }

                void OnTimerTick(object sender, System.Timers.ElapsedEventArgs e)
                {
                    mTimerTickDelegate();
                }

                System.Timers.Timer mTimer;
                readonly int mTimerInterval;
                readonly ThreadWaiter.TimerTick mTimerTickDelegate;
            }

            /// <summary>
            /// Does not launch a browser: it prints a localized instruction and the URL for the
            /// user to open.
            /// </summary>
            internal class OpenBrowser : Codice.Client.Common.Authentication.OAuthSignIn.IOpenBrowser
            {
                void Codice.Client.Common.Authentication.OAuthSignIn.IOpenBrowser.TryOpen(string url)
                {
                    Console.WriteLine(CmLocalization.GetString(CmLocalization.Name.OpenThisUrlInYourBrowser));
                    Console.WriteLine(url);
                }
            }

            /// <summary>
            /// Receives the provider lookup result from the background worker; the polling thread
            /// reads it through Finished, Failed and Providers.
            /// </summary>
            internal class GetAuthProvidersNotify : Codice.Client.Common.Authentication.RunGetAuthProviders.INotify
            {
                /// <summary>
                /// Returns a read-only view of the received list, or null before Success has run.
                /// </summary>
                internal IList<Codice.Client.Common.Authentication.AuthProvider> Providers
                {
                    get
                    {
                        return mProviders != null ?
                            mProviders.AsReadOnly() : null;
                    }
                }

                internal bool Finished()
                {
                    return mFinished;
                }

                internal bool Failed()
                {
                    return mFailed;
                }

                void Codice.Client.Common.Authentication.RunGetAuthProviders.INotify.Success(
                    string server, List<Codice.Client.Common.Authentication.AuthProvider> authProviders)
                {
                    // The list is stored before the volatile finished flag is written, so a reader
                    // that sees Finished true also sees the providers.
                    mProviders = authProviders;
                    mFinished = true;
                }

                void Codice.Client.Common.Authentication.RunGetAuthProviders.INotify.Error(string message)
                {
                    // The carriage return moves back to the start of the progress line, so the red
                    // message starts at column zero.
                    Console.Write("\r");
                    ConsoleWithColor.WriteLine(message, ConsoleColor.Red);
                    // Failed is set before Finished, so the poller never sees a finished run that
                    // is not yet marked failed.
                    mFailed = true;
                    mFinished = true;
                }

                volatile bool mFinished;
                volatile bool mFailed;

                List<Codice.Client.Common.Authentication.AuthProvider> mProviders;
            }

            /// <summary>
            /// Receives the OAuth sign-in result; cloud and on-premise success are stored the same
            /// way, and Cancel counts as failure.
            /// </summary>
            internal class OAuthSignInNotify : Codice.Client.Common.Authentication.OAuthSignIn.INotify
            {
                internal Credentials Credentials
                {
                    get { return mCredentials; }
                }

                internal bool Finished()
                {
                    return mFinished;
                }

                internal bool Failed()
                {
                    return mFailed;
                }

                void Codice.Client.Common.Authentication.OAuthSignIn.INotify.SignedInForCloud(
                    string authProviderName, Credentials credentials)
                {
                    // Credentials are stored before the volatile finished flag, so the poller
                    // reads them once Finished returns true.
                    mCredentials = credentials;
                    mFinished = true;
                }

                void Codice.Client.Common.Authentication.OAuthSignIn.INotify.SignedInForOnPremise(
                    string server, string proxy, Credentials credentials)
                {
                    mCredentials = credentials;
                    mFinished = true;
                }

                void Codice.Client.Common.Authentication.OAuthSignIn.INotify.Cancel(string errorMessage)
                {
                    Console.Write("\r");
                    ConsoleWithColor.WriteLine(errorMessage, ConsoleColor.Red);
                    mFailed = true;
                    mFinished = true;
                }

                volatile bool mFinished;
                volatile bool mFailed;
                Credentials mCredentials;
            }

            /// <summary>
            /// Shows progress on a single console line, which each call overwrites.
            /// </summary>
            internal class ProgressControls : Codice.Client.Common.Authentication.IAuthenticationProgressControls
            {
                void Codice.Client.Common.Authentication.IAuthenticationProgressControls.ShowProgress(string message)
                {
                    // Blanks the whole line with WindowWidth spaces first, so a shorter message
                    // doesn't leave the tail of a longer one visible; with width 80, it writes 80
                    // spaces, returns to column zero, then writes the message.
                    Console.Write("\r" + new String(' ', Console.WindowWidth));
                    Console.Write("\r {0}", message);
                }

                void Codice.Client.Common.Authentication.IAuthenticationProgressControls.HideProgress()
                {
                    Console.Write("\r" + new String(' ', Console.WindowWidth) + "\r");
                }
            }

            static class ConsoleWithColor
            {
                internal static void WriteLine(string message, ConsoleColor color)
                {
                    // Saves the current color so it can be restored after the line, keeping later
                    // output in its previous color.
                    ConsoleColor currentForegroundColor = Console.ForegroundColor;

                    Console.ForegroundColor = color;
                    Console.WriteLine(message);
                    Console.ForegroundColor = currentForegroundColor;
                }
            }
        }
    }
}
