/*
 * Runs the program with no command, an unknown command and the built-in utility commands, checking
 * exit codes and printed text. Most tests make one call and check its output. The shell test runs
 * a command loop on a background task and drives it by writing into a file, using WaitFor to poll
 * the file between steps.
 */
namespace Cm.Tests
{
    /// <summary>The program start and the commands it owns.</summary>
    public class StartTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        [Fact]
        public void NoCommandListsTheEssentialCommands()
        {
            // With no arguments only the essential commands group is listed, and the exit code is
            // 0.
            var (code, output, _) = mCm.Run();
            Assert.Equal(0, code);
            Assert.Contains("Essential commands", output);
            Assert.Contains("checkin", output);
            Assert.DoesNotContain("Administrative commands", output);
        }

        [Fact]
        public void UnknownCommandFails()
        {
            var (code, _, error) = mCm.Run("nosuchcommand");
            Assert.Equal(1, code);
            Assert.Contains("Command 'nosuchcommand' not found", error);
        }

        [Fact]
        public void HelpReachesCommandsAndSubcommands()
        {
            var (code, output, _) = mCm.Run("help");
            Assert.Equal(0, code);
            Assert.Contains("Essential commands", output);

            (code, output, _) = mCm.Run("help", "switch");
            Assert.Equal(0, code);
            Assert.Contains("Switches the workspace", output);

            (code, output, _) = mCm.Run("help", "profile", "create");
            Assert.Equal(0, code);
            Assert.Contains("Creates a connection profile", output);

            (code, _, _) = mCm.Run("help", "nosuchcommand");
            Assert.Equal(1, code);
        }

        [Fact]
        public void ShowCommandsByCategory()
        {
            // --all adds the administrative group, but guid2longs is not listed even though it
            // runs.
            var (code, output, _) = mCm.Run("showcommands", "--all");
            Assert.Equal(0, code);
            Assert.Contains("Administrative commands", output);
            Assert.Contains("location", output);
            Assert.DoesNotContain("guid2longs", output);

            (code, output, _) = mCm.Run("showcommands", "--security");
            Assert.Equal(0, code);
            Assert.Contains("showacl", output);
            Assert.DoesNotContain("checkin", output);
        }

        [Fact]
        public void VersionAndLocation()
        {
            Assert.Equal("1.0.0.0", mCm.Run("version").Out.Trim());
            Assert.EndsWith("cm", mCm.Run("location").Out.Trim());
        }

        [Fact]
        public void CryptRoundTrip()
        {
            // crypt prints the encrypted text after a prefix; --decrypt on that text gives back
            // the input.
            string encrypted = mCm.Run("crypt", "s3cret*").Out.Trim();
            Assert.StartsWith("ENCRYPTED: ", encrypted);
            encrypted = encrypted.Substring("ENCRYPTED: ".Length);
            Assert.NotEqual("s3cret*", encrypted);
            Assert.Equal("DECRYPTED: s3cret*", mCm.Run("crypt", "--decrypt", encrypted).Out.Trim());
        }

        [Fact]
        public void GuidAndLongsRoundTrip()
        {
            string guid = "0f8fad5b-d9cb-469f-a165-70867728950e";
            // guid2longs prints two integers, which may be negative; longs2guid turns them back
            // into the same GUID, and a single integer fails.
            var longs = System.Text.RegularExpressions.Regex.Matches(
                mCm.Run("guid2longs", guid).Out, "-?[0-9]+");
            Assert.Equal(2, longs.Count);
            Assert.Equal(guid, mCm.Run("longs2guid", longs[0].Value, longs[1].Value).Out.Trim());
            Assert.Equal(1, mCm.Run("longs2guid", longs[0].Value).Code);
        }

        [Fact]
        public void WhoAmIOnAConfiguredClient()
        {
            // Configured with the current OS user, whoami reports that same user.
            Assert.Equal(0, mCm.Run("configure", "--language=en", "--workingmode=UPWorkingMode",
                "--username=" + Environment.UserName, "--password=pw", "--server=localhost:8087").Code);
            Assert.Equal(Environment.UserName, mCm.Run("whoami").Out.Trim());
            Assert.DoesNotContain("<server>", mCm.Run("help", "whoami").Out);
        }

        [Fact]
        public void GetLanguage()
        {
            Assert.Equal("<en>", mCm.Run("getlanguage").Out.Trim());
        }

        [Fact]
        public async Task FileShellRunsCommandsUntilExit()
        {
            string file = Path.Combine(mCm.Home, "shell.txt");
            // The shell blocks until exit, so it runs on a worker task; the first wait is for the
            // shell to create its command file.
            var shell = Task.Run(() => mCm.Run("shell", file));
            WaitFor(() => File.Exists(file));

            File.WriteAllText(file, "version");
            // An emptied file shows the command was taken; only then is exit written, and the
            // output includes the version from the first command.
            WaitFor(() => new FileInfo(file).Length == 0);
            File.WriteAllText(file, "exit\n");

            // Limited to 30 seconds so that a hung shell fails the test instead of blocking it.
            var result = await shell.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(0, result.Code);
            Assert.Contains("1.0.0.0", result.Out);
            // A command file in a directory that does not exist makes shell fail with 1.
            Assert.Equal(1, mCm.Run("shell", Path.Combine(mCm.Home, "no", "dir", "f")).Code);
        }

        /// <summary>
        /// Polls up to 300 times, 100 ms apart (about 30 seconds), then asserts once more so that a
        /// timeout fails the test.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }
}
