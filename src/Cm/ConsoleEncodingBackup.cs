/*
 * Saves the console's input and output encodings at one moment and can later write them back.
 * BackupEncoding creates an instance and captures both encodings. RestoreEncoding then reassigns
 * each saved encoding that is non-null and differs from the current one, leaving matching ones
 * untouched.
 */
using System;
using System.Text;

namespace Codice.Client.Cm
{
    internal class ConsoleEncodingBackup
    {
        internal static ConsoleEncodingBackup BackupEncoding()
        {
            ConsoleEncodingBackup result = new ConsoleEncodingBackup();
            result.SaveCurrentEncodings();
            return result;
        }

        internal void RestoreEncoding()
        {
            if (mInputEncodingBackup != null &&
                System.Console.InputEncoding != mInputEncodingBackup)
            {
                System.Console.InputEncoding = mInputEncodingBackup;
            }

            if (mOutputEncodingBackup != null &&
                System.Console.OutputEncoding != mOutputEncodingBackup)
            {
                System.Console.OutputEncoding = mOutputEncodingBackup;
            }
        }

        void SaveCurrentEncodings()
        {
            mInputEncodingBackup = System.Console.InputEncoding;
            mOutputEncodingBackup = System.Console.OutputEncoding;
        }

        Encoding mInputEncodingBackup;
        Encoding mOutputEncodingBackup;
    }
}
