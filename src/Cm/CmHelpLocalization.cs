using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm
{
    /// <summary>
    /// Help texts of the commands, read from the help localization tables.
    /// </summary>
    /// <remarks>
    /// It lives in Codice.Client.Cm so that every file of the client, in this namespace or in
    /// Codice.Client.Cm.Commands, finds it before the namespaces it imports: several of those files
    /// import Codice.CM.Common, which has a class of the same name.
    /// </remarks>
    public static class CmHelpLocalization
    {
        public enum Name
        {
            CMD_DESCRIPTION_TRIGGER_EDIT,
            CMD_USAGE_TRIGGER_EDIT,
            CMD_HELP_TRIGGER_EDIT,
            CMD_DESCRIPTION_TRIGGER_LIST,
            CMD_USAGE_TRIGGER_LIST,
            CMD_HELP_TRIGGER_LIST,
            CMD_DESCRIPTION_TRIGGER_SHOWTYPES,
            CMD_USAGE_TRIGGER_SHOWTYPES,
            CMD_HELP_TRIGGER_SHOWTYPES,
            CMD_DESCRIPTION_UNDELETE,
            CMD_USAGE_UNDELETE,
            CMD_HELP_UNDELETE,
            CMD_DESCRIPTION_UNDOCHANGE,
            CMD_USAGE_UNDOCHANGE,
            CMD_HELP_UNDOCHANGE,
            CMD_DESCRIPTION_UNDOCHECKOUT,
            CMD_USAGE_UNDOCHECKOUT,
            CMD_HELP_UNDOCHECKOUT,
            CMD_DESCRIPTION_UNDOCHECKOUTUNCHANGED,
            CMD_USAGE_UNDOCHECKOUTUNCHANGED,
            CMD_HELP_UNDOCHECKOUTUNCHANGED
        }

        public static string GetString(string key)
        {
            return CommonCmHelpLocalization.GetString(key);
        }

        public static string GetString(Name key)
        {
            return CommonCmHelpLocalization.GetString(key.ToString());
        }
    }
}
