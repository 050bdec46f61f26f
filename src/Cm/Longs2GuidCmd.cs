/*
 * Console command that reads two numbers, high then low, and prints the GUID built from them,
 * reversing Guid2LongsCmd. Missing arguments give exit code 1, and long.Parse throws for text that
 * is not a 64-bit integer.
 */
using System;

namespace Codice.Client.Cm
{
    internal class Longs2GuidCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return string.Empty;
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(
            Codice.Client.Common.CommandLineArguments cla)
        {
            string strHigh = cla.ReadArgument();
            string strLow = cla.ReadArgument();

            // There is always a second parameter. Otherwise it will wait
            // for what the user types.
            if (strHigh == null || strLow == null)
                return 1;

            long high = long.Parse(strHigh);
            long low = long.Parse(strLow);

            NotifyMessage(GuidFromLongs(high, low).ToString());
            return 0;
        }

        /// <summary>
        /// Places low in bytes 0 to 7 and high in bytes 8 to 15, in the machine's byte order. On a
        /// little-endian machine, high 0 and low 1 give 00000001-0000-0000-0000-000000000000.
        /// </summary>
        public static Guid GuidFromLongs(long high, long low)
        {
            byte[] data = new byte[16];
            byte[] bytesHigh = BitConverter.GetBytes(high);
            byte[] bytesLow = BitConverter.GetBytes(low);

            Array.Copy(bytesHigh, 0, data, 8, bytesHigh.Length);
            Array.Copy(bytesLow, 0, data, 0, bytesHigh.Length);

            return new Guid(data);
        }
    }
}
