/*
 * Asks the user a multiple-choice question on the console and returns the chosen Answer. Ask
 * writes the message, one numbered line per option with its key, and then a prompt. It keeps
 * reading lines until one names an option by number or by key letter, or until an empty line
 * selects the default. Each Answer holds a value, a description, a key taken from the first letter
 * of that description, and a default flag; at most one option may be the default. All output goes
 * through the injected printer and all input through the injected reader.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    class UserMultipleChoiceAnswer
    {
        /// <summary>
        /// Resolves the localized message text and delegates to the string overload.
        /// </summary>
        internal Answer<T> Ask<T>(BaseCommandsLocalization.Name message, params Answer<T>[] options)
        {
            return Ask(BaseCommandsLocalization.GetString(message), options);
        }
        
        internal Answer<T> Ask<T>(string message, params Answer<T>[] options)
        {
            mPrinter.WriteLine(message);
            // If more than one option is marked default, this throws after the message has been
            // written but before any option is listed.
            Answer<T> defaultOption = GetDefaultOption(options);            

            string[] keys = new string[options.Length];
            for (int i = 0; i < options.Length; i++)
            {
                Answer<T> option = options[i];
                // Numbering starts at 1, matching the 1-based lookup in TryGetAnswerByIndex.
                mPrinter.WriteLine(BuildMessage(i+1, option));
                keys[i] = option.Key.ToString();
            }
            
            string prompt = BuildPrompt(keys, defaultOption);
            
            mPrinter.Write(prompt);
            while(true)
            {
                string line = mReader.ReadLine();
                // An empty line, or a null line when the reader has no more input, picks the
                // default option when there is one.
                if (String.IsNullOrEmpty(line) && defaultOption != null)
                {                    
                    return defaultOption;
                }

                // With no default, an empty line just shows the prompt again.
                if (line != null && line.Length == 0)
                {
                    mPrinter.Write(prompt);
                    continue;
                }

                // Only the first character counts, and it is lowercased, so "Yes" and "y" both
                // match key 'y', because keys are stored lowercased by GetFirstLetter.
                char choice = char.ToLower(line[0]);
                Answer<T> answer;

                // A digit is read as a 1-based position and anything else as a key. With three
                // options, "2" picks options[1], while "0" or "9" fail and the prompt is shown
                // again. Because only one digit is read, position selection reaches at most nine
                // options.
                if (Char.IsNumber(choice) ?
                    TryGetAnswerByIndex(options, choice - '0', out answer) :
                    TryGetAnswerByKey(options, choice, out answer))
                {
                    return answer;
                }

                // Input that matches nothing shows the prompt again and waits for another line.
                mPrinter.Write(prompt);
            }
        }

        internal UserMultipleChoiceAnswer(
            IConsolePrinter printer,
            IConsoleReader reader)
        {
            mPrinter = printer;
            mReader = reader;
        }

        static string BuildMessage<T>(int index, Answer<T> answer)
        {
            // Produces lines such as "  2. Skip (s)"; the default option also gets the localized
            // default label, lowercased, in brackets.
            if (!answer.IsDefault)
                return String.Format("  {0}. {1} ({2})", index, answer.Description, answer.Key);

            string defaultMessage = " [" + BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PromptDefaultAnswer).ToLowerInvariant() + "]";

            return String.Format("  {0}. {1} ({2}) {3}",
                index, answer.Description, answer.Key, defaultMessage);
        }

        static string BuildPrompt<T>(string[] keys, Answer<T> defaultOption)
        {
            // Keys are joined with "/", for example "y/n". The default's description goes into the
            // prompt when there is a default; otherwise the wording requires an explicit answer.
            if (defaultOption != null)
            {
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PromptWithDefaultAnswer,
                    String.Join("/", keys), defaultOption.Description);
            }
            
            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PromptWithForceAnswer,
                String.Join("/", keys));
        }

        static bool TryGetAnswerByIndex<T>(Answer<T>[] options, int index, out Answer<T> answer)
        {
            // The index comes from a single digit, so values 0 to 9 reach this point; anything
            // outside 1..Length is rejected.
            if (index < 1 || index > options.Length)
            {
                answer = null;
                return false;
            }

            answer = options[index-1];
            return true;
        }

        static bool TryGetAnswerByKey<T>(Answer<T>[] options, char key, out Answer<T> answer)
        {
            // Matching is by exact character, so two options whose descriptions start with the
            // same letter share a key, and the earlier option wins.
            foreach (Answer<T> option in options)
            {
                if (option.Key == key)
                {
                    answer = option;
                    return true;
                }
            }

            answer = null;
            return false;
        }

        static Answer<T> GetDefaultOption<T>(Answer<T>[] options)
        {
            Answer<T> defaultOption = null;
            // Scans every option so that a second default is detected rather than silently
            // ignored.
            foreach (Answer<T> item in options)
            {
                if (item.IsDefault)
                {
                    if (defaultOption != null)
                        throw new InvalidOperationException("More than one default option defined");
                    defaultOption = item;
                }
            }
            return defaultOption; 
        }

        readonly IConsolePrinter mPrinter;
        readonly IConsoleReader mReader;

        /// <summary>
        /// Immutable option: value, description, key and default flag are fixed at construction.
        /// </summary>
        internal class Answer<T>
        {
            internal char Key { get { return mKey; } }
            internal T Value { get { return mValue; } }
            internal string Description { get { return mDescription; } }
            internal bool IsDefault { get { return mIsDefault; } }

            internal Answer(T value, string description, char key, bool isDefault)
            {
                mValue = value;
                mDescription = description;
                mKey = key;
                mIsDefault = isDefault;
            }

            /// <summary>
            /// Each Build or BuildDefault overload derives the key from the final description text
            /// (literal, localized, or localized with format arguments) and differs only in the
            /// default flag.
            /// </summary>
            internal static Answer<T> Build(T value, string description)
            {
                return new Answer<T>(value, description,
                    GetFirstLetter(description), false);
            }

            internal static Answer<T> BuildDefault(T value, string description)
            {
                return new Answer<T>(value, description,
                    GetFirstLetter(description), true);
            }

            internal static Answer<T> Build(T value, BaseCommandsLocalization.Name description)
            {
                string localizedDescription = BaseCommandsLocalization.GetString(description);
                return new Answer<T>(value, localizedDescription,
                    GetFirstLetter(localizedDescription), false);
            }

            internal static Answer<T> BuildDefault(T value, BaseCommandsLocalization.Name description)
            {
                string localizedDescription = BaseCommandsLocalization.GetString(description);
                return new Answer<T>(value, localizedDescription,
                    GetFirstLetter(localizedDescription), true);
            }

            internal static Answer<T> Build(T value, BaseCommandsLocalization.Name description, params object[] args)
            {
                string localizedDescription = BaseCommandsLocalization.GetString(description, args);
                return new Answer<T>(value, localizedDescription,
                    GetFirstLetter(localizedDescription), false);
            }

            internal static Answer<T> BuildDefault(T value, BaseCommandsLocalization.Name description, params object[] args)
            {
                string localizedDescription = BaseCommandsLocalization.GetString(description, args);
                return new Answer<T>(value, localizedDescription,
                    GetFirstLetter(localizedDescription), true);
            }

            /// <summary>
            /// Returns the first letter character in lower case, skipping digits, spaces and
            /// punctuation, so "3. Abort" gives 'a'. It returns '\0' when the text has no letter,
            /// and such a key never matches typed input.
            /// </summary>
            static char GetFirstLetter(string str)
            {
                string lowerString = str;
                
                for (int i = 0; i < lowerString.Length; i++)
                {
                    if (char.IsLetter(lowerString[i]))
                        return char.ToLower(lowerString[i]);
                }

                return '\0';
            }

            readonly char mKey;
            readonly T mValue;
            readonly string mDescription;
            readonly bool mIsDefault;
        }
    }
}
