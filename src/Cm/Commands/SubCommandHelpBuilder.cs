/*
 * Each method returns the chosen sub-command's own text alone, with no parent text added. When no
 * sub-command was chosen, it joins the parent's texts instead, and the fuller the request the more
 * is joined: the description alone, then description plus usage, then all three.
 */
using System;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Help texts of a command with sub-commands: those of the chosen sub-command, or the
    /// parent's own when no sub-command was chosen.
    /// </summary>
    internal static class SubCommandHelpBuilder
    {
        internal static string GetDescription(
            BaseConsoleCmd subCommand,
            CommandLineArguments cla,
            string parentDescription)
        {
            if (subCommand == null)
                return parentDescription;

            return subCommand.GetDescription(cla);
        }

        internal static string GetUsage(
            BaseConsoleCmd subCommand,
            CommandLineArguments cla,
            string parentDescription,
            string parentUsage)
        {
            // Parts are joined with Environment.NewLine; e.g. "desc" and "usage" become
            // "desc\nusage" on Unix.
            if (subCommand == null)
                return parentDescription + Environment.NewLine + parentUsage;

            return subCommand.GetUsage(cla);
        }

        internal static string GetHelp(
            BaseConsoleCmd subCommand,
            CommandLineArguments cla,
            string parentDescription,
            string parentUsage,
            string parentHelp)
        {
            if (subCommand == null)
            {
                return parentDescription + Environment.NewLine +
                    parentUsage + Environment.NewLine +
                    parentHelp;
            }

            return subCommand.GetHelp(cla);
        }
    }
}
