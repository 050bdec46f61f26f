/*
 * Console command that takes a password as its first argument and prints it encrypted, or
 * decrypted when --decrypt is present, through CryptoServices. A missing or empty argument returns
 * exit code 1 with no message. Otherwise the result is printed with a DECRYPTED: or ENCRYPTED:
 * prefix and the command returns 0.
 */
using Codice.Client.Common;
using Codice.Client.Cm.Commands;

using Codice.CM.Common;

namespace Codice.Client.Cm
{
    internal class CryptCmd : Codice.Client.Cm.Commands.BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CRYPT");
        }
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CRYPT");
        }
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CRYPT");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            // Called before ReadArgument so the setting applies to the password read next.
            cla.DontExpandWildcards();

            string password = cla.ReadArgument();

            if (password == string.Empty || password == null)
                return 1;

            if (cla["--decrypt"] != null)
            {
                NotifyMessage(string.Format("DECRYPTED: {0}",
                    Codice.Utils.CryptoServices.GetDecryptedPassword(password)));
                return 0;
            }

            NotifyMessage(string.Format("ENCRYPTED: {0}",
                Codice.Utils.CryptoServices.GetEncryptedPassword(password)));
            return 0;
        }
    }
}
