/*
 * Prints a repository's main branch through the query formatter. The spec comes from the
 * positional argument or, if there is none, from the current workspace repository. It is resolved
 * to repository info, and the main branch is fetched from that server's branch handler. The branch
 * is then printed with the user's format, date format and encoding, calling the formatter in the
 * order prefix, result, then suffix and dump.
 */
using System.Collections.Generic;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using CommonCmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.Cm.Commands
{
    class BranchShowMainCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CommonCmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_SHOWMAIN");
        }

        protected override string DoGetUsage()
        {
            return CommonCmHelpLocalization.GetString("CMD_USAGE_BRANCH_SHOWMAIN");
        }

        protected override string DoGetHelp()
        {
            return CommonCmHelpLocalization.GetString("CMD_HELP_BRANCH_SHOWMAIN");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] optionsList = new string[] { "--format", "--dateformat", "--encoding" };

            string errorMsg;
            // Unlike the sibling commands, a bad option prints only the error here, not the usage.
            if (!CheckCommandOptions.Check(cla, optionsList, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            string userFormat = cla["--format"];
            string dateFormat = cla["--dateformat"];
            string encoding = cla["--encoding"];

            string dstrepos = cla.ReadArgument();

            // A missing or empty argument selects the current repository; otherwise the argument
            // is parsed as a repository spec.
            RepositorySpec repSpec = string.IsNullOrEmpty(dstrepos)? 
                GetCurrentRepositositorySpec() : GetDestinationRepositorySpec(dstrepos, UnityOrgResolver);
            // A null spec ends the command with 1 without printing a message here.
            if (repSpec == null)
                return 1;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            BranchInfo mainBranch = CmConnection.Get().GetBranchHandler(repInfo.Server).GetMainBranch(repInfo.Id);

            Encoding outputEncoding = XmlOutputSerializer.GetEncoding(encoding);
            QueryFormatter infoFormatter = new QueryFormatter(
                notifier, EnumQueryObjectType.Branch, userFormat, dateFormat, null,
                outputEncoding);

            infoFormatter.PrintPreffix();
            // PrintQueryResult takes a list, so the single main branch is wrapped in a one-element
            // list.
            List<BranchInfo> brList = new List<BranchInfo>();
            brList.Add(mainBranch);
            infoFormatter.PrintQueryResult(repInfo, null, brList);
            infoFormatter.PrintSuffixAndDump();

            return 0;
        }

        RepositorySpec GetCurrentRepositositorySpec()
        {
            RepositoryInfo currentRepo = GetCurrentRepository();
            return currentRepo == null ?
                null : currentRepo.GetRepSpec();
        }

        static RepositorySpec GetDestinationRepositorySpec(string dstrepos, IUnityOrgResolver unityOrgResolver)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            RepositorySpec repSpec = specGenerator.GenRepositorySpec(false, dstrepos, unityOrgResolver);

            if (repSpec != null)
                return repSpec;

            // If ExceptIncorrectSpec returns normally, the null result makes Execute return 1.
            specGenerator.ExceptIncorrectSpec(dstrepos);
            return null;
        }
    }
}
