/*
 * Runs a query command against a repository and shows the result. Execute checks the options and
 * picks the repository, either from --repository or from the workspace at the current directory.
 * It joins the remaining arguments into the query text and rewrites SolveUser(...) and
 * SolvePath(...) calls into SEID literals and item ids. It sends the query to the server, then
 * replaces values in the columns named by --solveuser and --solvepath with user names and paths.
 * The result is written as XML or printed as text. The two column lists are shared instance state:
 * Execute fills them before SubstituteValuesInDataSet reads them.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Data;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.BaseCommands;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Receives the text captured inside the parentheses of a matched call and returns the text
    /// that replaces the whole call.
    /// </summary>
    delegate string SolveParameterDelegate(string param);

    internal class QueryCmd : BaseConsoleCmd, ICommand
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_QUERY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_QUERY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_QUERY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside this list stops the command with exit code 1 before the
            // repository or query is touched.
            string[] allowedOptions = { "--outputfile", "--solveuser", "--solvepath",
                                        "--columnwidth", "--repository", "--nocolumnname",
                                        "--columnseparator"};
            string invalidOption;
            if (!CheckCommandOptions.Check(cla, allowedOptions, out invalidOption))
            {
                notifier.NotifyError(invalidOption);
                return 1;
            }

            string repSpec = cla["--repository"];

            RepositoryInfo repInfo = null;
            // Without --repository, the current directory must lie in a workspace; otherwise the
            // command fails with exit code 1.
            if (repSpec == null)
            {
                // Infer the repository from the path only in case that we
                // are doing a query on a joined workspace and no repository
                // is specified
                repInfo = CmConnection.Get().GetWorkspaceTreeHandler().
                    GetRepositoryFromPath(Platform.GetPath(CurrentDirectory.Get()));

                if (repInfo == null)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.OperationAllowedOnlyOnWorkspace));
                    return 1;
                }
            }
            else
            {
                repInfo = BuildBaseCommands().GetRepositoryInfo(
                    repSpec, UnityOrgResolver); 
            }

            string query = string.Empty;

            string buffer;
            // Each remaining argument is appended with a trailing space, so the arguments "find"
            // and "changeset" become "find changeset ".
            while ((buffer = cla.ReadArgument()) != null)
            {
                query += buffer + " ";
            }

            // The lists are cleared and refilled here on each run, before
            // SubstituteValuesInDataSet uses them to choose which columns to rewrite.
            ReadColumns(cla["--solveuser"], mUserColumnsToSolve);
            ReadColumns(cla["--solvepath"], mItemIdColumnsToSolve);

            // Zero arguments read means no query text was given, so usage is printed instead.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            DataSet res = null;

            try
            {
                WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

                // Parsing sits inside the try so that an unknown user or path, which throws
                // CmException, becomes an error message and exit code 1.
                query = Parse(query);
                res = SubstituteValuesInDataSet(repInfo, wkInfo,
                    CmConnection.Get().GetItemHandler(repInfo.Server).ExecuteQuery(
                        repInfo.Id, query));
            }
            catch (Exception e)
            {
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(e.Message));
                return 1;
            }

            // A null result set counts as success with nothing to show.
            if (res == null)
                return 0;

            if (cla["--outputfile"] != null)
            {
                // The XML already holds the substituted names and paths; the column width, column
                // name and separator options do not affect it.
                res.WriteXml(cla["--outputfile"]);
                return 0;
            }

            PrintDataSet(notifier, res, cla["--columnwidth"],
                cla["--nocolumnname"] == null, cla["--columnseparator"]);

            return 0;
        }

        /// <summary>
        /// Splits a comma list and trims each entry, so " owner, item" gives "owner" and "item"; a
        /// null list leaves the result empty.
        /// </summary>
        static void ReadColumns(string list, List<string> result)
        {
            result.Clear();

            if (list == null)
                return;

            string[] aux = list.Split(',');
            foreach (string column in aux)
                result.Add(column.Trim());
        }

        /// <summary>
        /// Copies the server's plasticTable into a new table of the same name inside a
        /// "queryResult" set. Values in the chosen user and item id columns are replaced as they
        /// are copied. The new columns are created without a type, so they take the default string
        /// type.
        /// </summary>
        DataSet SubstituteValuesInDataSet(
            RepositoryInfo repInfo, WorkspaceInfo wkInfo, DataSet ds)
        {
            if (ds == null)
                return null;

            List<int> userColumnIndices = GetIndices(ds, mUserColumnsToSolve);
            List<int> itemIdColumnsIndices = GetIndices(ds, mItemIdColumnsToSolve);

            DataTable dstTable = ds.Tables["plasticTable"];

            DataTable rawDataTable = new DataTable("plasticTable");
            rawDataTable.Locale = CultureInfo.InvariantCulture;

            foreach (DataColumn column in dstTable.Columns)
            {
                rawDataTable.Columns.Add(new DataColumn(column.ColumnName));
            }

            foreach (DataRow currentRow in dstTable.Rows)
            {
                object[] data = new object[rawDataTable.Columns.Count];

                for (int i = 0; i < dstTable.Columns.Count; i++)
                {
                    // User columns are checked first, so a column named in both lists is resolved
                    // as a user.
                    if (userColumnIndices.Contains(i))
                    {
                        data[i] = SolveUserSid(currentRow[i].ToString());
                        continue;
                    }

                    if (itemIdColumnsIndices.Contains(i))
                    {
                        string path = SolveItemId(repInfo, wkInfo,
                            currentRow[i].ToString());
                        // An item with no path is shown as the localized ItemIdResolved text
                        // rather than an empty cell.
                        data[i] = string.IsNullOrEmpty(path) ? 
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.ItemIdResolved) : path;
                        continue;
                    }

                    data[i] = currentRow[i];
                }

                rawDataTable.Rows.Add(data);
            }

            DataSet rawDataSet = new DataSet("queryResult");
            rawDataSet.Locale = CultureInfo.InvariantCulture;

            rawDataSet.Tables.Add(rawDataTable);
            return rawDataSet;
        }

        /// <summary>
        /// Compares names case-insensitively, so "OWNER" matches a column "owner". A name given
        /// twice adds its index twice, which is harmless because callers only use Contains.
        /// </summary>
        static List<int> GetIndices(DataSet ds, List<string> columnNames)
        {
            List<int> indices = new List<int>();

            DataTable table = ds.Tables["plasticTable"];

            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];

                foreach (string columnToSolve in columnNames)
                {
                    if (columnToSolve.ToLower() == column.ColumnName.ToLower())
                        indices.Add(i);
                }
            }

            return indices;
        }

        static void PrintDataSet(ICmdNotifier notifier, DataSet ds, string columnWidth,
            bool bPrintColumnName, string separator)
        {
            // default format for each column
            string strFormat = "{0}";

            // print a separator before each column name or not
            bool printSeparator = true;

            // Without a separator, each value is left-aligned and padded to a fixed width. The
            // default width of 15 gives "{0,-15}", so "id" is followed by 13 spaces. Longer values
            // are not cut. A width that is not a number makes int.Parse throw.
            if (string.IsNullOrEmpty(separator))
            {
                // set a default value
                int nWidth = 15;

                // if we got a width as a parameter, let's use it
                if (columnWidth != null)
                    nWidth = int.Parse(columnWidth);

                strFormat = "{0," + "-" + nWidth.ToString() + "}";
                printSeparator = false;
            }

            DataTable dt = ds.Tables["plasticTable"];

            // print column names?
            if (bPrintColumnName)
            {
                // set up a empty string
                string strTemp = string.Empty;

                // concat strings
                foreach (DataColumn dc in dt.Columns)
                {
                    strTemp += string.Format(strFormat, dc.ColumnName);
                }

                notifier.NotifyMessage(strTemp);
            }

            // Holds the index of the last column, so the separator goes only between values: three
            // columns with ";" print "a;b;c".
            int nColumnCount = dt.Columns.Count - 1;

            foreach (DataRow dr in dt.Rows)
            {
                // set up a empty string
                string strTemp = string.Empty;

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strTemp += string.Format(strFormat, dr[i].ToString());

                    if (printSeparator)
                    {
                        // if we aren't in the last column, add the separator
                        if (i != nColumnCount)
                            strTemp += separator;
                    }
                }

                notifier.NotifyMessage(strTemp);
            }
        }

        /// <summary>
        /// Parses the cell text as a long and asks for the last path of that single item, taking
        /// the first entry of the returned array.
        /// </summary>
        static string SolveItemId(
            RepositoryInfo repInfo, WorkspaceInfo wkInfo, string itemId)
        {
            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            long id = long.Parse(itemId);
            return wkTreeHandler.GetItemLastPath(repInfo, wkInfo, new long[] { id })[0];
        }

        /// <summary>
        /// Replaces the SolveUser calls first and then the SolvePath calls. Each pattern allows
        /// spaces before "(" and captures everything up to the first ")", so "owner = SolveUser
        /// (john)" becomes "owner = " followed by the quoted SEID.
        /// </summary>
        static string Parse(string query)
        {
            query = SubstituteRegularExpression(
                "SolveUser[ ]*[(]([^)]+)[)]", query, SolveUserName);

            return SubstituteRegularExpression(
                "SolvePath[ ]*[(]([^)]+)[)]", query, SolvePath);
        }

        /// <summary>
        /// Normalizes the path for the platform and looks it up in the workspace tree. The item
        /// id's digits replace the call in the query. A path with no node throws ITEM_NOT_FOUND.
        /// </summary>
        static string SolvePath(string path)
        {
            path = Platform.GetPath(path);
            WorkspaceTreeNode node =
                CmConnection.Get().GetWorkspaceTreeHandler().WkGetWorkspaceTreeNode(path);

            if (node == null)
                throw new CmException("ITEM_NOT_FOUND", new object[] { path });

            return node.RevInfo.ItemId.ToString();
        }

        /// <summary>
        /// Asks for the name using the SEID built with the flag false, then with the flag true. An
        /// unknown SEID throws instead of printing the raw value.
        /// </summary>
        static string SolveUserSid(string sid)
        {
            string name = UserInfo.Get().GetNameFromSeidOnDefaultServer(new SEID(sid, false));

            if (string.IsNullOrEmpty(name))
                name = UserInfo.Get().GetNameFromSeidOnDefaultServer(new SEID(sid, true));

            if (string.IsNullOrEmpty(name))
                throw new CmException("SECURITY_USER_GROUP_UNKNOWN", new object[] { sid });

            return name;
        }

        /// <summary>
        /// Looks up the SEID with the flag false, then with the flag true, and throws if neither
        /// lookup finds one.
        /// </summary>
        static string SolveUserName(string name)
        {
            SEID seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(name, false);

            if (seid == null)
                seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(name, true);

            if (seid == null)
                throw new CmException("SECURITY_USER_GROUP_UNKNOWN", new object[] { name });

            // The owner columns hold the SEID data, so it goes into the query as a string literal.
            return "'" + seid.Data.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Each pass replaces every occurrence of the matched text, then searches again from the
        /// start until nothing matches. The loop ends only because the solvers return digits or
        /// quoted SEIDs, which cannot match the pattern again.
        /// </summary>
        static string SubstituteRegularExpression(
            string pattern, string query, SolveParameterDelegate solver)
        {
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);

            Match m = r.Match(query);

            while (m.Success)
            {
                query = query.Replace(m.Value, solver(m.Groups[1].ToString()));

                m = r.Match(query);
            }

            return query;
        }

        /// <summary>
        /// Names of the result columns whose SEID values are shown as user names; filled from
        /// --solveuser.
        /// </summary>
        List<string> mUserColumnsToSolve = new List<string>();
        /// <summary>
        /// Names of the result columns whose item ids are shown as paths; filled from --solvepath.
        /// </summary>
        List<string> mItemIdColumnsToSolve = new List<string>();
    }
}
