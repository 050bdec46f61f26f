/*
 * Builds the text listing of visible commands, grouped into five sections in a fixed order:
 * Essential, Additional, Administrative, Security, Automation. GetAvailableCommands first filters
 * and measures every command in the requested groups, so all sections share one long-name and one
 * short-name column width. Each section then refilters its own group and prints a title, a column
 * header, a dashed rule and one row per command, sorted by long name. Descriptions are
 * word-wrapped into the room left on the 80-character line.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Codice.Client.Cm
{
    /// <summary>
    /// Orders commands by long name with string.CompareTo, which compares by the current culture
    /// rather than ordinally, so the order can vary with culture.
    /// </summary>
    internal class CommandComparer : IComparer<CommandWithName>
    {
        public int Compare(CommandWithName x, CommandWithName y)
        {
            return x.LongCommandName.CompareTo(y.LongCommandName);
        }
    }

    internal static class AvailableCommands
    {
        /// <summary>
        /// Widths are measured over all requested groups together before any section is printed, so
        /// a long name in one section widens the columns of every section. Sections follow the
        /// fixed order of the checks below, not the order of flags in types. A group with no
        /// visible commands still gets its title and header.
        /// </summary>
        internal static string GetAvailableCommands(
            Dictionary<string, CommandWithName> allCommands, CommandType types)
        {
            StringBuilder availableCommands = new StringBuilder();

            List<CommandWithName> allCommandsByType = GetCommandsByType(allCommands, types);

            int maxLongName = 0;
            int maxShortName = 0;
            GetMaxCommandLengths(ref maxLongName, ref maxShortName, allCommandsByType);

            if (ContainsFlag(types, CommandType.Essential))
            {
                PrintCommandsByType(availableCommands,
                    allCommands, CommandType.Essential, maxLongName, maxShortName);
            }

            if (ContainsFlag(types, CommandType.Additional))
            {
                PrintCommandsByType(availableCommands,
                    allCommands, CommandType.Additional, maxLongName, maxShortName);
            }

            if (ContainsFlag(types, CommandType.Administrative))
            {
                PrintCommandsByType(availableCommands,
                    allCommands, CommandType.Administrative, maxLongName, maxShortName);
            }

            if (ContainsFlag(types, CommandType.Security))
            {
                PrintCommandsByType(availableCommands,
                    allCommands, CommandType.Security, maxLongName, maxShortName);
            }

            if (ContainsFlag(types, CommandType.Automation))
            {
                PrintCommandsByType(availableCommands,
                    allCommands, CommandType.Automation, maxLongName, maxShortName);
            }

            // Any selection other than All gets one more localized line after the sections, and
            // the closing line is appended in every case.
            if (types != CommandType.All)
            {
                availableCommands.AppendLine(
                    CmLocalization.GetString(CmLocalization.Name.CmdListCommandsCommandTypes));
            }

            availableCommands.AppendLine(
                CmLocalization.GetString(CmLocalization.Name.CmdListCommandsEnd));

            return availableCommands.ToString();
        }

        static void PrintCommandsByType(
            StringBuilder builder,
            Dictionary<string, CommandWithName> allCommands,
            CommandType commandType,
            int maxLongName, int maxShortName)
        {
            List<CommandWithName> allCommandsByType =
                GetCommandsByType(allCommands, commandType);

            PrintHeader(builder, commandType, maxLongName, maxShortName);

            PrintCommands(builder, allCommandsByType, maxLongName, maxShortName);
        }

        /// <summary>
        /// Returns the visible commands whose type is fully contained in types, each at most once,
        /// sorted by long name.
        /// </summary>
        static List<CommandWithName> GetCommandsByType(
            Dictionary<string, CommandWithName> allCommands, CommandType types)
        {
            List<CommandWithName> commands = new List<CommandWithName>();

            foreach (CommandWithName c in allCommands.Values)
            {
                // Contains uses the list's default equality, so an entry reached under more than
                // one dictionary key is listed once.
                if (!(c.IsVisible) || commands.Contains(c))
                    continue;

                // The command's own type is the flag being tested, so a command whose type carries
                // several flags is kept only when types includes all of them.
                if (!ContainsFlag(types, c.CommandType))
                    continue;

                commands.Add(c);
            }

            commands.Sort(new CommandComparer());

            return commands;
        }

        /// <summary>
        /// True when every bit of commandType is set in types; for example Essential|Security
        /// contains Security, but Security alone does not contain Essential|Security.
        /// </summary>
        static bool ContainsFlag(CommandType types, CommandType commandType)
        {
            return (types & commandType) == commandType;
        }

        /// <summary>
        /// Only the five single groups handled in GetHeaderString have a title; for any other value
        /// the method returns before writing the column header or the rule.
        /// </summary>
        static void PrintHeader(
            StringBuilder builder, CommandType type,
            int maxLongName, int maxShortName)
        {
            string head = GetHeaderString(type);

            if (string.IsNullOrEmpty(head))
                return;

            // AppendLine on a string that starts and ends with a newline leaves a blank line above
            // and below the title.
            builder.AppendLine(string.Format("\n{0}\n", head));

            string header = string.Format("{0}   {1}   {2}",
                Pretty(CmLocalization.GetString(CmLocalization.Name.LongName), maxLongName),
                Pretty(CmLocalization.GetString(CmLocalization.Name.ShortName), maxShortName),
                CmLocalization.GetString(CmLocalization.Name.Description));

            builder.AppendLine(header);

            builder.AppendLine(new string('-', HEADER_WIDTH));
        }

        static string GetHeaderString(CommandType type)
        {
            switch (type)
            {
                case CommandType.Essential:
                    return CmLocalization.GetString(
                        CmLocalization.Name.CmdListCommandsEssentialHeader);

                case CommandType.Additional:
                    return CmLocalization.GetString(
                        CmLocalization.Name.CmdListCommandsAdditionalHeader);

                case CommandType.Administrative:
                    return CmLocalization.GetString(
                        CmLocalization.Name.CmdListCommandsAdministrativeHeader);

                case CommandType.Security:
                    return CmLocalization.GetString(
                        CmLocalization.Name.CmdListCommandsSecurityHeader);

                case CommandType.Automation:
                    return CmLocalization.GetString(
                        CmLocalization.Name.CmdListCommandsAutomationHeader);
            }

            return string.Empty;
        }

        /// <summary>
        /// Each row is the long name padded to maxLongName, three spaces, the short name padded to
        /// maxShortName, three spaces, then the wrapped description. With widths 12 and 4 the
        /// prefix is 22 characters and each description line gets 80 - 22 = 58 characters.
        /// </summary>
        static void PrintCommands(
            StringBuilder builder,
            List<CommandWithName> commands,
            int maxLongName, int maxShortName)
        {
            // 2 separations x 3 characters
            int nonDescriptionSpaceLength = maxLongName + 3 + maxShortName + 3;

            int spaceLeft = HEADER_WIDTH - nonDescriptionSpaceLength;

            foreach (CommandWithName c in commands)
            {
                string longCommand = Pretty(c.LongCommandName, maxLongName);

                string shortCommand = Pretty(c.ShortCommandName, maxShortName);

                builder.AppendFormat("{0}   {1}   ", longCommand, shortCommand);

                List<string> descriptionLines =
                    SplitInLines(c.Command.GetDescription(null), spaceLeft);

                if (descriptionLines.Count <= 0)
                    continue;

                builder.AppendLine(descriptionLines[0]);

                for (int i = 1; i < descriptionLines.Count; i++)
                {
                    // Continuation lines are indented by the full prefix width, so they start in
                    // the same column as the first description line.
                    builder.Append(' ', nonDescriptionSpaceLength).
                        AppendLine(descriptionLines[i]);
                }
            }
        }

        /// <summary>
        /// Pads on the right to exactly width characters. width must be at least command.Length, or
        /// the string constructor throws ArgumentOutOfRangeException for the negative count;
        /// GetMaxCommandLengths makes the widths large enough for every listed name and both header
        /// labels.
        /// </summary>
        static string Pretty(string command, int width)
        {
            string space = new string(' ', width - command.Length);
            return command + space;
        }

        /// <summary>
        /// Widens num1 and num2 to the longest long and short names. Both columns are also made
        /// wide enough for their localized header labels.
        /// </summary>
        static void GetMaxCommandLengths(
            ref int num1, ref int num2, List<CommandWithName> commands)
        {
            foreach (CommandWithName c in commands)
            {
                if (c.LongCommandName.Length > num1)
                    num1 = c.LongCommandName.Length;

                if (c.ShortCommandName.Length > num2)
                    num2 = c.ShortCommandName.Length;
            }

            string helpShortLabel = CmLocalization.GetString(CmLocalization.Name.ShortName);
            if (helpShortLabel.Length > num2)
                num2 = helpShortLabel.Length;

            string helpLongLabel = CmLocalization.GetString(CmLocalization.Name.LongName);
            if (helpLongLabel.Length > num1)
                num1 = helpLongLabel.Length;
        }

        /// <summary>
        /// Wraps input into pieces of at most len characters, breaking at the last space in each
        /// window, or mid-word when a window has no space. For len 10 and "alpha beta gamma delta",
        /// the window "alpha beta" is followed by a space and is taken whole with that space
        /// skipped. The next window "gamma delt" breaks at its last space, giving "gamma", and the
        /// remaining "delta" fits, so the result is three lines.
        /// </summary>
        static List<string> SplitInLines(string input, int len)
        {
            List<string> result = new List<string>();

            // Input shorter than len is returned as one line, so an empty description becomes a
            // single empty line.
            if (input.Length < len)
            {
                result.Add(input);
                return result;
            }

            int index = 0;

            while (index < input.Length)
            {
                int splitAt = len;
                int end = index;

                // The rest fits in one window: end is set one past the last character, so the
                // final branch below takes the whole remainder and moves index past the end,
                // ending the loop.
                if (index + len >= input.Length)
                {
                    splitAt = input.Length - index;
                    end = index + splitAt;
                }
                else
                {
                    for (int i = 0; i < splitAt; i++)
                    {
                        if (input[index + i] == ' ')
                            end = index + i;
                    }
                }

                // Set when the last space in the window is its final character, so the full
                // window, trailing space included, is taken.
                int endOfString = (end == index + splitAt - 1) ? 1 : 0;

                int nextWord = 0;
                // Set when the character just past the window is a space, so the window ends
                // exactly at a word boundary and that space is skipped.
                if (index + splitAt < input.Length)
                    nextWord = (input[index + splitAt] == ' ') ? 1 : 0;

                if ((endOfString | nextWord) != 0)
                {
                    result.Add(input.Substring(index, splitAt));

                    if (endOfString == 1)
                        index = index + splitAt + 0;
                    else if (nextWord == 1)
                        index = index + splitAt + 1;
                }
                else if (end == index && input[index] != ' ')
                {
                    // No space in the window, so the word is cut at the window edge
                    result.Add(input.Substring(index, splitAt));

                    index = index + splitAt;
                }
                else
                {
                    // Find the last white space in string
                    result.Add(input.Substring(index, (end - index)));

                    // Skip the whitespace
                    index = (end + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Total output width: the length of the dashed rule and the budget from which the
        /// description width is derived.
        /// </summary>
        static int HEADER_WIDTH = 80;
    }
}
