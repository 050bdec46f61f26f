/*
 * Checks that every command the sources register prints its help without an error or an unresolved
 * CMD_ key. It also checks that every help key named in the sources has a line in the English help
 * file, and that a wrong call prints the usage. RepoFile finds the repository root by walking up
 * from the test binaries to the folder holding cm.slnx. Both the sources and the help file are
 * therefore read as they stand in the tree.
 */
using System.Text.RegularExpressions;

namespace Cm.Tests
{
    /// <summary>The help texts of the commands, read from localization/cmhelp.en.txt.</summary>
    public class HelpTextTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        /// <summary>
        /// Each step moves to the parent folder until cm.slnx is found there.
        /// </summary>
        static string RepoFile(string relative)
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "cm.slnx")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }

        [Fact]
        public void EveryCommandAndSubcommandHasHelpText()
        {
            // The source texts feed both scans. The regex takes the first quoted name after new
            // CommandWithName(, skipping an optional leading string.Empty, and each name becomes
            // help <name>; the profile and purge subcommands are added by hand.
            string[] sources = Directory.GetFiles(RepoFile("src/Cm"), "*.cs", SearchOption.AllDirectories)
                .Select(File.ReadAllText).ToArray();
            // The first name of every registration, the start's own commands included.
            var calls = sources.SelectMany(s => Regex.Matches(
                    s, @"new CommandWithName\(\s*(?:string\.Empty\s*,\s*)?""([^""]+)""").Select(m => m.Groups[1].Value))
                .Select(name => new[] { "help", name })
                .Concat(new[] { "list", "create", "delete" }.Select(sub => new[] { "help", "profile", sub }))
                .Concat(new[] { "register", "unregister", "execute", "show", "history" }
                    .Select(sub => new[] { "help", "purge", sub }))
                .ToList();

            // setselector is registered only when the edition allows it, so "not found" is skipped.
            var results = calls.AsParallel().Select(args => (args, result: mCm.Run(args)))
                .Where(r => !r.result.Err.Contains("not found")).ToList();
            // A floor on the count catches a regex that has stopped matching, which would
            // otherwise leave nothing to check.
            Assert.True(results.Count > 130, "registrations not found");
            // Fails on any call that exits non-zero or prints a raw CMD_ key, and lists those
            // command lines.
            Assert.Empty(results.Where(r => r.result.Code != 0 || r.result.Out.Contains("CMD_"))
                .Select(r => string.Join(" ", r.args)));

            // Sub-commands that placeholder parents do not reach yet must have their texts too.
            HashSet<string> texts = File.ReadLines(RepoFile("src/Cm/localization/cmhelp.en.txt"))
                .Select(line => line.Split('=')[0]).ToHashSet();
            // A key must end in an uppercase letter, so strings ending in an underscore are not
            // taken; each key found must then appear before = on some line of the help file.
            var keys = sources.SelectMany(s => Regex.Matches(s, @"""(CMD_(?:DESCRIPTION|USAGE|HELP)_\w*[A-Z])""")
                .Select(m => m.Groups[1].Value)).Distinct();
            Assert.Empty(keys.Except(texts));
        }

        [Fact]
        public void WrongCallPrintsTheUsage()
        {
            // An unknown setting is a wrong call, giving exit code 1 and the usage on standard
            // error.
            var (code, _, error) = mCm.Run("getconfig", "nosuchsetting");
            Assert.Equal(1, code);
            Assert.Contains("Usage:", error);
            Assert.Contains("cm getconfig | gc <setting>", error);
        }
    }
}
