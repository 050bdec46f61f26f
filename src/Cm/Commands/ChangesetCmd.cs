/*
 * Runs the changeset actions move, delete and editcomment against the current repository. The
 * first three positional arguments are read as the action, the changeset spec and a target. The
 * target is the destination for move and the new comment for editcomment. The matching
 * ChangesetCmdImpl method does the work with the repository and the org resolver.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ChangesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGESET");
        }

        public override int Execute(CommandLineArguments cla)
        {
            string errorMsg;
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                NotifyError(errorMsg);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string action = cla.ReadArgument();
            string changesetSpec = cla.ReadArgument();
            string target = cla.ReadArgument();
            ChangesetCmdImpl cmd = new ChangesetCmdImpl(this);

            // A missing or unknown action matches no case and falls through to the usage error and
            // exit code 1. A break taken because a required argument is absent ends the same way.
            switch (action)
            {
                case "move":
                    // Move and editcomment check only the third argument, while delete needs just
                    // the changeset spec.
                    if (target == null)
                        break;
                    cmd.MoveChangeset(GetCurrentRepository(), changesetSpec, target, UnityOrgResolver);
                    return 0;
                case "delete":
                    if (changesetSpec == null)
                        break;
                    cmd.DeleteChangeset(GetCurrentRepository(), changesetSpec, UnityOrgResolver);
                    return 0;
                case "editcomment":
                    if (target == null)
                        break;
                    cmd.EditComment(GetCurrentRepository(), changesetSpec, target, UnityOrgResolver);
                    return 0;
            }

            NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
