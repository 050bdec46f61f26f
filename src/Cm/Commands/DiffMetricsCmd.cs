/*
 * Runs a console command that prints how many items changed, were added and were deleted between a
 * source spec and a destination spec, both read as positional arguments in that order. The
 * comparison method comes from --comparisonmethod, or from --ignore when that option is absent.
 * The output text comes from --format or a localized default, and the three counts fill
 * placeholders 0, 1 and 2. Bad options, a missing argument or null metrics give exit code 1; a
 * printed result gives 0.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class DiffMetricsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_DIFFMETRICS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_DIFFMETRICS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_DIFFMETRICS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions =
            {
                "--format",
                "--ignore",
                "--comparisonmethod",
                "--encoding"
            };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }
            
            string format = cla["--format"];

            // The sample array has three entries, one for each count later passed to
            // string.Format, so a custom format can use {0} to {2}.
            format = FormatString.GetInfoFormatString(format,
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.INFO_COUNTERPART_BEFORE_AFTER_EQUAL),
                new object[] { 1, 2, 3 });

            string source = cla.ReadArgument();
            if (source == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string destination = cla.ReadArgument();
            if (destination == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            DiffMetricsCmdImpl cmdImpl = new DiffMetricsCmdImpl(this);

            // --comparisonmethod wins when both options are given; when neither is given the
            // string stays null.
            string comparisonMethodString = cla["--comparisonmethod"];
            if (comparisonMethodString == null)
                comparisonMethodString = cla["--ignore"];

            // The return value of TryGetTypeFromString is not checked, so whatever the call writes
            // to the out value is passed on as is.
            ComparisonMethodTypes comparisonMethodType;
            ComparisonMethod.TryGetTypeFromString(
                comparisonMethodString,
                out comparisonMethodType);

            DiffMetricsData data = cmdImpl.ObtainDiffMetricsFromSpecs(
                source,
                destination,
                comparisonMethodType,
                EncodingManager.GetEncodingFromType(cla["--encoding"]),
                UnityOrgResolver);

            // A null result ends the command with exit code 1, and nothing is printed at this
            // point.
            if (data == null)
                return 1;

            notifier.NotifyMessage(string.Format(
                format, data.Changed, data.Added, data.Deleted));

            return 0;
        }
    }
}
