/*
 * Maps directory merge conflicts to an automatic source or destination choice, configured by a
 * text list of kind-resolution pairs. The constructor parses the list once into a lookup from
 * lowercase conflict kind to a stored contributor value. GetResolutionType later sorts a conflict
 * into one of those kind names and looks that name up. An "all" entry takes precedence over every
 * kind-specific entry. A parse failure is logged rather than thrown, so a malformed list keeps
 * whatever entries were added before the failure.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands.Merge
{
    internal class AutomaticConflictConfigurator
    {
        public AutomaticConflictConfigurator(string entries)
        {
            mConflicts = new Dictionary<string, short>();
            try
            {
                // Any exception here, such as an entry without a '-' or a kind given twice, is
                // logged below and stops parsing; entries added before it stay in effect.
                Parse(entries);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("The conflict entries '{0}' could not been resolved. " +
                    "Error {1}", entries, ex.Message);
            }
        }

        public MergeContributorType GetResolutionType(DirectoryConflict conflict)
        {
            short resolution;
            // The "all" entry ends the lookup at once, even when its resolution parsed to None, so
            // kind-specific entries are then never consulted.
            if (mConflicts.TryGetValue(ALL, out resolution))
                return (MergeContributorType)resolution;

            string key = GetConflictKey(conflict);
            // Conflict types that GetConflictKey does not classify get None.
            if (key == null)
                return MergeContributorType.None;

            if (mConflicts.TryGetValue(key, out resolution))
                return (MergeContributorType)resolution;

            return MergeContributorType.None;
        }

        void Parse(string entries)
        {
            if (entries == null || entries == string.Empty)
                return;

            // Lowercasing the whole list lets kinds match the lowercase constants however they
            // were typed. Example: "EvilTwin-src;cyclemove-DST" becomes two entries, eviltwin to
            // Source and cyclemove to Destination.
            entries = entries.ToLower();
            string[] conflicts = entries.Split(SEPARATOR, StringSplitOptions.None);

            foreach (string conflict in conflicts)
                ParseEntry(conflict);
        }

        void ParseEntry(string entry)
        {
            // Only the first two tokens are read. An entry without '-', including the empty string
            // left by a trailing ';', has no second token and throws IndexOutOfRangeException. The
            // kind token is not trimmed, so surrounding spaces become part of the key.
            string[] tokens = entry.Split(PAIR_SEPARATOR, StringSplitOptions.None);
            string conflictIndex = tokens[0];
            string conflictResolution = tokens[1];

            // Dictionary.Add throws when the same kind appears twice.
            mConflicts.Add(conflictIndex, GetConflictResolution(conflictResolution));
        }

        string GetConflictKey(DirectoryConflict conflict)
        {
            string key = null;

            // These checks are independent ifs, so a conflict matching several of the types gets
            // the key from the last check it matches.
            if (conflict is EvilTwinConflict)
            {
                if (((EvilTwinConflict)conflict).IsMovedEvilTwin)
                    key = MOVED_EVIL_TWIN;
                else
                    key = EVIL_TWIN;
            }

            if (conflict is ChangeDeleteConflict)
            {
                if (((ChangeDeleteConflict)conflict).IsChangeDelete)
                    key = CHANGE_DELETE;
                else
                    key = DELETE_CHANGE;
            }

            if (conflict is MoveDeleteConflict)
            {
                if (((MoveDeleteConflict)conflict).IsMoveDelete)
                    key = MOVE_DELETE;
                else
                    key = DELETE_MOVE;
            }

            if (conflict is LoadedTwiceConflict)
                key = LOADED_TWICE;

            if (conflict is AddMoveConflict)
            {
                if (((AddMoveConflict)conflict).IsAddMove)
                    key = ADD_MOVE;
                else
                    key = MOVE_ADD;
            }

            if (conflict is DivergentMoveConflict)
                key = DIVERGENT_MOVES;

            if (conflict is CycleMoveConflict)
                key = CYCLE_MOVES;

            return key;
        }

        short GetConflictResolution(string resolution)
        {
            // Anything other than src or dst after trimming is stored as None.
            resolution = resolution.Trim().ToLower();

            if (resolution == SRC_RESOLUTION)
                return (short)MergeContributorType.Source;

            if (resolution == DST_RESOLUTION)
                return (short)MergeContributorType.Destination;

            return (short)MergeContributorType.None;
        }

        Dictionary<string, short> mConflicts = new Dictionary<string, short>();

        const string ALL = "all";

        const char SEPARATOR = ';';
        const char PAIR_SEPARATOR = '-';

        const string MOVED_EVIL_TWIN = "movedeviltwin";
        const string EVIL_TWIN = "eviltwin";
        const string CHANGE_DELETE = "changedelete";
        const string DELETE_CHANGE = "deletechange";
        const string MOVE_DELETE = "movedelete";
        const string DELETE_MOVE = "deletemove";
        const string LOADED_TWICE = "loadedtwice";
        const string ADD_MOVE = "addmove";
        const string MOVE_ADD = "moveadd";
        const string DIVERGENT_MOVES = "divergentmove";
        const string CYCLE_MOVES = "cyclemove";

        const string SRC_RESOLUTION = "src";
        const string DST_RESOLUTION = "dst";

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
