/*
 * Console command that splits a GUID given as text into two 64-bit numbers and prints them as high
 * and low; it is the inverse of Longs2GuidCmd.GuidFromLongs. Its description, usage and help are
 * empty strings.
 */
using System;

namespace Codice.Client.Cm
{
    internal class Guid2LongsCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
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
            string guidArgument = cla.ReadArgument();

            if (guidArgument == string.Empty || guidArgument == null)
                return 1;

            // The Guid constructor throws FormatException for text that is not a GUID.
            Guid guid = new Guid(guidArgument);

            long high, low;
            GuidToLongs(guid, out high, out low);

            NotifyMessage(
                string.Format("high: {0}. low: {1}", high, low));
            return 0;
        }

        void GuidToLongs(Guid guid, out long high, out long low)
        {
            // ToByteArray gives 16 bytes; bytes 8 to 15 become high and bytes 0 to 7 become low,
            // read in the machine's byte order by BitConverter.
            byte[] data = guid.ToByteArray();

            high = BitConverter.ToInt64(data, 8);
            low = BitConverter.ToInt64(data, 0);
        }
    }
}
