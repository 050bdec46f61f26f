/*
 * Turns lowercase change-type words from API input into WorkspaceStatusOptions flags. IsValidField
 * checks one word against the accepted list, and GetStatusOptions ORs together the flag for each
 * word. Unknown words add no flag rather than raising an error, so checking each word with
 * IsValidField is a separate step from building the flags.
 */
using Codice.Client.Commands;

namespace Codice.Client.Api
{
    internal class ChangeTypesParser
    {
        /// <summary>
        /// Exact, case-sensitive comparison: "Added" or " added" is rejected.
        /// </summary>
        internal static bool IsValidField(string field)
        {
            foreach (string changeType in mValidFields)
            {
                if (changeType == field)
                    return true;
            }

            return false;
        }

        internal static WorkspaceStatusOptions GetStatusOptions(string[] changeTypes)
        {
            // A null or empty list defaults to Controlled alone, not to None or All.
            if (changeTypes == null || changeTypes.Length == 0)
                return WorkspaceStatusOptions.Controlled;

            // Starts from None so the result is just the union of the requested flags. For
            // example, {"added", "private"} gives Added | Private. Repeated words are harmless
            // because OR-ing the same flag twice changes nothing.
            WorkspaceStatusOptions result = WorkspaceStatusOptions.None;

            foreach (string changeType in changeTypes)
            {
                result |= GetStatusOption(changeType);
            }

            return result;
        }

        internal const string ADDED = "added";
        internal const string CHECKOUT = "checkout";
        internal const string CHANGED = "changed";
        internal const string COPIED = "copied";
        internal const string REPLACED = "replaced";
        internal const string DELETED = "deleted";
        internal const string LOCALLY_DELETED = "localdeleted";
        internal const string MOVED = "moved";
        internal const string LOCALLY_MOVED = "localmoved";
        internal const string PRIVATE = "private";
        internal const string IGNORED = "ignored";
        internal const string HIDDEN_CHANGED = "hiddenchanged";
        internal const string CONTROLLED = "controlledchanged";
        internal const string ALL = "all";

        /// <summary>
        /// Unrecognised words, including ones in the wrong case, map to None and so add nothing to
        /// the OR in GetStatusOptions; a list made only of such words yields None.
        /// </summary>
        static WorkspaceStatusOptions GetStatusOption(string changeType)
        {
            switch (changeType)
            {
                case ADDED:
                    return WorkspaceStatusOptions.Added;
                case CHECKOUT:
                    return WorkspaceStatusOptions.CheckedOut;
                case CHANGED:
                    return WorkspaceStatusOptions.Changed;
                case COPIED:
                    return WorkspaceStatusOptions.Copied;
                case REPLACED:
                    return WorkspaceStatusOptions.Replaced;
                case DELETED:
                    return WorkspaceStatusOptions.Deleted;
                case LOCALLY_DELETED:
                    return WorkspaceStatusOptions.LocallyDeleted;
                case MOVED:
                    return WorkspaceStatusOptions.Moved;
                case LOCALLY_MOVED:
                    return WorkspaceStatusOptions.LocallyMoved;
                case PRIVATE:
                    return WorkspaceStatusOptions.Private;
                case IGNORED:
                    return WorkspaceStatusOptions.Ignored;
                case HIDDEN_CHANGED:
                    return WorkspaceStatusOptions.HiddenChanged;
                case CONTROLLED:
                    return WorkspaceStatusOptions.Controlled;
                case ALL:
                    return WorkspaceStatusOptions.All;
            }

            return WorkspaceStatusOptions.None;
        }

        /// <summary>
        /// Must hold the same words as the switch in GetStatusOption; a word added to only one of
        /// them would either be rejected by IsValidField or accepted yet map to None.
        /// </summary>
        static readonly string[] mValidFields = new string[]
        {
            ADDED,
            CHECKOUT,
            CHANGED,
            COPIED,
            REPLACED,
            DELETED,
            LOCALLY_DELETED,
            MOVED,
            LOCALLY_MOVED,
            PRIVATE,
            IGNORED,
            HIDDEN_CHANGED,
            CONTROLLED,
            ALL
        };
    }
}
