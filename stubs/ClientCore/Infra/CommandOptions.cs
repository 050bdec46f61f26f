// Stand-in for the vendor's client library: option checking, the known option groups and user format strings.
using Codice.Client.Common;

namespace Codice.Client.Commands
{
    public static class CheckCommandOptions
    {
        public const string VALID_OPT_ALL = "--all";
        public const string VALID_OPT_FILTER = "--filter";
        public const string VALID_OPT_FORCE_INTERACTIVE = "--force-interactive";
        public const string VALID_OPT_FORMAT = "--format";
        public const string VALID_OPT_KEEP = "--keep";
        public const string VALID_OPT_NAME = "--name";
        public const string VALID_OPT_OUTPUT_FORMAT = "--format";
        public const string VALID_OPT_POSITION = "--position";
        public const string VALID_OPT_RECURSIVE = "-R";
        public const string VALID_OPT_RECURSIVE_ALIAS = "--recursive";
        public const string VALID_OPT_RECURSIVE_WRONGWAY = "-r";
        public const string VALID_OPT_UNCO_RECURSIVE_WRONGWAY = "-r";
        public const string VALID_OPT_SCRIPT = "--script";
        public const string VALID_OPT_SERVER = "--server";
        public const string VALID_OPT_SILENT = "--silent";
        public const string VALID_OPT_SYMLINK = "--symlink";

        /// <summary>Options every command accepts: the client configuration ones and the comment ones.</summary>
        public static readonly string[] ALWAYS_ALLOWED = new string[]
        {
            "--clientconf", "--server", "--username", "--password", "--workingmode", "--token",
            "-c", "--comment", "--commentsfile",
        };

        /// <summary>
        /// False with an error text naming the first option that is neither in allowed nor always
        /// allowed. A null allowed list means the command takes no options of its own.
        /// </summary>
        public static bool Check(
            CommandLineArguments cla, IEnumerable<string> allowed, out string error)
        {
            error = null;
            if (cla == null)
                return true;

            HashSet<string> valid = new HashSet<string>(ALWAYS_ALLOWED, StringComparer.Ordinal);
            if (allowed != null)
            {
                foreach (string option in allowed)
                    if (option != null)
                        valid.Add(option);
            }

            foreach (string option in cla.GetOptions())
            {
                if (valid.Contains(option))
                    continue;

                error = BaseCommandsLocalization.GetStringOrDefault(
                    BaseCommandsLocalization.Name.InvalidCommandOption,
                    "Unknown option: {0}", option);
                return false;
            }

            return true;
        }
    }

    /// <summary>Groups of options shared by several commands.</summary>
    public static class KnownCommandOptions
    {
        public class OptionGroup
        {
            internal OptionGroup(params string[] options)
            {
                mOptions = options;
            }

            public string[] Options { get { return mOptions; } }

            public void Add(ICollection<string> options)
            {
                foreach (string option in mOptions)
                    if (!options.Contains(option))
                        options.Add(option);
            }

            public bool IsSet(CommandLineArguments cla)
            {
                return mOptions.Any(o => cla[o] != null);
            }

            readonly string[] mOptions;
        }

        public class MachineReadableGroup : OptionGroup
        {
            internal MachineReadableGroup() : base(
                "--machinereadable", "--startlineseparator", "--endlineseparator", "--fieldseparator") { }
        }

        public class SkipInteractiveGroup : OptionGroup
        {
            internal SkipInteractiveGroup() : base("--noinput") { }

            public bool IsIgnoreQuestionsSet(CommandLineArguments cla)
            {
                return cla != null && cla["--noinput"] != null;
            }
        }

        public class MergeEncodingGroup : OptionGroup
        {
            internal MergeEncodingGroup() : base("--encoding", "--resultencoding") { }

            /// <summary>--encoding gives the default encoding, --resultencoding the merge result one.</summary>
            public void Read(Codice.Client.BaseCommands.Merge.MergeResolutionOptions options, CommandLineArguments cla)
            {
                if (options == null || cla == null)
                    return;
                if (cla["--encoding"] != null)
                    options.DefaultEncoding = cla["--encoding"];
                if (cla["--resultencoding"] != null)
                    options.ResultEncoding = cla["--resultencoding"];
            }
        }

        public class MergeComparisonGroup : OptionGroup
        {
            internal MergeComparisonGroup() : base("--comparisonmethod") { }

            public string Read(CommandLineArguments cla)
            {
                return cla == null ? null : cla["--comparisonmethod"];
            }
        }

        public static readonly MachineReadableGroup MachineReadable = new MachineReadableGroup();
        public static readonly SkipInteractiveGroup SkipInterative = new SkipInteractiveGroup();
        public static readonly OptionGroup ApplyLocalChanges = new OptionGroup(
            "-a", "--all", "--dependencies", "-p", "--percentofsimilarity", "--txtsameext", "--binanyext");
        public static readonly MergeEncodingGroup MergeEncoding = new MergeEncodingGroup();
        public static readonly MergeComparisonGroup MergeComparison = new MergeComparisonGroup();
        public static readonly OptionGroup Update = new OptionGroup(
            "--changeset", "--cloaked", "--dontmerge", "--encoding", "--errorformat", "--fast",
            "--forcedetailedprogress", "--format", "--last", "--override", "--recursewk", "--silent",
            "--skipchangedcheck", "--stats", "--verbose", "--xml");
        public static readonly OptionGroup MovedMatching = new OptionGroup(
            "-p", "--percentofsimilarity", "--txtsameext", "--binanyext");
    }
}

namespace Codice.Client.Common
{
    /// <summary>User format strings with named fields ({name}) turned into positional ones ({0}).</summary>
    public static class FormatString
    {
        public const string KEY_POSITION = "position";
        public const string KEY_NAME = "name";
        public const string KEY_OWNER = "owner";
        public const string KEY_FILTER = "filter";
        public const string KEY_TYPE = "type";

        /// <summary>
        /// userFormat with each "{field" of fields replaced by "{index", "{tab}" by a tab and
        /// "{newline}" by a new line; defaultFormat when userFormat is null or empty. Only the
        /// fields that are names (strings that start with a letter) are field names; numbers and
        /// other sample values keep their index.
        /// </summary>
        public static string GetInfoFormatString(
            string userFormat, string defaultFormat, params object[] fields)
        {
            if (string.IsNullOrEmpty(userFormat))
                return defaultFormat;

            string result = userFormat
                .Replace("{tab}", "\t")
                .Replace("{newline}", Environment.NewLine);

            if (fields == null)
                return result;

            // Longer names first, so that "{fullpath" is not taken by "{path".
            var ordered = fields
                .Select((f, i) => new { Name = f as string, Index = i })
                .Where(f => !string.IsNullOrEmpty(f.Name) && char.IsLetter(f.Name[0]))
                .OrderByDescending(f => f.Name.Length);

            foreach (var field in ordered)
            {
                result = ReplaceField(result, field.Name, field.Index);
            }
            return result;
        }

        static string ReplaceField(string format, string name, int index)
        {
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            string token = "{" + name;
            while (true)
            {
                int found = format.IndexOf(token, pos, StringComparison.OrdinalIgnoreCase);
                if (found < 0)
                    break;

                int after = found + token.Length;
                bool endsField = after < format.Length &&
                    (format[after] == '}' || format[after] == ',' || format[after] == ':');
                bool escaped = found > 0 && format[found - 1] == '{';
                sb.Append(format, pos, found - pos);
                if (endsField && !escaped)
                    sb.Append("{").Append(index);
                else
                    sb.Append(token);
                pos = after;
            }
            sb.Append(format, pos, format.Length - pos);
            return sb.ToString();
        }
    }
}
