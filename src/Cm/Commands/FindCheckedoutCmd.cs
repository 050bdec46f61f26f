/*
 * Lists the checked-out items of the workspace that contains the current directory, optionally
 * limited by --basePath. Execute stores the output format in mFormat before calling
 * FindCheckedoutCmdImpl. DoDisplayObject receives a two-element object array holding a
 * RepositoryInfo and a RevisionCheckoutInfo and fills eight placeholders: date, owner, workspace
 * spec, client machine, path, branch spec, revision spec and numeric status. The default format
 * uses only the first six.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class FindCheckedoutCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FINDCHECKEDOUT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FINDCHECKEDOUT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FINDCHECKEDOUT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = { "--format", "--basePath" };
            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }
            
            // The eight sample values match, in order and type, the eight values that
            // DoDisplayObject formats.
            mFormat = FormatString.GetInfoFormatString(cla["--format"], DEFAULT_FORMAT_STRING,
                new object[] { DateTime.Now, "owner", "wkspec", "clientmachine", "path", "branch", "revid", 
                    1 });

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(CurrentDirectory.Get());

            string basePath = cla["--basePath"];
            // Normalized only when given; a missing option passes null on unchanged.
            if (basePath != null)
                basePath = Platform.GetPath(basePath);

            FindCheckedoutCmdImpl impl = new FindCheckedoutCmdImpl(notifier);
            impl.FindCheckedout(wkInfo, basePath);
            return 0;
        }

        protected override void DoDisplayObject(object obj)
        {
            // obj must be an object array with the repository at index 0 and the checkout at index
            // 1; any other shape throws InvalidCastException.
            RepositoryInfo rep = (RepositoryInfo)((object[])obj)[0];
            RevisionCheckoutInfo revInfo = (RevisionCheckoutInfo)((object[])obj)[1];
            string repPath;
            // A null workspace path is replaced by the localized text saying the item is not in
            // the current workspace.
            if (revInfo.wkPath != null)
                repPath = revInfo.wkPath;
            else
                repPath = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ITEM_NOT_ON_CUR_WK);

            string repStr = string.Format("rep:{0}", rep.GetRepSpec().ToDisplayString());
            // The defaults describe an item with no revision: Added, the current time, the current
            // user, changeset "CO" and revision id -1. When a revision exists, they are replaced
            // by its timestamp, its owner resolved on the default server, its changeset text and
            // its id.
            Status status = Status.Added;
            DateTime dt = DateTime.Now;
            string owner = UserInfo.Get().GetCurrentUserName();
            string changeset = "CO";
            long revId = -1;
            if (revInfo.revInfo != null)
            {
                status = Status.CheckedOut;
                dt = revInfo.revInfo.LocalTimeStamp;
                owner = UserInfo.Get().GetNameFromSeidOnDefaultServer(
                    revInfo.revInfo.Owner);
                changeset = revInfo.revInfo.ChangesetToString();
                revId = revInfo.revInfo.Id;
            }

            // For example, with branch main, no revision and repository display string myrep, {5}
            // becomes #br:main#CO@rep:myrep and {6} becomes rev:revid:-1@rep:myrep.
            NotifyMessage(string.Format(
                mFormat,
                new object[] {
                    dt, 
                    owner,
                    string.Format("wk:{0}@{1}", revInfo.wkInfo.Name, revInfo.wkInfo.ClientMachine),
                    revInfo.wkInfo.ClientMachine,
                    repPath,
                    string.Format("#br:{0}#{1}@{2}",
                    revInfo.brInfo.Name, changeset, repStr),
                    string.Format("rev:revid:{0}@{1}", revId, repStr),
                    (int)status
                }));
        }

        string mFormat = string.Empty;
        /// <summary>
        /// Prints the short date and the HH:mm time from {0}, the owner left-aligned to 10
        /// characters, the workspace spec left-aligned to 15, then the client machine, then the
        /// path followed directly by the branch spec with no space between them.
        /// </summary>
        const string DEFAULT_FORMAT_STRING =
          "{0:d} {0:HH:mm} {1,-10} {2, -15} {3} {4}{5}";
    }
}
