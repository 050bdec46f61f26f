/*
 * Implements the annotate command. It resolves the item's revision and repository from the single
 * path argument, then gets per-line annotation data locally or through AnnotateOnServer when
 * --repository is given. It prints one formatted line per annotated line. PrintResults first turns
 * each AnnotateInfo into a ResultInfo of display values, then formats them all with a --format
 * template or a default aligned owner, revision and content layout. The default layout needs the
 * widest owner and revision, so every result is collected before any line is printed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Info;

namespace Codice.Client.Cm.Commands
{
    internal class AnnotateCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Holds one output line's values. For lines without a revision the defaults stay in place,
        /// so only the content is filled.
        /// </summary>
        class ResultInfo
        {
            internal RepositorySpec RepSpec = null;

            internal string Owner = string.Empty;
            internal string RevSpec = string.Empty;
            internal string Content = string.Empty;
            internal DateTime Date = DateTime.MinValue;
            internal string Comment = string.Empty;
            internal string Changeset = string.Empty;
            internal string Branch = string.Empty;
            
            internal string LineNumber = string.Empty;
            internal long Id = -1;
            internal long ParentId = -1;
            internal string IsMergeRev = string.Empty;
        }

        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_ANNOTATE");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_ANNOTATE");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_ANNOTATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = new string[] {
            "--format",
            "--stats",
            "--ignore",
            "--comparisonmethod",
            "--encoding",
            "--repository",
            "--dateformat"
            };

            string error;
            if (!CheckCommandOptions.Check(cla, validOptions, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // Only the first argument is read; it is the item to annotate and is passed to
            // SolveAnnotateSpec as both of its path arguments.
            string itemPath = cla.ReadArgument();
            if (string.IsNullOrEmpty(itemPath))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            AnnotateCmdImpl impl = new AnnotateCmdImpl(notifier);

            AnnotateOptions options = new AnnotateOptions(cla);

            RepositorySpec repSpec;
            RevisionInfo rev;
            impl.SolveAnnotateSpec(itemPath, itemPath, UnityOrgResolver, out rev, out repSpec);

            List<AnnotateInfo> annotateInfo;

            // With --repository, AnnotateOnServer gets that value together with the solved repSpec
            // and revision. Both branches share the stats, comparison and encoding options.
            if (options.IsRemoteAnnotation)
            {
                annotateInfo = impl.AnnotateOnServer(
                    options.RemoteRepSpec, 
                    repSpec, 
                    rev, 
                    itemPath, 
                    options.EnableStats, 
                    options.IgnoreMethod, 
                    options.EncodingMethod,
                    UnityOrgResolver);
            }
            else
            {
                annotateInfo = impl.Annotate(
                    repSpec, 
                    rev, 
                    itemPath, 
                    options.EnableStats, 
                    options.IgnoreMethod, 
                    options.EncodingMethod);
            }

            // An empty annotation prints nothing and still returns 0.
            if (annotateInfo == null || annotateInfo.Count == 0)
            {
                return 0;
            }

            string format = cla["--format"];
            string dateFormat = cla["--dateformat"];

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            // Repository info is needed to resolve owner and branch names while printing, so when
            // it is missing the item is reported as not being in a workspace.
            if (repInfo == null)
                throw new CmException("ITEM_ISNOT_IN_WK", new object[] { itemPath });

            PrintResults(notifier, annotateInfo, format, dateFormat, repInfo);

            return 0;
        }

        void PrintResults(
            ICmdNotifier notifier,
            IList linesInfo,
            string format,
            string dateFormat,
            RepositoryInfo repInfo)
        {
            // One resolver serves all lines of this call.
            BranchNameResolver branchNameResolver = new BranchNameResolver(repInfo);

            bool bIsDefault = true;
            // Each placeholder name is replaced by its argument index while anything after it is
            // kept. So {owner,-10} becomes {0,-10}, {tab} becomes a tab, and {date} with date
            // format dd/MM becomes {3:dd/MM}. The indexes match the argument order of the
            // string.Format below.
            if (!String.IsNullOrEmpty(format))
            {
                format = format.Replace("{tab}", "\t")
                               .Replace("{owner", "{0");
                format = format.Replace("{rev", "{1")
                               .Replace("{content", "{2");
                format = format.Replace("{date", GetDateFormatParam(dateFormat))
                               .Replace("{comment", "{4").Replace("{changeset", "{5");
                format = format.Replace("{line", "{6").Replace("{id", "{7");
                format = format.Replace("{parentid", "{8").Replace("{rep", "{9");
                format = format.Replace("{branch", "{10").Replace("{ismergerev", "{11");
                bIsDefault = false;
            }
            else
            {
                // The doubled braces survive the first string.Format: with widest owner 5 and
                // widest revision 7 this becomes {0,-5} {1,-7} {2}.
                format = "{{0,-{0}}} {{1,-{1}}} {{2}}";
            }

            int maxOwnerWidth = 0;
            int maxRevWidth = 0;
            List<ResultInfo> results = new List<ResultInfo>(linesInfo.Count);
            // The counter advances only for lines that have a revision; lines without one get no
            // number.
            int currentLine = 1;
            foreach (AnnotateInfo annotation in linesInfo)
            {
                ResultInfo result = new ResultInfo();
                if (annotation.Rev != null)
                {
                    result.Owner = Codice.Client.Common.UserInfo.Get()
                        .GetNameFromSeidOnServer(repInfo.Server, annotation.Rev.Owner);

                    // A BranchId of -1 gives an empty branch name without calling the resolver.
                    result.Branch = annotation.Rev.BranchId == -1
                        ? string.Empty
                        : branchNameResolver.GetBranchName(annotation.Rev.BranchId);

                    // Changeset -1 is shown as local; otherwise the branch name and changeset are
                    // joined, for example main#12.
                    result.RevSpec = annotation.Rev.Changeset == -1
                        ? "local"
                        : string.Format("{0}#{1}", result.Branch, annotation.Rev.Changeset);

                    result.Date = annotation.Rev.LocalTimeStamp;
                    result.Comment = annotation.Rev.Comment;
                    // Checked-out revisions show -1 in the changeset column, whatever their
                    // Changeset value is.
                    result.Changeset = annotation.Rev.CheckedOut ? "-1" : annotation.Rev.Changeset.ToString();
                    result.LineNumber = (currentLine++).ToString();

                    result.Id = annotation.Rev.Id;
                    result.ParentId = annotation.Rev.ParentId;
                    result.RepSpec = repInfo.GetRepSpec();
                    
                    result.IsMergeRev = annotation.IsMergeDstRev
                        ? Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                            Codice.Client.BaseCommands.BaseCommandsLocalization.Name.YesMsg)
                        : Codice.Client.BaseCommands.BaseCommandsLocalization.GetString(
                            Codice.Client.BaseCommands.BaseCommandsLocalization.Name.NoMsg);

                    // Widths are tracked only for the default layout and only from lines with a
                    // revision.
                    if (bIsDefault)
                    {
                        maxOwnerWidth = Math.Max(maxOwnerWidth, result.Owner.Length);
                        maxRevWidth = Math.Max(maxRevWidth, result.RevSpec.Length);
                    }
                }

                // Trailing carriage returns and line feeds are stripped, so the printed text holds
                // only the formatted values.
                result.Content = annotation.Content.TrimEnd(new char[] { '\r', '\n' });

                results.Add(result);
            }

            if (bIsDefault)
            {
                format = string.Format(format, maxOwnerWidth, maxRevWidth);
            }

            foreach (ResultInfo resultInfo in results)
            {
                // All twelve values are always supplied, so a custom template may use any subset
                // of the placeholders in any order.
                notifier.NotifyMessage(string.Format(
                    format,
                    resultInfo.Owner,
                    resultInfo.RevSpec,
                    resultInfo.Content,
                    resultInfo.Date,
                    resultInfo.Comment,
                    resultInfo.Changeset,
                    resultInfo.LineNumber,
                    resultInfo.Id,
                    resultInfo.ParentId,
                    resultInfo.RepSpec == null ? string.Empty : resultInfo.RepSpec.ToDisplayString(),
                    resultInfo.Branch,
                    resultInfo.IsMergeRev));
            }
        }

        /// <summary>
        /// Builds the opening of the date placeholder. --dateformat wins, then the client config's
        /// OutputDateFormat, and with neither the bare {3 is returned; for example yyyy gives
        /// {3:yyyy.
        /// </summary>
        string GetDateFormatParam(string dateFormat)
        {
            string ret = "{3";

            if (string.IsNullOrEmpty(dateFormat))
            {
                dateFormat = ClientConfig.Get()
                    .GetClientConfigData()
                    .OutputDateFormat;
            }

            if (string.IsNullOrEmpty(dateFormat))
            {
                return ret;
            }

            return string.Format("{0}:{1}", ret, dateFormat);
        }

        /// <summary>
        /// Collects the annotate flags. --comparisonmethod takes precedence over --ignore, and any
        /// --repository value marks the annotation as remote.
        /// </summary>
        class AnnotateOptions
        {
            internal string IgnoreMethod;
            internal string EncodingMethod;
            internal bool EnableStats;
            internal string RemoteRepSpec;
            internal bool IsRemoteAnnotation;

            internal AnnotateOptions(CommandLineArguments cla)
            {
                IgnoreMethod = cla["--comparisonmethod"];
                if (IgnoreMethod == null)
                {
                    IgnoreMethod = cla["--ignore"];
                }
                EncodingMethod = cla["--encoding"];
                EnableStats = cla["--stats"] != null;
                RemoteRepSpec = cla["--repository"];
                IsRemoteAnnotation = cla["--repository"] != null;
            }
        }
    }
}
