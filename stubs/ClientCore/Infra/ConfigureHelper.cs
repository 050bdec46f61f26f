// Stand-in for the vendor's client library: console questions used by the configuration commands, and a serializable id list.
using Codice.Client.Common;

namespace Codice.CM.ConfigureHelper
{
    public static class ConfigureHelper
    {
        /// <summary>Asks for one of the available languages; an empty answer or end of input gives "en".</summary>
        public static string GetLanguage(IConsoleReader reader)
        {
            string[] cultures = Localization.GetAvailableCultures();
            while (true)
            {
                Console.Write(ConfigureHelperLocalization.GetString(ConfigureHelperLocalization.Name.SelectLanguage)
                    + " (" + string.Join(", ", cultures) + ") [en]: ");
                string answer = ReadLine(reader);
                if (string.IsNullOrWhiteSpace(answer))
                    return "en";
                answer = answer.Trim();
                foreach (string culture in cultures)
                    if (string.Equals(Localization.GetCultureId(culture), answer, StringComparison.OrdinalIgnoreCase))
                        return Localization.GetCultureId(culture);
                Console.WriteLine(ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidLanguage, answer));
            }
        }

        /// <summary>
        /// Prints prompt and reads an answer, asking again while it is empty and bAllowEmpty is
        /// false. End of input gives "".
        /// </summary>
        public static string GetValue(string prompt, bool bAllowEmpty, bool bIsPassword, IConsoleReader reader)
        {
            while (true)
            {
                Console.Write(prompt);
                string answer = bIsPassword && reader == null
                    ? Codice.Utils.ConsoleUtils.ReadPassword()
                    : ReadLine(reader);
                if (answer == null)
                    return string.Empty;
                if (answer.Length > 0 || bAllowEmpty)
                    return answer;
            }
        }

        /// <summary>y/yes or n/no; an empty answer gives bDefaultYes; end of input gives false.</summary>
        public static bool GetYesOrNoAnswer(string question, bool bDefaultYes, IConsoleReader reader)
        {
            while (true)
            {
                Console.Write(question + (bDefaultYes ? " (Y/n) " : " (y/N) "));
                string answer = ReadLine(reader);
                if (answer == null)
                    return false;
                answer = answer.Trim().ToLowerInvariant();
                if (answer.Length == 0)
                    return bDefaultYes;
                if (answer == "y" || answer == "yes")
                    return true;
                if (answer == "n" || answer == "no")
                    return false;
            }
        }

        static string ReadLine(IConsoleReader reader)
        {
            return reader != null ? reader.ReadLine() : Console.ReadLine();
        }
    }
}

namespace Codice.CM.Common.Serialization
{
    /// <summary>A list of object ids sent to a server.</summary>
    public class LongArray
    {
        public LongArray() : this(new long[0]) { }

        public LongArray(long[] values)
        {
            Values = values ?? new long[0];
        }

        public long[] Values { get; set; }

        public int Count { get { return Values.Length; } }

        public long[] ToArray()
        {
            return (long[])Values.Clone();
        }
    }
}
