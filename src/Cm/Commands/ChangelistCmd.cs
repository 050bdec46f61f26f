/*
 * Lists and edits the changelists stored for the current workspace. Arguments are read by
 * position: an action (list when absent), a changelist name and any further values. The storage is
 * loaded from the workspace and its list of changelists is changed in memory. The whole list is
 * then written back with ReplaceAll, while listing only prints each changelist with its paths and
 * writes nothing.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;

namespace Codice.Client.Cm.Commands
{
    internal class ChangelistCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGELIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGELIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGELIST");
        }

        /// <summary>
        /// "[list]", "add | rm &lt;name&gt; &lt;path&gt;...", "create &lt;name&gt; [&lt;description&gt;]",
        /// "delete &lt;name&gt;", "edit &lt;name&gt; [&lt;newname&gt;] [&lt;description&gt;]" on the
        /// changelists of the current workspace.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return 1;
            }

            string action = cla.ReadArgument() ?? "list";
            string name = cla.ReadArgument();
            List<string> rest = new List<string>();
            string arg;
            while ((arg = cla.ReadArgument()) != null)
                rest.Add(arg);

            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(GetCurrentWorkspace(true));
            List<StoredChangeList> lists = storage.ChangeLists;

            if (action == "list")
            {
                foreach (StoredChangeList list in lists)
                {
                    NotifyMessage(string.IsNullOrEmpty(list.Info.Description)
                        ? list.Info.Name : list.Info.Name + ": " + list.Info.Description);
                    foreach (string path in list.Paths)
                        NotifyMessage("    " + path);
                }
                return 0;
            }

            // Every action except list needs a name, and add and rm also need at least one path.
            // An unknown action fails here too. For example, "add docs" with no path and "rename
            // docs" both print the usage and return 1.
            if (name == null || (action != "create" && action != "delete" && action != "edit" &&
                ((action != "add" && action != "rm") || rest.Count == 0)))
            {
                NotifyError(GetUsage(cla));
                return 1;
            }

            if (action == "create")
            {
                // Only the first extra value is used, as the description. Further values are
                // ignored, and when none is given the description is empty.
                lists.Add(new StoredChangeList
                {
                    Info = new ChangeListInfo(name, rest.Count > 0 ? rest[0] : string.Empty)
                });
                storage.ReplaceAll(new List<StoredChangeList>(lists));
                return 0;
            }

            // Find returns the first changelist whose name matches with ==, so the match is
            // ordinal and case-sensitive.
            StoredChangeList changeList = lists.Find(l => l.Info.Name == name);
            if (changeList == null)
                throw new CmException("CHANGELIST_NOT_FOUND", name);

            switch (action)
            {
                case "delete":
                    lists.Remove(changeList);
                    break;
                case "edit":
                    // Edit changes only what is given: one extra value renames the changelist, and
                    // a second value also sets the description. With no extra values the
                    // changelist stays as it was, but the storage is still written back.
                    if (rest.Count > 0)
                        changeList.Info.Name = rest[0];
                    if (rest.Count > 1)
                        changeList.Info.Description = rest[1];
                    break;
                default:
                    foreach (string path in rest)
                    {
                        // Paths are stored as full paths resolved against the current directory,
                        // so "a.txt" run from C:\wk becomes C:\wk\a.txt. The path is removed from
                        // every changelist, not only the named one. For add it is then put in the
                        // named changelist, which moves it there; rm just drops it everywhere.
                        string fullPath = Path.GetFullPath(path);
                        // A path belongs to one changelist at most.
                        foreach (StoredChangeList list in lists)
                            list.Paths.Remove(fullPath);
                        if (action == "add")
                            changeList.Paths.Add(fullPath);
                    }
                    break;
            }

            // A copy of the edited list, including any removal made by delete, is handed to
            // ReplaceAll as the full set of changelists.
            storage.ReplaceAll(new List<StoredChangeList>(lists));
            return 0;
        }
    }
}
