/*
 * Runs a REST listener on top of the base commands API until a line is entered on the console.
 * Execute reads the optional client configuration path, the port and the remote-connections
 * switch, and refuses positional arguments. StartListener then initializes BaseCommandsAPI and
 * starts a RESTListener, WaitForExit blocks on the console, and the listener is stopped before
 * returning 0.
 */
using System;

using Codice.Client.Api;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class CmApiCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_API");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_API");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_API");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string clientConfFilePath = cla["--clientconf"];

            int port = DEFAULT_PORT;
            // -p takes precedence over --port.
            string portString = cla["-p"] ?? cla["--port"];

            if (portString != null)
            {
                // Only whole numbers from 1 to IPEndPoint.MaxPort, 65535, are accepted; "0",
                // "70000" and "abc" all fail with the invalid-port message.
                if (!int.TryParse(portString, out port) || port < 1 || port > System.Net.IPEndPoint.MaxPort)
                {
                    notifier.NotifyError(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ERRPortWithInvalidNumber,
                            portString));
                    return 1;
                }
            }

            // The mere presence of -r or --remote turns on remote connections; the option's value
            // is not read.
            bool areRemoteConnectionsAllowed = (cla["-r"] ?? cla["--remote"]) != null;

            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            RESTListener listener = StartListener(
                clientConfFilePath, port, areRemoteConnectionsAllowed);

            if (listener == null)
                return 1;

            WaitForExit();

            listener.Stop();

            return 0;
        }

        static RESTListener StartListener(
            string clientConfFilePath, int port, bool areRemoteConnectionsAllowed)
        {
            // The path is null when --clientconf was not given. Initialization has to come before
            // the listener is created, and if Get still returns null afterwards the command stops
            // with an exception instead of starting it.
            BaseCommandsAPI.Init(clientConfFilePath);

            if (BaseCommandsAPI.Get() == null)
                throw new TypeInitializationException("BaseCommandsAPI", null);

            RESTListener listener = new RESTListener(
                areRemoteConnectionsAllowed, port);

            listener.Start();

            return listener;
        }

        static void WaitForExit()
        {
            Console.WriteLine(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatusCMApiRunning));
            // Any line on standard input, even an empty one, ends the wait, and so does end of
            // input, where ReadLine returns null.
            Console.ReadLine();
        }

        /// <summary>
        /// Used when neither -p nor --port is given.
        /// </summary>
        const int DEFAULT_PORT = 9090;
    }
}
