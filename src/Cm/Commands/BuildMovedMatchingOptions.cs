/*
 * Turns the moved-matching command-line options into a MovedMatchingOptions. The similarity
 * percentage becomes the allowed share of change per unit, and two flags limit matching to files
 * that have the same extension.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    static class BuildMovedMatchingOptions
    {
        internal static MovedMatchingOptions FromCla(CommandLineArguments cla)
        {
            return new MovedMatchingOptions()
            {
                AllowedChangesPerUnit = GetAllowedChangesPerUnit(cla),
                bTxtMatchingOnlySameExtension = (cla["--txtsameext"] != null),
                bBinMatchingOnlySameExtension = (cla["--binanyext"] == null)
            };
        }

        static double GetAllowedChangesPerUnit(CommandLineArguments cla)
        {
            // -p takes precedence over --percentofsimilarity when both are present.
            string strPercentage = cla["-p"] == null ? cla["--percentofsimilarity"] : cla["-p"];

            if (strPercentage == null)
                return 0.2;

            int percentage = -1;

            try
            {
                percentage = int.Parse(strPercentage);
            }
            catch
            {
                throw new CmClientException("WRONG_PERCENT_VALUE", strPercentage);
            }

            if (percentage <= 0 || percentage > 100)
                throw new CmClientException("WRONG_PERCENT_VALUE", strPercentage);

            // Similarity is inverted into allowed change, so 80 gives (100 - 80) / 100 = 0.2, the
            // same value as the default when no percentage is given; 100 gives 0. Decimal
            // arithmetic keeps the quotient exact before the cast.
            return (double)((100m - percentage) / 100m);
        }
    }
}
