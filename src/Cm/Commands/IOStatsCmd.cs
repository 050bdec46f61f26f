/*
 * Measures disk speed for a server's store. It writes and reads 4 MiB through that store, times
 * both, and prints the size in KB, each time in whole milliseconds, and the matching speed in
 * MB/s.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Store;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class IOStatsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_IOSTATS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_IOSTATS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_IOSTATS");
        }

        /// <summary>The server is a folder of this machine: its figures are those of writing and reading it.</summary>
        public override int Execute(CommandLineArguments cla)
        {
            // This command prints only the error on a bad option, not the usage.
            if (!CheckCommandOptions.Check(cla, null, out string error))
            {
                NotifyError(error);
                return 1;
            }

            // When no server argument is given, a default server is resolved through
            // UnityOrgResolver.
            string server = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);
            ServerStore.For(server).MeasureDisk(SIZE_IN_BYTES, out TimeSpan write, out TimeSpan read);

            NotifyMessage(BaseCommandsLocalization.GetString("IOSTATS_RESULT", server, SIZE_IN_BYTES / 1024,
                (long)write.TotalMilliseconds, GetSpeed(write), (long)read.TotalMilliseconds, GetSpeed(read)));
            return 0;
        }

        /// <summary>
        /// Returns megabytes per second. 4 MiB counts as 4.0 MB here, so a 250 ms time gives 4 /
        /// 0.25 = 16. The one-microsecond floor keeps a zero time from dividing by zero.
        /// </summary>
        static double GetSpeed(TimeSpan time)
        {
            return SIZE_IN_BYTES / 1048576.0 / Math.Max(time.TotalSeconds, 0.000001);
        }

        /// <summary>
        /// 4 MiB is 4194304 bytes. The message shows it divided by 1024, which is 4096 KB.
        /// </summary>
        const int SIZE_IN_BYTES = 4 * 1024 * 1024;
    }
}
