/*
 * Presents access tokens on the console in one of two ways: a borderless, header-less two-column
 * Spectre.Console table per token, or one notifier message per token built from a user format
 * string. TranslateAccessTokenFormatString must run on that string first, turning named
 * placeholders into indexes 0 to 5, because the format-string methods pass id, description, owner,
 * creation date, expiration date and last-use date in that fixed order. NeedsToSolveOwner lets a
 * caller skip resolving the owner name when the format does not show it.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Spectre.Console;
using Spectre.Console.Rendering;

namespace Codice.Client.Cm.Commands
{
    internal static class RenderAccessTokenInfo
    {
        internal static void SingleAsTable(
            AccessTokenInfo accessTokenInfo,
            string solvedOwner,
            string dateFormat)
        {
            AnsiConsole.Write(BuildTable(accessTokenInfo, solvedOwner, dateFormat));
        }

        internal static void MultipleAsTable(
            List<AccessTokenInfo> accessTokenInfos,
            string solvedOwner,
            string dateFormat)
        {
            foreach (AccessTokenInfo info in accessTokenInfos)
            {
                // A blank line follows every table, including the last one, so consecutive tokens
                // stay visually separate.
                AnsiConsole.Write(BuildTable(info, solvedOwner, dateFormat));
                AnsiConsole.WriteLine();
            }
        }

        internal static void SingleWithFormatString(
            AccessTokenInfo accessTokenInfo,
            string solvedOwner,
            string translatedFormatString,
            ICmdNotifier notifier)
        {
            // A null or empty format prints nothing at all, not even an empty line.
            if (string.IsNullOrEmpty(translatedFormatString))
                return;

            // Arguments are positional and must match the indexes produced by
            // TranslateAccessTokenFormatString. Dates are converted to local time here, but unlike
            // the table path, MinValue and MaxValue are printed as dates rather than the unlimited
            // text. An index above 5 makes string.Format throw FormatException.
            notifier.NotifyMessage(string.Format(
                translatedFormatString,
                accessTokenInfo.Id,
                accessTokenInfo.Description,
                solvedOwner,
                accessTokenInfo.UtcTimeStamp.ToLocalTime(),
                accessTokenInfo.ExpirationUtcTimeStamp.ToLocalTime(),
                accessTokenInfo.LastUseUtcTimeStamp.ToLocalTime()));
        }

        internal static void MultipleWithFormatString(
            List<AccessTokenInfo> accessTokenInfos,
            string solvedOwner,
            string translatedFormatString,
            ICmdNotifier notifier)
        {
            if (string.IsNullOrEmpty(translatedFormatString))
                return;

            foreach (AccessTokenInfo info in accessTokenInfos)
            {
                notifier.NotifyMessage(string.Format(
                    translatedFormatString,
                    info.Id,
                    info.Description,
                    solvedOwner,
                    info.UtcTimeStamp.ToLocalTime(),
                    info.ExpirationUtcTimeStamp.ToLocalTime(),
                    info.LastUseUtcTimeStamp.ToLocalTime()));
            }
        }

        internal static string TranslateAccessTokenFormatString(
            string formatString, string dateFormat)
        {
            if (string.IsNullOrEmpty(formatString))
                return string.Empty;

            // For data fields only the opening brace and keyword are replaced, so the closing
            // brace and any suffix survive. Example: "{id}{tab}{creationdate}" with dateFormat
            // "yyyy-MM-dd" becomes "{0}", a tab character, then "{3:yyyy-MM-dd}". Tab and newline
            // keywords are matched together with their closing brace. Replace is ordinal, so the
            // keywords are case-sensitive.
            return formatString
                .Replace("{" + TAB_KEYWORD + "}", "\t")
                .Replace("{" + NEW_LINE_KEYWORD + "}", System.Environment.NewLine)
                .Replace("{" + ID_KEYWORD, "{0")
                .Replace("{" + DESCRIPTION_KEYWORD, "{1")
                .Replace("{" + OWNER_KEYWORD, "{2")
                .Replace("{" + CREATION_DATE_KEYWORD, GetDateFormatParam(3, dateFormat))
                .Replace("{" + EXPIRATION_DATE_KEYWORD, GetDateFormatParam(4, dateFormat))
                .Replace("{" + LAST_USE_DATE_KEYWORD, GetDateFormatParam(5, dateFormat));
        }

        static string GetDateFormatParam(int paramIndex, string dateFormat)
        {
            // With no date format, the index is left bare, so string.Format uses the DateTime
            // default text.
            if (!string.IsNullOrEmpty(dateFormat))
                return "{" + paramIndex.ToString() + ":" + dateFormat;

            return "{" + paramIndex.ToString();
        }

        internal static bool NeedsToSolveOwner(string format)
        {
            // Matches either the keyword form or an already positional {2}.
            return
                format.IndexOf("{" + OWNER_KEYWORD + "}") >= 0 ||
                format.IndexOf("{2}") >= 0;
        }

        static IRenderable BuildTable(
            AccessTokenInfo accessTokenInfo,
            string solvedOwner,
            string dateFormat)
        {
            Table table = new Table().HideHeaders().
                AddColumn(new TableColumn("Field name").Alignment(Justify.Right)).
                AddColumn(new TableColumn("Field Value"));

            table.Border(TableBorder.None);

            AddRow(table, BaseCommandsLocalization.Name.TOKEN_ID,
                accessTokenInfo.Id.ToString());

            AddRow(table, BaseCommandsLocalization.Name.TOKEN_DESCRIPTION,
                accessTokenInfo.Description);

            // Falls back to the raw owner data when no resolved name was supplied.
            AddRow(table, BaseCommandsLocalization.Name.TOKEN_OWNER,
                string.IsNullOrEmpty(solvedOwner) ? accessTokenInfo.Owner.Data : solvedOwner);

            AddDateRow(table, BaseCommandsLocalization.Name.TOKEN_CREATION_DATE,
                accessTokenInfo.UtcTimeStamp, dateFormat);

            AddDateRow(table, BaseCommandsLocalization.Name.TOKEN_EXPIRATION_DATE,
                accessTokenInfo.ExpirationUtcTimeStamp, dateFormat);

            AddDateRow(table, BaseCommandsLocalization.Name.TOKEN_LAST_USE_DATE,
                accessTokenInfo.LastUseUtcTimeStamp, dateFormat);

            return table;
        }

        static void AddDateRow(
            Table table, BaseCommandsLocalization.Name key,
            DateTime value, string dateFormat)
        {
            // MinValue and MaxValue both show the localized unlimited text. An empty dateFormat
            // gives the default DateTime text.
            string formattedDate = value == DateTime.MinValue || value == DateTime.MaxValue ?
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.STR_UNLIMITED) :
                value.ToLocalTime().ToString(dateFormat);

            AddRow(table, key, formattedDate);
        }

        static void AddRow(Table table, BaseCommandsLocalization.Name key, string value)
        {
            // Both cells are escaped, so square brackets in names or descriptions show literally
            // instead of being parsed as Spectre markup. Only the label is wrapped in bold.
            table.AddRow(new Markup(
                    "[bold]" +
                    BaseCommandsLocalization.GetString(key).EscapeMarkup() +
                    "[/]"
                ),
                new Markup(value.EscapeMarkup()));
        }

        const string TAB_KEYWORD = "tab";
        const string NEW_LINE_KEYWORD = "newline";
        const string ID_KEYWORD = "id";
        const string DESCRIPTION_KEYWORD = "description";
        const string OWNER_KEYWORD = "owner";
        const string CREATION_DATE_KEYWORD = "creationdate";
        const string EXPIRATION_DATE_KEYWORD = "expirationdate";
        const string LAST_USE_DATE_KEYWORD = "lastusedate";
    }
}
