/*
 * Runs a query typed on the command line. It turns off wildcard expansion, validates the options,
 * and rebuilds the query text from the command word plus every remaining argument. It runs the
 * query through FindQueryCmdImpl, then prints each repository's result with a QueryFormatter or an
 * XmlQueryFormatter, calling prefix, per-repository results, and suffix in that order. The time
 * taken to run the query and to format it is logged, and a record total is printed only for plain
 * console output without --nototal.
 */
using System;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Cm.Commands
{
    internal class FindQueryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FIND");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FIND");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FIND");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Called before any argument is read, so it applies to every query word read below.
            cla.DontExpandWildcards();
            var wkInfo = GetCurrentWorkspace(false);

            string[] validOptions = {
              "--format", "--dateformat", "--nototal", "--xml", "-x",
              "--file", "--encoding"};

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }
            
            string format = cla["--format"];
            string dateformat = cla["--dateformat"];
            string outputFile = cla["--file"];

            // Decided from --file alone, before --xml may set outputFile; XML output without
            // --file still counts as console output, but showTotal is already false in that case.
            bool writeToConsole = outputFile == null;
            bool writeXml = cla["--xml"] != null || cla["-x"] != null;
            // The value of --xml is preferred over that of -x. For example, --xml out.xml gives
            // outputFile out.xml, while a bare -x leaves it null.
            if (string.IsNullOrEmpty(outputFile) && writeXml)
                outputFile = !string.IsNullOrEmpty(cla["--xml"]) ? cla["--xml"] :
                    (string.IsNullOrEmpty(cla["-x"]) ? null : cla["-x"]);

            bool showTotal = cla["--nototal"] == null && !writeXml;

            string encodingName = cla["--encoding"];
            System.Text.Encoding encoding = null;
            // UTF-8 is the default only for XML written to a file; --encoding overrides it in
            // every case.
            if (outputFile != null && writeXml)
                encoding = System.Text.Encoding.UTF8;

            if (encodingName != null)
            {
                encoding = XmlOutputSerializer.GetEncoding(encodingName);
            }

            if (writeXml && format != null)
                throw new CmException("FORMAT_AND_XML_MODIFIERS_INCOMPATIBLE");

            // For example, with command word find and the arguments revision, where and size>10,
            // the query becomes "find revision where size>10".
            var builder = new StringBuilder(cla.Command);

            string currentArg;
            while ((currentArg = cla.ReadArgument()) != null)
            {
                builder.AppendFormat(" {0}", currentArg);
            }

            // Checked after the loop, so a command with no query arguments prints the usage text
            // and returns 1.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            int queryTimeStamp = Environment.TickCount;
            QueryResult queryResult = new FindQueryCmdImpl(
                wkInfo, this, dateformat).FindQuery(builder.ToString(), UnityOrgResolver);
            mLogQuery.InfoFormat(
                "Query executed in {0}ms", Environment.TickCount - queryTimeStamp);

            int total = 0;

            // The default is applied after FindQueryCmdImpl was built, so the implementation
            // receives the raw --dateformat value, which may be null, and only the formatter gets
            // the fallback.
            if (dateformat == null)
                dateformat = GetDefaultOutputDateFormat();

            QueryFormatter formatter = writeXml ?
                new XmlQueryFormatter(this, queryResult.ObjectType, null, dateformat, outputFile, encoding) :
                new QueryFormatter(this, queryResult.ObjectType, format, dateformat, outputFile, encoding);

            formatter.PrintPreffix();

            queryTimeStamp = Environment.TickCount;

            // Result and RepInfos are parallel arrays indexed by repository; total adds up the
            // record counts of all of them.
            for (int i = 0; i < queryResult.Result.Length; i++)
            {
                formatter.PrintQueryResult(
                    queryResult.RepInfos[i], wkInfo, queryResult.Result[i]);

                total += queryResult.Result[i].Count;
            }

            mLogQuery.InfoFormat(
                "Formatted query in {0}ms", Environment.TickCount - queryTimeStamp);

            formatter.PrintSuffixAndDump();
            
            // The total is printed only when no output file was requested and neither --nototal
            // nor XML is in effect; a blank line comes before it.
            if (!showTotal || !writeToConsole)
                return 0;

            notifier.NotifyMessage(string.Empty);
            notifier.NotifyMessage(string.Format("{0}: {1}",
                Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                    Codice.Client.BaseCommands.BaseCommandsLocalization.Name.QUERY_RECORDS), total));
            return 0;
        }

        /// <summary>
        /// Tries FindOutputDateFormat, then OutputDateFormat; empty values count as missing, and
        /// when both are missing the result is null.
        /// </summary>
        static string GetDefaultOutputDateFormat()
        {
            string format =
                ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;

            if (!string.IsNullOrEmpty(format))
                return format;

            format = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            if (string.IsNullOrEmpty(format))
                return null;

            return format;
        }

        static readonly ILog mLogQuery = LogManager.GetLogger("FindQuery");
    }
}
