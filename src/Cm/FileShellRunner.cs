/*
 * Serves commands that another process writes into a shared file, within one long-running process.
 * Run creates the file as a readiness signal, then polls it. Each non-empty content is trimmed,
 * parsed, checked for client configuration arguments and dispatched by its first token to the
 * matching command; the file is then truncated for the next request. Empty content is polled again
 * every 50 ms, and the text exit ends the loop. Reads and truncations are retried for up to five
 * seconds, and command failures are logged rather than ending the loop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Cm.Commands;

using Codice.LogWrapper;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm
{
    /// <summary>
    /// Reads file to execute commands in order to keep Cm open and avoid
    /// multiple console openings.
    /// </summary>
    internal class FileShellRunner
    {
        internal FileShellRunner(
            Dictionary<string, CommandWithName> Commands, string communicationFile)
        {
            mCommands = Commands;
            mCommunicationFile = communicationFile;
        }

        /// <summary>
        /// Returns 0 when the file holds exit, which is its only return statement.
        /// </summary>
        internal int Run()
        {
            // A static flag, so it stays set for every command run later in this process.
            BaseConsoleCmd.IsInputRedirected = true;

            // Create the file to indicate the client Cm that the server is
            // already set to listen the requests.
            using (File.Create(mCommunicationFile)){ }

            while (true)
            {
                // A read that keeps failing for five seconds yields an empty string, which is
                // handled like an empty file and polled again.
                string unprocessedCommand = ReadCommandWithRetries(mCommunicationFile).Trim();
                long start = Environment.TickCount;

                if (string.IsNullOrEmpty(unprocessedCommand))
                {
                    Thread.Sleep(50);
                    continue;
                }

                mLog.DebugFormat("Executing command {0}", unprocessedCommand);

                // Compared after Trim and case-sensitively; the method returns before the
                // truncation step, so the file still holds the text.
                if (unprocessedCommand == "exit")
                    return 0;

                string[] formattedArguments =
                    ArgumentsParser.ParseArguments(unprocessedCommand);

                if (formattedArguments.Length == 1)
                {
                    if (formattedArguments[0] == string.Empty)
                        continue;
                }
                CommandLineArguments cla = new CommandLineArguments(
                    formattedArguments);

                string argumentsError;
                // When configuration arguments cannot be applied, the command is not run, but the
                // error is logged and the file is still truncated below.
                if (CommandLineArguments.TryApplyClientConfigurationArguments(
                    cla, out argumentsError))
                {
                    string commandName = formattedArguments[0];

                    Execute(commandName, cla);
                }
                else
                {
                    mLog.ErrorFormat(
                        "Unable to apply client configuration arguments: {0}",
                        argumentsError);
                }

                mLog.DebugFormat("Finished command {0} -> Time: {1} ms", unprocessedCommand,
                    Environment.TickCount - start);

                // Emptying the file marks the request as consumed; until new text is written,
                // later reads see empty content.
                CleanFileWithRetries(mCommunicationFile);
            }
        }

        /// <summary>
        /// An unknown name or an entry with no Command gives 1, and so does any exception, which is
        /// logged at debug level; Run ignores the result.
        /// </summary>
        int Execute(string commandName, CommandLineArguments cla)
        {
            try
            {
                CommandWithName commandWithName;
                if (!mCommands.TryGetValue(commandName, out commandWithName)
                    || commandWithName.Command == null)
                    return 1;

                return commandWithName.Command.Execute(cla);
            }
            catch (Exception e)
            {
                mLog.DebugFormat("Error executing command {0}. {1}", commandName, e.Message);
                mLog.DebugFormat("StackTrace: {0}", e.StackTrace);
                return 1;
            }
        }

        /// <summary>
        /// Retries ReadCommand every 50 ms for up to MAX_WAIT_TIME_IN_MS and returns an empty
        /// string if every attempt fails.
        /// </summary>
        string ReadCommandWithRetries(string file)
        {
            int startTime = Environment.TickCount;
            while (Environment.TickCount - startTime < MAX_WAIT_TIME_IN_MS)
            {
                try
                {
                    return ReadCommand(file);
                }
                catch (Exception e)
                {
                    mLog.DebugFormat("Error reading from communication file. {0}", e.Message);
                    Thread.Sleep(50);
                }
            }

            return string.Empty;
        }

        string ReadCommand(string file)
        {
            // FileShare.ReadWrite lets the other process keep the file open for reading or writing
            // while it is read here.
            using (FileStream fs = new FileStream(file,
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Stops silently after five seconds of failures, leaving the old content in place.
        /// </summary>
        void CleanFileWithRetries(string file)
        {
            int startTime = Environment.TickCount;
            while (Environment.TickCount - startTime < MAX_WAIT_TIME_IN_MS)
            {
                try
                {
                    CleanFile(file);
                    break;
                }
                catch (Exception e)
                {
                    mLog.DebugFormat("Error cleaning communication file. {0}", e.Message);
                    Thread.Sleep(50);
                }
            }
        }

        void CleanFile(string file)
        {
            using (FileStream fs = new FileStream(file,
                FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // Truncates rather than deletes, so the file keeps existing.
                fs.SetLength(0);
            }
        }

        const int MAX_WAIT_TIME_IN_MS = 5000;

        string mCommunicationFile;
        Dictionary<string, CommandWithName> mCommands;

        static readonly ILog mLog = LogManager.GetLogger("Shell");
    }
}
