using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    partial class TriggerCreateCmd
    {
        /// <summary>
        /// A trigger position is a whole number from 0 up; anything else is refused.
        /// </summary>
        internal static int CheckValidPosition(string position)
        {
            int result;

            if (!int.TryParse(position, out result) || result < 0)
                throw new CmException("TRIGGER_INVALID_POSITION", position);

            return result;
        }
    }
}
