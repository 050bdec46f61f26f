/*
 * Turns merge command-line arguments into a MergeUserOptions record. Read copies each flag and
 * value, then derives the contributor, merge type, strategy and interval mode from them. It
 * returns null for any combination it rejects, such as two aliases for the same value, keep-source
 * together with keep-destination, or forced mode outside cherry-picking. GetOptions lists the
 * option names accepted by the merge command, and ParseMergeStrategy maps the strategy text to a
 * MergeStrategy value.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Merge
{
    /// <summary>
    /// Plain option bag filled by MergeUserOptionsCla.Read; nothing here checks the values.
    /// </summary>
    class MergeUserOptions
    {
        public bool bDoMerge;
        public bool bCherryPicking;
        internal bool bIsInteractiveDirectoryConflictsResolutionDisabled;
        public bool bInteractiveFileConflictsResolutionDisabled;
        internal bool bPrintContributors;
        internal bool bPrintOps;
        internal bool bSetCurrentMergeAsCompleted;
        public bool bSilent;
        /// <summary>
        /// Set only together with bCherryPicking, when an ancestor is given with a strategy other
        /// than Merge.
        /// </summary>
        public bool bInterval;

        public string destination;

        /// <summary>
        /// Read replaces a null or empty merge type with "forced".
        /// </summary>
        public string mergeResolutionType;

        /// <summary>
        /// Read sets this from the keep-source and keep-destination flags and leaves
        /// ChangesetToMerge when neither is given.
        /// </summary>
        public MergeContributorType contributor = MergeContributorType.ChangesetToMerge;

        public bool bSkipPromotedCheck;

        internal bool bCreateShelve;

        internal bool bEnsureNoDstChanges;

        internal bool bServerXlinkResolution;

        internal XmlOutputConfig xmlConfig;

        internal bool bForced;

        internal bool bKeepSource;

        internal bool bKeepDestination;

        internal bool bNoTotalMode;

        internal bool bSubtractive;

        internal bool bResolveConflictForPlugin;

        /// <summary>
        /// Filled from either --ancestor or --interval-origin, never from both.
        /// </summary>
        internal string ancestor;

        internal string solvedConflictsFile;

        internal string mergeResultFile;

        internal string ConflictToResolve;

        internal string ResolutionOption;

        internal string ResolutionInfo;

        internal string AutomaticConflictResolution;

        internal string MountCmPath;

        internal MergeStrategy strategy;
    }

    internal static class MergeUserOptionsCla
    {
        /// <summary>
        /// Returns null as soon as a rule fails, so null means the arguments were rejected. Fields
        /// read after the failing check are then never set.
        /// </summary>
        internal static MergeUserOptions Read(CommandLineArguments cla, XmlOutputConfig xmlConfig)
        {
            MergeUserOptions mergeUserOptions = new MergeUserOptions();
            mergeUserOptions.xmlConfig = xmlConfig;
            mergeUserOptions.bDoMerge = cla["--merge"] != null;
            mergeUserOptions.bPrintOps = cla["--noprintoperations"] == null;
            mergeUserOptions.bKeepSource = cla["--keepsource"] != null ||
                cla["-ks"] != null || cla["--ks"] != null;
            mergeUserOptions.bKeepDestination = cla["--keepdestination"] != null ||
                cla["-kd"] != null || cla["--kd"] != null;
            mergeUserOptions.bNoTotalMode = cla["--nototal"] != null;
            // Any XML output config also makes the merge silent, even without --silent.
            mergeUserOptions.bSilent = cla["--silent"] != null || mergeUserOptions.xmlConfig != null;
            mergeUserOptions.bSubtractive = cla["--subtractive"] != null;
            // A subtractive merge always counts as cherry-picking.
            mergeUserOptions.bCherryPicking = mergeUserOptions.bSubtractive ||
                cla["--cherrypicking"] != null;
            mergeUserOptions.bForced = cla["--forced"] != null;
            mergeUserOptions.bSkipPromotedCheck = cla["--skippromotedcheck"] != null;

            // Both option names supply the ancestor, and giving both is rejected.
            if (cla["--ancestor"] != null && cla["--interval-origin"] != null)
                return null;

            if (cla["--ancestor"] != null)
                mergeUserOptions.ancestor = cla["--ancestor"];
            else
                mergeUserOptions.ancestor = cla["--interval-origin"];

            // The same rule applies to the two destination names.
            if (cla["--destination"] != null && cla["--to"]  != null)
                return null;

            if (cla["--destination"] != null)
                mergeUserOptions.destination = cla["--destination"];
            else
                mergeUserOptions.destination = cla["--to"];

            mergeUserOptions.bCreateShelve = cla["--shelve"] != null;
            // A shelve needs a destination, so an empty or missing one rejects the arguments. This
            // check relies on destination being parsed just above.
            if (mergeUserOptions.bCreateShelve &&
                string.IsNullOrEmpty(mergeUserOptions.destination))
                return null;

            mergeUserOptions.bServerXlinkResolution = cla["--server-xlink-merge"] != null;
            mergeUserOptions.bEnsureNoDstChanges = cla["--no-dst-changes"] != null;

            mergeUserOptions.mergeResolutionType = cla["--mergetype"];
            mergeUserOptions.contributor = MergeContributorType.ChangesetToMerge; //by default
            mergeUserOptions.strategy = ParseMergeStrategy(cla["--strategy"]);

            mergeUserOptions.mergeResultFile = cla["--mergeresultfile"];

            mergeUserOptions.solvedConflictsFile = cla["--solvedconflictsfile"];
            mergeUserOptions.bInteractiveFileConflictsResolutionDisabled =
                IsInteractiveFileConflictsResolutionDisabled(cla);
            mergeUserOptions.bIsInteractiveDirectoryConflictsResolutionDisabled =
                IsInteractiveDirectoryConflictsResolutionDisabled(cla);

            mergeUserOptions.bResolveConflictForPlugin = cla["--resolveconflict"] != null;
            mergeUserOptions.ConflictToResolve = cla["--conflict"];
            mergeUserOptions.ResolutionOption = cla["--resolutionoption"];
            mergeUserOptions.ResolutionInfo = cla["--resolutioninfo"];

            mergeUserOptions.bPrintContributors = cla["--printcontributors"] != null;

            mergeUserOptions.bSetCurrentMergeAsCompleted = cla["--complete"] != null;

            mergeUserOptions.AutomaticConflictResolution = cla["--automaticresolution"];

            mergeUserOptions.MountCmPath = cla["--mount"];

            // --complete must stand alone. If the parsed arguments hold more than one option, for
            // example --complete --silent, the result is null.
            if (mergeUserOptions.bSetCurrentMergeAsCompleted && cla.GetOptions().Count > 1)
                return null;

            if (mergeUserOptions.bKeepSource && mergeUserOptions.bKeepDestination)
                return null;

            // Both flags together were rejected just above, so at most one branch here applies.
            if (mergeUserOptions.bKeepSource)
                mergeUserOptions.contributor = MergeContributorType.ContributorToMerge;
            else if (mergeUserOptions.bKeepDestination)
                mergeUserOptions.contributor = MergeContributorType.DestinationChangeset;

            if (mergeUserOptions.mergeResolutionType == null ||
                mergeUserOptions.mergeResolutionType == string.Empty)
            {
                mergeUserOptions.mergeResolutionType = "forced";
            }

            // --forced is allowed only with cherry-picking, and subtractive merges count as
            // cherry-picking. --forced on its own returns null.
            bool bAllowsForced =
                mergeUserOptions.bCherryPicking ||
                mergeUserOptions.bSubtractive;

            if (mergeUserOptions.bForced && !bAllowsForced)
                return null;

            // An empty ancestor value is rejected only with the Merge strategy, which comes from
            // the text MANUAL.
            if (mergeUserOptions.ancestor == string.Empty &&
                mergeUserOptions.strategy == MergeStrategy.Merge)
                return null;

            // For example, --ancestor cs:10 with no --strategy gives strategy Three, so both flags
            // below become true. With --strategy manual they stay unchanged.
            if (mergeUserOptions.ancestor != null &&
                mergeUserOptions.strategy != MergeStrategy.Merge)
            {
                // Cherry-pick with compatible algorithm
                mergeUserOptions.bCherryPicking = true;
                mergeUserOptions.bInterval = true;
            }

            return mergeUserOptions;
        }

        /// <summary>
        /// Every accepted option name, including the short and long aliases for keep-source and
        /// keep-destination.
        /// </summary>
        internal static List<string> GetOptions()
        {
            return new List<string>(new[] {
                "--merge",
                "--mergetype",
                "--cherrypicking",
                "--forced",
                "--ancestor",
                "--interval-origin",
                "--strategy",
                "--subtractive",
                "--keepsource",
                "-ks",
                "--ks",
                "--keepdestination",
                "-kd",
                "--kd",
                "--nototal",
                "--noprintoperations",
                "--mergeresultfile",
                "--solvedconflictsfile",
                "--nointeractiveresolution",
                "--nointeractivefileresolution",
                "--nointeractivedirectoryresolution",
                "--silent",
                "--resolveconflict",
                "--conflict",
                "--resolutionoption",
                "--resolutioninfo",
                "--printcontributors",
                "--complete",
                "--automaticresolution",
                "--destination",
                "--to",
                "--skippromotedcheck",
                "--mount",
                "--shelve",
                "--no-dst-changes",
                "--server-xlink-merge",
                "--xml",
                "--encoding"});
        }

        /// <summary>
        /// --xml disables interactive resolution for both files and directories, as does the
        /// general --nointeractiveresolution.
        /// </summary>
        static bool IsInteractiveFileConflictsResolutionDisabled(CommandLineArguments cla)
        {
            return cla["--nointeractivefileresolution"] != null ||
                   cla["--nointeractiveresolution"] != null ||
                   cla["--xml"] != null;
        }

        static bool IsInteractiveDirectoryConflictsResolutionDisabled(CommandLineArguments cla)
        {
            return cla["--nointeractivedirectoryresolution"] != null ||
                   cla["--nointeractiveresolution"] != null ||
                   cla["--xml"] != null;
        }

        /// <summary>
        /// Missing or empty text gives Three. Otherwise the text is trimmed and compared ignoring
        /// case: " Manual " gives Merge and "weight" gives Two. Any other text, including a
        /// misspelling, falls back to Three without error.
        /// </summary>
        static MergeStrategy ParseMergeStrategy(string strategyArg)
        {
            if (strategyArg == null || strategyArg == string.Empty)
                return MergeStrategy.Three;

            strategyArg = strategyArg.Trim();

            if (strategyArg.Equals("MANUAL", StringComparison.InvariantCultureIgnoreCase))
                return MergeStrategy.Merge;

            if (strategyArg.Equals("WEIGHT", StringComparison.InvariantCultureIgnoreCase))
                return MergeStrategy.Two;

            return MergeStrategy.Three;
        }
    }
}
