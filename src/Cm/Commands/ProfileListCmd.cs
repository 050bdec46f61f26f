/*
 * Lists the saved server profiles one line each, using either a default aligned layout or a
 * --format template. The template's named placeholders are rewritten into composite format
 * indexes. Each profile becomes a PrintableServerProfileRow holding the profile and a user name,
 * which is resolved only when the format shows the user. Rows are numbered from 1 in the order
 * GetPersistentProfiles returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ProfileListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] supportedOptions = { "--format" };

            if (!CheckCommandOptions.Check(cla, supportedOptions, out string notSupportedOption))
            {
                notifier.NotifyError(notSupportedOption);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string outputFormat = cla["--format"];
            // No --format means the default layout, which always includes the user column.
            bool isDefaultFormat = outputFormat == null;
            bool userIsIncludedInFormat =
                isDefaultFormat ||
                PrintableServerProfileRow.FormatIncludesUser(outputFormat);

            ServerProfile[] serverProfiles = CmConnection.Get().GetProfileManager().GetPersistentProfiles();

            // With no profiles the zero-count message appears only for the default format, so a
            // custom format prints nothing and still returns 0.
            if (serverProfiles == null || serverProfiles.Length == 0)
            {
                if (isDefaultFormat)
                    notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ListProfilesZeroCount));

                return 0;
            }

            // User-name resolution is skipped when the template has no user placeholder; rows then
            // carry an empty user string.
            UserNameResolver resolver = userIsIncludedInFormat
                ? new UserNameResolver() : null;

            List<PrintableServerProfileRow> tableData = serverProfiles
                .Select(profile => PrintableServerProfileRow.Build(profile, resolver))
                .ToList();

            string outputFormatStr = PrintableServerProfileRow.ConvertRowFormatToFormatString(
                    isDefaultFormat ?
                        PrintableServerProfileRow.BuildDefaultRowFormat(tableData) : outputFormat);

            for (int it = 0; it < tableData.Count; it++)
            {
                PrintableServerProfileRow row = tableData[it];

                // Rows are numbered from 1, matching the 1-based index that profile delete
                // accepts.
                notifier.NotifyMessage(row.Format(it + 1, outputFormatStr));
            }

            return 0;
        }

        class PrintableServerProfileRow
        {
            /// <summary>
            /// Build a row for the output table with a server profile and its resolved user name.
            /// </summary>
            internal static PrintableServerProfileRow Build(
                ServerProfile serverProfile,
                UserNameResolver resolver)
            {
                // The resolver gets the working mode converted from the profile's stored string,
                // together with its security config and server.
                string solvedUserName = resolver == null ? string.Empty :
                    resolver.GetUserName(
                        SEIDWorkingModeConverter.GetEnumWorkingMode(serverProfile.WorkingMode),
                        serverProfile.SecurityConfig,
                        serverProfile.Server);

                return new PrintableServerProfileRow(
                    serverProfile, solvedUserName);
            }

            internal static bool FormatIncludesUser(string format)
            {
                // Checks both the named "{user" form and the numeric "{3" form, since either ends
                // up as argument 3 in Format.
                return format.IndexOf("{" + PROFILE_USER_KEYWORD) >= 0 ||
                    format.IndexOf("{3") >= 0;
            }

            /// <summary>
            /// Build a default row format that will look nice and readable by measuring the table data.
            /// </summary>
            internal static string BuildDefaultRowFormat(List<PrintableServerProfileRow> tableData)
            {
                // The index column width is the digit count of the row count: 12 rows give
                // floor(log10(12) + 1) = floor(2.08) = 2. The list is non-empty here, so Log10
                // never sees 0.
                int indexColumnWidth = (int)Math.Floor(Math.Log10(tableData.Count) + 1d);
                int serverColumnWidth = tableData.Max(p => ResolveServer.ToDisplayString(
                    p.mServerProfile.Server).Length);
                int userColumnWidth = tableData.Max(p => p.mSolvedUserName.Length);

                // Doubled braces are literal braces; the negative width left-aligns the server
                // while index and user are right-aligned. With 12 rows, a longest server of 20
                // chars and a longest user of 5, the result is "{index,2}  {server,-20}  {user,5}
                // {workingmode}".
                return string.Format("{{index,{0}}}  {{server,-{1}}}  {{user,{2}}}  {{workingmode}}",
                    indexColumnWidth,
                    serverColumnWidth,
                    userColumnWidth);
            }

            internal static string ConvertRowFormatToFormatString(string formatStr)
            {
                // Only the opening "{keyword" is replaced, so alignment and format specs after it
                // survive: "{index,2}  {server,-20}" becomes "{0,2}  {2,-20}". Tab and newline are
                // replaced as whole tokens. The numbers follow the argument order in Format: 0
                // index, 1 name, 2 server, 3 user, 4 working mode, 5 security config.
                return formatStr
                    .Replace("{" + TAB_KEYWORD + "}", "\t")
                    .Replace("{" + NEW_LINE_KEYWORD + "}", Environment.NewLine)
                    .Replace("{" + PROFILE_INDEX_KEYWORD, "{0")
                    .Replace("{" + PROFILE_NAME_KEYWORK, "{1")
                    .Replace("{" + PROFILE_SERVER_KEYWORD, "{2")
                    .Replace("{" + PROFILE_USER_KEYWORD, "{3")
                    .Replace("{" + PROFILE_WORKING_MODE_KEYWORD, "{4")
                    .Replace("{" + PROFILE_SECURITY_CONFIG_KEYWORD, "{5");
            }

            PrintableServerProfileRow(
                ServerProfile profile,
                string solvedUserName)
            {
                mServerProfile = profile;
                mSolvedUserName = solvedUserName;
            }

            internal string Format(int index, string formatStr)
            {
                // The server goes through ToDisplayString, the same form BuildDefaultRowFormat
                // measured, so the default column widths fit.
                return string.Format(formatStr,
                    index,
                    mServerProfile.Name,
                    ResolveServer.ToDisplayString(mServerProfile.Server),
                    mSolvedUserName,
                    mServerProfile.WorkingMode,
                    mServerProfile.SecurityConfig);
            }

            readonly ServerProfile mServerProfile;
            readonly string mSolvedUserName;

            const string TAB_KEYWORD = "tab";
            const string NEW_LINE_KEYWORD = "newline";

            const string PROFILE_INDEX_KEYWORD = "index";
            const string PROFILE_NAME_KEYWORK = "name";
            const string PROFILE_SERVER_KEYWORD = "server";
            const string PROFILE_USER_KEYWORD = "user";
            const string PROFILE_WORKING_MODE_KEYWORD = "workingmode";
            const string PROFILE_SECURITY_CONFIG_KEYWORD = "securityconfig";
        }
    }
}
