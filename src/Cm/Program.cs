/*
 * Entry point of the command-line client. Main saves the console encoding and restores it in a
 * finally block. Run records whether input is redirected, builds the command table, sets the
 * language and installs the certificate and credential prompts. It then dispatches: with no
 * arguments it lists the essential commands, "shell FILE" runs the file shell, and otherwise it
 * looks up the first argument, applies the client configuration arguments and executes the
 * command. The exit code is 0 or 1, and exceptions inside the dispatch become a localized error
 * message.
 */
using System;
using System.Collections.Generic;

using PlasticPipe.Certificates;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.CM.EventTracking;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Cm.Commands;
using Codice.LogWrapper;

namespace Codice.Client.Cm
{
    /// <summary>
    /// The program start: builds the command table, sets the language and the console UI pieces,
    /// then runs the command named by the first argument (or the file shell with "shell FILE").
    /// </summary>
    internal static class Plasticloop
    {
        internal const string SHELL_COMMAND = "shell";

        static int Main(string[] args)
        {
            ConsoleEncodingBackup encodingBackup = ConsoleEncodingBackup.BackupEncoding();
            try
            {
                return Run(args);
            }
            finally
            {
                // Runs whether Run returns or throws; only code before the try in Run, such as
                // BuildCommands, can throw out of Run.
                encodingBackup.RestoreEncoding();
            }
        }

        static int Run(string[] args)
        {
            // This is stored in a static before any command runs, so every BaseConsoleCmd sees the
            // same value.
            BaseConsoleCmd.IsInputRedirected = Console.IsInputRedirected;

            Dictionary<string, CommandWithName> commands = BuildCommands();

            // The language is set before any output and set again below, once --clientconf has
            // been applied.
            SetLanguage(GetClientLanguage.ToUse());

            ChannelCertificateUi.Set(new CertificateUiImpl());
            AskCredentialsToUser.SetGui(new CommandLineCredentialsUI());
            mLog.InfoFormat("Started from {0}", ShellApplicationIdentifier.Get());

            // Running with no arguments is not an error: the list is printed and the exit code is
            // 0.
            if (args.Length == 0)
            {
                Console.WriteLine(CmLocalization.GetString(CmLocalization.Name.MsgNocommands));
                Console.Write(AvailableCommands.GetAvailableCommands(
                    commands, CommandType.Essential));
                return 0;
            }

            try
            {
                // Only exactly two arguments select the file shell; "shell a b" instead looks up
                // "shell" as an ordinary command.
                if (args[0] == SHELL_COMMAND && args.Length == 2)
                    return new FileShellRunner(commands, args[1]).Run();

                CommandWithName command;
                // The dictionary uses the default comparer, so the lookup is case-sensitive:
                // "Help" does not find "help".
                if (!commands.TryGetValue(args[0], out command))
                {
                    Console.Error.WriteLine(CmLocalization.GetString(
                        CmLocalization.Name.MsgCommandnotfound, args[0]));
                    return 1;
                }

                CommandLineArguments cla = new CommandLineArguments(args);

                string argumentsError;
                // This must run before the second SetLanguage, because it can change which
                // language GetClientLanguage returns.
                if (!CommandLineArguments.TryApplyClientConfigurationArguments(
                        cla, out argumentsError))
                {
                    Console.Error.WriteLine(CmLocalization.GetString(
                        CmLocalization.Name.MsgError, argumentsError));
                    return 1;
                }

                // --clientconf may name a client configuration with another language.
                SetLanguage(GetClientLanguage.ToUse());
                return command.Command.Execute(cla);
            }
            catch (Exception e)
            {
                // The stack trace goes only to the debug log; the console shows only the localized
                // message.
                mLog.DebugFormat("StackTrace: {0}", e.StackTrace);
                Console.Error.WriteLine(CmLocalization.GetString(
                    CmLocalization.Name.MsgError,
                    Localization.GetCorrectExceptionMessage(e.Message)));
                return 1;
            }
        }

        /// <summary>
        /// The registered commands plus the ones the start owns. help and showcommands get the
        /// same dictionary, so they list every entry.
        /// </summary>
        internal static Dictionary<string, CommandWithName> BuildCommands()
        {
            // The registered commands are added first, then the commands owned by this class
            // through Add.
            Dictionary<string, CommandWithName> commands =
                new Dictionary<string, CommandWithName>();
            RegisterCommands.Register(commands);

            // help and showcommands receive the same dictionary instance, so entries added after
            // them, such as version, still appear when they list it later.
            Add(commands, new CommandWithName("help", new HelpCmd(commands)),
                CommandType.Essential, true);
            Add(commands, new CommandWithName("showcommands", new ShowCommands(commands)),
                CommandType.Essential, true);
            Add(commands, new CommandWithName("version", new VersionCmd()),
                CommandType.Additional, true);
            Add(commands, new CommandWithName("whoami", new WhoAmICmd()),
                CommandType.Additional, true);
            Add(commands, new CommandWithName("location", new LocationCmd()),
                CommandType.Administrative, true);
            Add(commands, new CommandWithName("crypt", new CryptCmd()),
                CommandType.Administrative, true);
            // The three Automation commands are registered with bVisible set to false.
            Add(commands, new CommandWithName("guid2longs", new Guid2LongsCmd()),
                CommandType.Automation, false);
            Add(commands, new CommandWithName("longs2guid", new Longs2GuidCmd()),
                CommandType.Automation, false);
            Add(commands, new CommandWithName("getlanguage", new GetLanguageCmd()),
                CommandType.Automation, false);
            return commands;
        }

        static void Add(
            Dictionary<string, CommandWithName> commands,
            CommandWithName command,
            CommandType type,
            bool bVisible)
        {
            // The type and visibility are set on the entry before it is registered.
            command.CommandType = type;
            command.IsVisible = bVisible;
            command.RegisterCommand(ref commands);
        }

        static void SetLanguage(string language)
        {
            CmLocalization.SetLanguage(language);
            BaseCommandsLocalization.SetLanguage(language);
            ConfigureHelperLocalization.SetLanguage(language);
        }

        static readonly ILog mLog = LogManager.GetLogger("Shell");
    }
}
