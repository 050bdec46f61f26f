using System;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Picks the sub-command a parent command runs; the parent's create function reads the
    /// sub-command word and answers null when it names no sub-command.
    /// </summary>
    internal static class SubCommandFactory
    {
        /// <summary>
        /// Null when there are no arguments to choose from (help texts are asked with none) or the
        /// word is unknown. The sub-command shares the parent's console.
        /// </summary>
        internal static BaseConsoleCmd GetSubCommand(
            CommandLineArguments cla,
            BaseConsoleCmd parent,
            Func<CommandLineArguments, BaseConsoleCmd> createSubCommand)
        {
            if (cla == null)
                return null;

            BaseConsoleCmd result = createSubCommand(cla);

            if (result == null || parent == null)
                return result;

            result.CopyConsolePrinter(parent);
            result.CopyConsoleReader(parent);

            return result;
        }
    }
}
