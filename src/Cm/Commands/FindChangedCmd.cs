/*
 * Lists changed items under a path, which is the first argument or else the current directory.
 * Execute turns --recursive (or -R, -r), --checkcontent and --onlychanged into combined
 * FindChangedModifiers flags, stores the output format in mFormat, and calls FindChangedCmdImpl
 * with this command as the notifier. DoDisplayObject prints each ChangedItem with mFormat, using
 * the path as {0} and a numeric status as {1}, so mFormat must be set before any object is
 * displayed.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class FindChangedCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FINDCHANGED");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FINDCHANGED");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FINDCHANGED");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = {"--checkcontent", "-R", "-r", "--recursive", "--onlychanged", "--format"};

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }
            
            // The sample values, a path string and a number, match the two arguments that
            // DoDisplayObject later formats.
            mFormat = FormatString.GetInfoFormatString(cla["--format"], DEFAULT_FORMAT_STRING, 
                new object[] { "path", 1 });

            string path = cla.ReadArgument();
            
            if (path == null)
                path = CurrentDirectory.Get();

            FindChangedModifiers modifiers = FindChangedModifiers.None;

            // The flags are ORed together, so any combination of the three modifiers can be set.
            if (cla.IsRecursive())
                modifiers |= FindChangedModifiers.Recursive;

            if (cla["--checkcontent"] != null)
                modifiers |= FindChangedModifiers.CheckContent;

            if (cla["--onlychanged"] != null)
                modifiers |= FindChangedModifiers.OnlyChanged;

            FindChangedCmdImpl cmdimpl = new FindChangedCmdImpl(notifier);
            cmdimpl.FindChanged(path, modifiers);
            return 0;
        }

        protected override void DoDisplayObject(object obj)
        {
            // Objects that are not ChangedItem are ignored silently.
            ChangedItem item = obj as ChangedItem;
            if (item == null)
                return;

            WorkspaceTreeNode node = item.WkNode;
            // The status starts as Changed and stays that way when there is no node or no
            // checked-out revision. A checked-out revision with ParentId -1 counts as Added; any
            // other checked-out revision counts as CheckedOut.
            Status status = Status.Changed;
            if (node != null)
            {
                if (node.RevInfo != null && node.RevInfo.CheckedOut)
                {
                    if (node.RevInfo.ParentId == -1)
                        status = Status.Added;
                    else
                        status = Status.CheckedOut;
                }
            }

            // The status is cast to int, so {1} prints a number rather than an enum name.
            NotifyMessage(string.Format(mFormat, item.Path, (int)status));
        }

        /// <summary>
        /// Empty until Execute assigns it.
        /// </summary>
        string mFormat = string.Empty;
        const string DEFAULT_FORMAT_STRING = "{0}";
    }
}
