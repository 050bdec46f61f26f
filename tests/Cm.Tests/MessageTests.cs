/*
 * Runs the program with bad arguments and checks that each error reaches the user as a sentence
 * with the bad value filled in, and that the localization key itself never appears in the output.
 * Each test creates its own process wrapper and disposes it afterwards.
 */
namespace Cm.Tests
{
    /// <summary>Messages come from the localization tables with their values filled in, never as key names.</summary>
    public class MessageTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        /// <summary>
        /// Expects exit code 1 and joins both streams, so a message is found wherever the program
        /// writes it.
        /// </summary>
        string RunFailing(params string[] args)
        {
            var (code, output, error) = mCm.Run(args);
            Assert.Equal(1, code);
            return output + error;
        }

        [Fact]
        public void CommandMessageHasItsValue()
        {
            string text = RunFailing("api", "--port=abc");
            Assert.Contains("The port 'abc' is not a valid number.", text);
            Assert.DoesNotContain("ERRPortWithInvalidNumber", text);
        }

        [Fact]
        public void ExceptionKeyBecomesASentence()
        {
            string text = RunFailing("add", "--filetypesfile=nofile.conf", "foo");
            // The relative file name is expected back as a full path under the home directory, not
            // as it was typed.
            Assert.Contains("The file types file " + Path.Combine(mCm.Home, "nofile.conf") + " does not exist.", text);
            Assert.DoesNotContain("FILE_TYPES_FILE_NOT_FOUND", text);
        }

        [Fact]
        public void ConfigurationMessageHasItsValue()
        {
            string text = RunFailing("configure", "--language=xx");
            Assert.Contains("The language 'xx' is not available.", text);
            Assert.DoesNotContain("LanguageParamIsInvalid", text);
        }
    }
}
