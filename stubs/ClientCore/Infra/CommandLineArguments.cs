// Stand-in for the vendor's client library: the parsed command line (command word, options, positional arguments, wildcards).
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Codice.Client.Common
{
    public class CommandLineArguments
    {
        public class WildcardArgument
        {
            public WildcardArgument(string directory, string wildcard)
            {
                Directory = directory;
                Wildcard = wildcard;
            }

            public string Directory { get; private set; }
            public string Wildcard { get; private set; }

            public bool IsUniversalMatch()
            {
                return Wildcard == "*" || Wildcard == "*.*";
            }

            public override string ToString()
            {
                return Path.Combine(Directory, Wildcard);
            }
        }

        /// <summary>
        /// args[0] is the command word; the rest are options (tokens starting with '-' that are
        /// not negative numbers or single-dash paths, with an optional "=value") and positional
        /// arguments.
        /// </summary>
        public CommandLineArguments(string[] args)
        {
            mRaw = args ?? new string[0];
            int start = 0;
            if (mRaw.Length > 0)
            {
                Command = mRaw[0];
                start = 1;
            }

            for (int i = start; i < mRaw.Length; i++)
            {
                string token = mRaw[i];
                if (IsOption(token))
                {
                    int eq = token.IndexOf('=');
                    string name = eq < 0 ? token : token.Substring(0, eq);
                    string value = eq < 0 ? string.Empty : token.Substring(eq + 1);
                    mOptionOrder.Add(name);
                    if (!mOptions.ContainsKey(name))
                        mOptions[name] = value;
                    continue;
                }

                mArguments.Add(token);
            }
        }

        public string Command { get; private set; }

        /// <summary>Value of "--opt=value", "" for a bare "--opt", null when absent.</summary>
        public string this[string option]
        {
            get
            {
                string value;
                if (option != null && mOptions.TryGetValue(option, out value))
                    return value;
                return null;
            }
        }

        public bool ContainsOption(string option)
        {
            return option != null && mOptions.ContainsKey(option);
        }

        public bool TryGetOption(string option, out string value)
        {
            value = this[option];
            return value != null;
        }

        /// <summary>Option names in the order given, each once.</summary>
        public List<string> GetOptions()
        {
            return mOptionOrder.Distinct().ToList();
        }

        public bool IsRecursive()
        {
            return ContainsOption("-R") || ContainsOption("-r") || ContainsOption("--recursive");
        }

        public void DontExpandWildcards()
        {
            mbExpandWildcards = false;
        }

        public bool ExpandsWildcards()
        {
            return mbExpandWildcards;
        }

        /// <summary>The next positional argument, or null at the end. Never reads standard input.</summary>
        public string ReadArgument()
        {
            if (mNextArgument >= mArguments.Count)
                return null;

            mArgumentsRead++;
            return mArguments[mNextArgument++];
        }

        public string PeekArgument()
        {
            if (mNextArgument >= mArguments.Count)
                return null;
            return mArguments[mNextArgument];
        }

        public int ArgumentReadCount()
        {
            return mArgumentsRead;
        }

        public List<string> ReadRemainingArguments()
        {
            List<string> result = new List<string>();
            string arg;
            while ((arg = ReadArgument()) != null)
                result.Add(arg);
            return result;
        }

        /// <summary>
        /// Reads every remaining positional argument as a full path; a wildcard argument is
        /// expanded to the matching entries of its directory unless DontExpandWildcards was called.
        /// </summary>
        public string[] GetPathsFromArguments()
        {
            List<string> result = new List<string>();
            foreach (string arg in ReadRemainingArguments())
            {
                if (mbExpandWildcards && ContainsWildcards(arg))
                {
                    WildcardArgument wildcard = GetWildCardArgument(arg);
                    result.AddRange(GetMatchingItems(new FsReader(), wildcard, true, true, false, false));
                    continue;
                }

                result.Add(Path.GetFullPath(arg));
            }
            return result.ToArray();
        }

        /// <summary>All positional arguments holding wildcards (read or not).</summary>
        public List<WildcardArgument> GetWildCardArguments()
        {
            List<WildcardArgument> result = new List<WildcardArgument>();
            if (!mbExpandWildcards)
                return result;

            foreach (string arg in mArguments)
            {
                if (ContainsWildcards(arg))
                    result.Add(GetWildCardArgument(arg));
            }
            return result;
        }

        /// <summary>
        /// Reads the client-configuration options (--clientconf and the connection options)
        /// without removing them: --clientconf points ClientConfig at another file.
        /// </summary>
        public static bool TryApplyClientConfigurationArguments(
            CommandLineArguments cla, out string error)
        {
            error = null;
            if (cla == null)
                return true;

            string clientConf = cla["--clientconf"];
            if (clientConf == null)
                return true;

            if (clientConf.Length == 0)
            {
                error = "--clientconf needs a file path (--clientconf=<path>)";
                return false;
            }

            try
            {
                string fullPath = Path.GetFullPath(clientConf);
                if (File.Exists(fullPath))
                    ClientConfig.Init(fullPath);
                else
                    ClientConfig.InitAndSetPathForConfigureClient(new ClientConfigData(), fullPath);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public static bool ContainsWildcards(string item)
        {
            if (string.IsNullOrEmpty(item))
                return false;
            return Path.GetFileName(item).IndexOfAny(WILDCARD_CHARS) >= 0;
        }

        public static WildcardArgument GetWildCardArgument(string item)
        {
            string trimmed = item.TrimEnd('/', Path.DirectorySeparatorChar);
            string wildcard = Path.GetFileName(trimmed);
            string dir = trimmed.Substring(0, trimmed.Length - wildcard.Length);
            if (dir.Length == 0)
                dir = ".";
            else if (dir.Length > 1)
                dir = dir.TrimEnd('/', Path.DirectorySeparatorChar);
            return new WildcardArgument(dir, wildcard);
        }

        /// <summary>
        /// The regex for the wildcard in the last component of item, or one matching every name when it has none;
        /// pattern is the item without that component (or the item itself).
        /// </summary>
        public static Regex GetWildcardPattern(string item, out string pattern)
        {
            if (!ContainsWildcards(item))
            {
                pattern = item;
                return WildcardToRegex("*");
            }

            WildcardArgument arg = GetWildCardArgument(item);
            pattern = arg.Directory;
            return WildcardToRegex(arg.Wildcard);
        }

        public static Regex WildcardToRegex(string wildcard)
        {
            string expr = "^" + Regex.Escape(wildcard)
                .Replace("\\*", ".*")
                .Replace("\\?", ".") + "$";
            return new Regex(expr, Codice.Client.Common.PathHelper.IsCaseSensitive()
                ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The entries of the wildcard's directory whose names match; in a workspace (unless
        /// bWorkspace is false) also its controlled items that are no longer on disk.
        /// </summary>
        public static List<string> GetMatchingItems(
            FsReader fsReader,
            WildcardArgument wildcardArg,
            bool bDirectories,
            bool bFiles,
            bool bRecursive,
            bool bWorkspace = true)
        {
            List<string> result = new List<string>();
            if (wildcardArg == null)
                return result;

            Regex regex = WildcardToRegex(wildcardArg.Wildcard);
            CollectMatches(fsReader ?? new FsReader(), Path.GetFullPath(wildcardArg.Directory),
                regex, bDirectories, bFiles, bRecursive, bWorkspace, result);
            return result;
        }

        static void CollectMatches(
            FsReader reader, string dir, Regex regex,
            bool bDirectories, bool bFiles, bool bRecursive, bool bWorkspace, List<string> result)
        {
            IList<FsNode> nodes = reader.GetNodes(dir);
            if (nodes == null)
                return;
            if (bWorkspace)
                nodes = nodes.Concat(Store.PendingWorkspace.GetMissingNodes(dir)).ToList();

            foreach (FsNode node in nodes)
            {
                string full = Path.Combine(dir, node.Name);
                bool matches = regex.IsMatch(node.Name);
                if (matches && ((node.IsDir && bDirectories) || (!node.IsDir && bFiles)))
                    result.Add(full);

                if (bRecursive && node.IsDir && !node.IsSymlink)
                    CollectMatches(reader, full, regex, bDirectories, bFiles, bRecursive, bWorkspace, result);
            }
        }

        static bool IsOption(string token)
        {
            if (string.IsNullOrEmpty(token) || token.Length < 2 || token[0] != '-')
                return false;

            double number;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return false;

            // "-path/" or "-/path": a path to unload (partial configure), not an option.
            return token[1] == '-' || token.Split('=')[0].IndexOfAny(PATH_SEPARATORS) < 0;
        }

        static readonly char[] WILDCARD_CHARS = new char[] { '*', '?' };
        static readonly char[] PATH_SEPARATORS = new char[] { '/', '\\' };

        readonly string[] mRaw;
        readonly Dictionary<string, string> mOptions = new Dictionary<string, string>(StringComparer.Ordinal);
        readonly List<string> mOptionOrder = new List<string>();
        readonly List<string> mArguments = new List<string>();
        int mNextArgument;
        int mArgumentsRead;
        bool mbExpandWildcards = true;
    }

    /// <summary>Splits a command text into tokens the way a shell would (quotes, backslash escapes).</summary>
    public static class ArgumentsParser
    {
        public static string[] ParseArguments(string commandLine)
        {
            List<string> result = new List<string>();
            if (commandLine == null)
                return new string[] { string.Empty };

            StringBuilder current = new StringBuilder();
            bool inToken = false;
            char quote = '\0';

            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];

                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                        continue;
                    }
                    if (c == '\\' && quote == '"' && i + 1 < commandLine.Length &&
                        (commandLine[i + 1] == '"' || commandLine[i + 1] == '\\'))
                    {
                        current.Append(commandLine[++i]);
                        continue;
                    }
                    current.Append(c);
                    continue;
                }

                if (c == '"' || c == '\'')
                {
                    quote = c;
                    inToken = true;
                    continue;
                }

                if (char.IsWhiteSpace(c))
                {
                    if (inToken)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                        inToken = false;
                    }
                    continue;
                }

                if (c == '\\' && i + 1 < commandLine.Length &&
                    (commandLine[i + 1] == '"' || commandLine[i + 1] == '\'' ||
                     char.IsWhiteSpace(commandLine[i + 1])))
                {
                    current.Append(commandLine[++i]);
                    inToken = true;
                    continue;
                }

                current.Append(c);
                inToken = true;
            }

            if (inToken)
                result.Add(current.ToString());

            if (result.Count == 0)
                result.Add(string.Empty);

            return result.ToArray();
        }
    }

    /// <summary>Reading paths from the positional arguments.</summary>
    public static class CommandLinePaths
    {
        /// <summary>Remaining arguments as full paths, wildcards expanded.</summary>
        public static List<string> ReadPaths(CommandLineArguments cla, bool bProcessSymlinks)
        {
            List<string> result = new List<string>();
            string arg;
            while ((arg = cla.ReadArgument()) != null)
            {
                if (cla.ExpandsWildcards() && CommandLineArguments.ContainsWildcards(arg))
                {
                    foreach (string match in CommandLineArguments.GetMatchingItems(
                        new FsReader(), CommandLineArguments.GetWildCardArgument(arg), true, true, false, false))
                        result.Add(GetPath(match, bProcessSymlinks));
                    continue;
                }
                result.Add(GetPath(arg, bProcessSymlinks));
            }
            return result;
        }

        /// <summary>
        /// Remaining arguments as full paths, leaving out the wildcard arguments (the caller gets
        /// them through GetWildCardArguments).
        /// </summary>
        public static List<string> ReadAndFilterPaths(CommandLineArguments cla, bool bProcessSymlinks)
        {
            List<string> result = new List<string>();
            string arg;
            while ((arg = cla.ReadArgument()) != null)
            {
                if (cla.ExpandsWildcards() && CommandLineArguments.ContainsWildcards(arg))
                    continue;
                result.Add(GetPath(arg, bProcessSymlinks));
            }
            return result;
        }

        public static string GetPath(string path, bool bProcessSymlinks)
        {
            return bProcessSymlinks ? Platform.GetSymLinkPath(path) : Platform.GetPath(path);
        }
    }
}
