/*
 * Builds the command-line command table by filling the caller's dictionary with one
 * CommandWithName entry per command. Each entry wraps a newly created ICommand with one or two
 * name strings and, for some entries, an array of extra alias strings. CommandType and IsVisible
 * are then set on the wrapper where needed, and the wrapper hands itself to the dictionary through
 * RegisterCommand. Entries are registered in source order. Only the setselector entry depends on a
 * runtime condition, an edition capability check. The method itself never reads the dictionary;
 * every write goes through RegisterCommand.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.CM.ConfigureHelper;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Stateless holder for the single registration routine. It has no fields, so every call to
    /// Register creates a fresh set of command objects and passes them to whatever dictionary it is
    /// given.
    /// </summary>
    internal static class RegisterCommands
    {
        /// <summary>
        /// The caller creates the dictionary, and it is the method's only output. Register receives
        /// it by value, and each RegisterCommand call gets a reference to this local parameter. If
        /// a callee ever assigned a new dictionary through that ref, later calls in this method
        /// would see the new one, but the caller of Register would still hold the original.
        /// </summary>
        internal static void Register(Dictionary<string, CommandWithName> commands)
        {
            // Every entry follows the same steps: create the command object, wrap it with its
            // names, optionally set CommandType and IsVisible, then call RegisterCommand last.
            // This first entry uses the two-argument form, a single name plus the command. It sets
            // neither property, so it keeps whatever defaults CommandWithName gives.
            ICommand cmdAdd = new AddCmd();
            CommandWithName cmdAddCustom = new CommandWithName(
                "add", cmdAdd);
            cmdAddCustom.RegisterCommand(ref commands);

            // Four-argument form: two name strings, then a string array of further aliases, then
            // the command. Here the array holds one extra spelling besides the two names, so the
            // wrapper carries three strings in all.
            ICommand cmdChangeRevisionType = new ChangeRevisionTypeCmd();
            CommandWithName cmdChangeRevisionTypeCustom = new CommandWithName(
                "crt", "changerevisiontype", new string[] { "chgrevtype" },
                cmdChangeRevisionType);
            // Tagged Administrative before registration. The other categories used in this method
            // are Additional, Automation and Security; entries that assign none keep the wrapper's
            // default.
            cmdChangeRevisionTypeCustom.CommandType = CommandType.Administrative;
            cmdChangeRevisionTypeCustom.RegisterCommand(ref commands);

            ICommand cmdCheckin = new CheckinCmd();
            // Three-argument form: two names and the command, with no alias array.
            CommandWithName cmdCheckinCustom = new CommandWithName(
                "ci", "checkin", cmdCheckin);
            cmdCheckinCustom.RegisterCommand(ref commands);

            ICommand cmdCheckout = new CheckoutCmd();
            CommandWithName cmdCheckoutCustom = new CommandWithName(
                "co", "checkout", cmdCheckout);
            // IsVisible only changes a flag on the wrapper. RegisterCommand is still called for
            // this entry exactly as for the visible ones, so hiding a command here does not skip
            // its registration.
            cmdCheckoutCustom.IsVisible = false;
            cmdCheckoutCustom.RegisterCommand(ref commands);

            ICommand cmdGetFile = new GetFileCmd();
            // Two aliases follow the two names, so this one command object is given four strings
            // in total.
            CommandWithName GetFileCustom = new CommandWithName(
                "cat", "getfile", new string[] { "gf", "type" }, cmdGetFile);
            // Category Additional is set before RegisterCommand, as is every property assignment
            // in this method.
            GetFileCustom.CommandType = CommandType.Additional;
            GetFileCustom.RegisterCommand(ref commands);

            ICommand cmdLabel = new LabelCmd();
            CommandWithName cmdLabelCustom = new CommandWithName(
                "lb", "label", cmdLabel);
            cmdLabelCustom.RegisterCommand(ref commands);

            // Hidden, but no category is assigned, so only the visibility flag differs from the
            // default wrapper.
            ICommand cmdUndoChange = new UndoChangeCmd();
            CommandWithName cmdUndoChangeCustom = new CommandWithName(
                "unc", "undochange", cmdUndoChange);
            cmdUndoChangeCustom.IsVisible = false;
            cmdUndoChangeCustom.RegisterCommand(ref commands);

            ICommand cmdRepository = new RepositoryCmd();
            CommandWithName cmdRepositoryCustom = new CommandWithName(
                "repo", "repository", cmdRepository);
            cmdRepositoryCustom.CommandType = CommandType.Additional;
            cmdRepositoryCustom.RegisterCommand(ref commands);

            // This entry sets both IsVisible and CommandType. Across the method these two
            // assignments appear in either order, and both always come before RegisterCommand.
            ICommand cmdRepositoryList = new RepositoryListCmd();
            CommandWithName cmdRepositoryListCustom = new CommandWithName(
                "lrep", "listrepositories", new string[] { "listrep" }, cmdRepositoryList);
            cmdRepositoryListCustom.IsVisible = false;
            cmdRepositoryListCustom.CommandType = CommandType.Additional;
            cmdRepositoryListCustom.RegisterCommand(ref commands);

            ICommand cmdMerge = new MergeCmd();
            CommandWithName cmdMergeCustom = new CommandWithName(
                string.Empty, "merge", new string[] { "m", "mb", "mergebranch" }, cmdMerge);
            cmdMergeCustom.RegisterCommand(ref commands);

            ICommand cmdBranch = new BranchCmd();
            CommandWithName cmdBranchCustom = new CommandWithName(
                "br", "branch", cmdBranch);
            cmdBranchCustom.RegisterCommand(ref commands);

            // The creation entries for branch, repository, workspace and label below are all
            // registered hidden. The related umbrella entries, such as branch just above, have no
            // IsVisible assignment.
            ICommand cmdBranchCreate = new BranchCreateCmd();
            CommandWithName cmdBranchCreateCustom = new CommandWithName(
                "mkbr", "makebranch", new string[] { "mkbranch" }, cmdBranchCreate);
            cmdBranchCreateCustom.IsVisible = false;
            cmdBranchCreateCustom.RegisterCommand(ref commands);

            ICommand cmdRepositoryCreate = new RepositoryCreateCmd();
            CommandWithName cmdRepositoryCreateCustom = new CommandWithName(
                "mkrep", "makerepository", cmdRepositoryCreate);
            // Repository creation is hidden and Administrative, the same pair later used for
            // repository removal and addition.
            cmdRepositoryCreateCustom.IsVisible = false;
            cmdRepositoryCreateCustom.CommandType = CommandType.Administrative;
            cmdRepositoryCreateCustom.RegisterCommand(ref commands);

            ICommand cmdWorkspaceCreate = new WorkspaceCreateCmd();
            CommandWithName cmdWorkspaceCreateCustom = new CommandWithName(
                "mkwk", "makeworkspace", new string[] { "mkworkspace" }, cmdWorkspaceCreate);
            cmdWorkspaceCreateCustom.IsVisible = false;
            cmdWorkspaceCreateCustom.RegisterCommand(ref commands);

            ICommand cmdCreateLabel = new LabelCreateCmd();
            CommandWithName cmdCreateLabelCustom = new CommandWithName(
                "mklb", "makelabel", new string[] { "mklabel" }, cmdCreateLabel);
            cmdCreateLabelCustom.IsVisible = false;
            cmdCreateLabelCustom.RegisterCommand(ref commands);

            // Plain three-argument entry with no property assignments.
            ICommand cmdMove = new MoveCmd();
            CommandWithName cmdMoveCustom = new CommandWithName(
                "mv", "move", cmdMove);
            cmdMoveCustom.RegisterCommand(ref commands);

            // The only registration in this method guarded by a condition: the setselector entry
            // is created and registered only when the current edition reports the SetSelector
            // capability. When the check is false, no SetSelectorCmd is created and no entry with
            // its names is registered.
            if (EditionManager.Get().CheckCapability(EnumEditionCapabilities.SetSelector))
            {
                ICommand cmdSet = new SetSelectorCmd();
                CommandWithName cmdSetCustom = new CommandWithName(
                    "sts", "setselector", cmdSet);
                cmdSetCustom.CommandType = CommandType.Automation;
                cmdSetCustom.RegisterCommand(ref commands);
            }

            // Registered regardless of the edition check above, so showselector is added even when
            // setselector is not. Both are tagged Automation.
            ICommand cmdShow = new ShowSelectorCmd();
            CommandWithName cmdShowCustom = new CommandWithName(
                "ss", "showselector", cmdShow);
            cmdShowCustom.CommandType = CommandType.Automation;
            cmdShowCustom.RegisterCommand(ref commands);

            ICommand cmdUpdate = new UpdateWorkspaceCmd();
            CommandWithName cmdUpdateCustom = new CommandWithName(
                "upd", "update", cmdUpdate);
            cmdUpdateCustom.RegisterCommand(ref commands);

            ICommand cmdRevisionHistory = new RevisionHistoryCmd();
            CommandWithName cmdRevisionHistoryCustom = new CommandWithName(
                "hist", "history", new string[] { "hst" }, cmdRevisionHistory);
            // The history command gets a short form, a long form and one more alias, with default
            // properties.
            cmdRevisionHistoryCustom.RegisterCommand(ref commands);

            // The first slot holds "dir" and the second "ls"; the command object is an LsCmd and
            // the entry is tagged Additional.
            ICommand cmdLs = new LsCmd();
            CommandWithName cmdLsCustom = new CommandWithName(
                "dir", "ls", cmdLs);
            cmdLsCustom.CommandType = CommandType.Additional;
            cmdLsCustom.RegisterCommand(ref commands);

            ICommand cmdUndoCheckout = new UndoCheckoutCmd();
            CommandWithName cmdUndoCheckoutCustom = new CommandWithName(
                "unco", "undocheckout", cmdUndoCheckout);
            cmdUndoCheckoutCustom.RegisterCommand(ref commands);

            ICommand cmdUndo = new UndoCmd();
            // Single-name form. undo and undocheckout above are separate command objects with
            // separate registrations, so changing one entry's names or properties leaves the other
            // untouched.
            CommandWithName cmdUndoCustom = new CommandWithName(
                "undo", cmdUndo);
            cmdUndoCustom.RegisterCommand(ref commands);

            ICommand cmdRemove = new RmCmd();
            CommandWithName cmdRemoveCustom = new CommandWithName(
                "rm", "remove", cmdRemove);
            cmdRemoveCustom.RegisterCommand(ref commands);

            // The find-style helpers here (findprivate, findcheckouts, findchanged) are each set
            // to Automation and hidden. The "find" entry registered much later is a different
            // object, a FindQueryCmd.
            ICommand cmdFindPrivate = new FindPrivateCmd();
            CommandWithName cmdFindPrivateCustom = new CommandWithName(
                "fp", "findprivate", new string[] { "findpriv" }, cmdFindPrivate);
            cmdFindPrivateCustom.CommandType = CommandType.Automation;
            cmdFindPrivateCustom.IsVisible = false;
            cmdFindPrivateCustom.RegisterCommand(ref commands);

            // The workspace list, move and delete entries are tagged Additional and hidden. The
            // "wk"/"workspace" entry near the end of the method has no property assignments.
            ICommand cmdWorkspaceList = new WorkspaceListCmd();
            CommandWithName cmdWorkspaceListCustom = new CommandWithName(
                "lwk", "listworkspaces", cmdWorkspaceList);
            cmdWorkspaceListCustom.CommandType = CommandType.Additional;
            cmdWorkspaceListCustom.IsVisible = false;
            cmdWorkspaceListCustom.RegisterCommand(ref commands);

            ICommand cmdFindCheckouts = new FindCheckedoutCmd();
            CommandWithName cmdFindCheckoutsCustom = new CommandWithName(
                "fco", "findcheckouts", new string[] { "findco" }, cmdFindCheckouts);
            cmdFindCheckoutsCustom.CommandType = CommandType.Automation;
            cmdFindCheckoutsCustom.IsVisible = false;
            cmdFindCheckoutsCustom.RegisterCommand(ref commands);

            ICommand cmdWorkspaceMove = new WorkspaceMoveCmd();
            CommandWithName cmdWorkspaceMoveCustom = new CommandWithName(
                "cwk", "changeworkspace", new string[] { "chgworkspace" }, cmdWorkspaceMove);
            cmdWorkspaceMoveCustom.CommandType = CommandType.Additional;
            cmdWorkspaceMoveCustom.IsVisible = false;
            cmdWorkspaceMoveCustom.RegisterCommand(ref commands);

            ICommand cmdFindChanged = new FindChangedCmd();
            CommandWithName cmdFindChangedCustom = new CommandWithName(
                "fc", "findchanged", cmdFindChanged);
            cmdFindChangedCustom.CommandType = CommandType.Automation;
            cmdFindChangedCustom.IsVisible = false;
            cmdFindChangedCustom.RegisterCommand(ref commands);

            ICommand cmdWorkspaceDelete = new WorkspaceDeleteCmd();
            CommandWithName cmdWorkspaceDeleteCustom = new CommandWithName(
                "rmwk", "removeworkspace", cmdWorkspaceDelete);
            cmdWorkspaceDeleteCustom.CommandType = CommandType.Additional;
            cmdWorkspaceDeleteCustom.IsVisible = false;
            cmdWorkspaceDeleteCustom.RegisterCommand(ref commands);

            // The acl entry takes "sta" and "setacl" as aliases behind an empty first string.
            // "sto" belongs to the separate setowner entry right after, so these two short strings
            // name different commands.
            ICommand cmdSta = new AclCmd();
            CommandWithName cmdStaCustom = new CommandWithName(
                string.Empty, "acl", new string[] { "sta", "setacl" }, cmdSta);
            // Starts the only run of Security entries: acl, showacl, setowner, showowner and
            // showpermissions are the five entries in this method given that category. They are
            // registered one after another.
            cmdStaCustom.CommandType = CommandType.Security;
            cmdStaCustom.RegisterCommand(ref commands);

            ICommand cmdShowAcl = new ShowAclCmd();
            CommandWithName cmdShowAclCustom = new CommandWithName(
                "sa", "showacl", cmdShowAcl);
            cmdShowAclCustom.CommandType = CommandType.Security;
            cmdShowAclCustom.RegisterCommand(ref commands);

            ICommand cmdSto = new SetOwnerCmd();
            CommandWithName cmdStoCustom = new CommandWithName(
                "sto", "setowner", cmdSto);
            cmdStoCustom.CommandType = CommandType.Security;
            cmdStoCustom.RegisterCommand(ref commands);

            ICommand cmdShowOwner = new ShowOwnerCmd();
            CommandWithName cmdShowOwnerCustom = new CommandWithName(
                "so", "showowner", cmdShowOwner);
            cmdShowOwnerCustom.CommandType = CommandType.Security;
            cmdShowOwnerCustom.RegisterCommand(ref commands);

            ICommand cmdShowPerms = new ShowPermissionsCmd();
            CommandWithName cmdShowPermsCustom = new CommandWithName(
                "sp", "showpermissions", cmdShowPerms);
            cmdShowPermsCustom.CommandType = CommandType.Security;
            cmdShowPermsCustom.RegisterCommand(ref commands);

            ICommand cmdDiffMetrics = new DiffMetricsCmd();
            CommandWithName cmdDiffMetricsCustom = new CommandWithName(
                string.Empty, "diffmetrics", new string[] { "dm" }, cmdDiffMetrics);
            cmdDiffMetricsCustom.CommandType = CommandType.Automation;
            cmdDiffMetricsCustom.RegisterCommand(ref commands);

            ICommand cmdGetStatus = new GetStatusCmd();
            CommandWithName cmdGetStatusCustom = new CommandWithName(
                string.Empty, "getstatus", new string[] { "gs" }, cmdGetStatus);
            cmdGetStatusCustom.CommandType = CommandType.Additional;
            cmdGetStatusCustom.RegisterCommand(ref commands);

            ICommand cmdDiff = new DiffCmd();
            CommandWithName cmdDiffCustom = new CommandWithName(
                string.Empty, "diff", new string[] { "differences" }, cmdDiff);
            cmdDiffCustom.RegisterCommand(ref commands);

            // The rename entries for branch, label, workspace and repository share one setup:
            // category Additional and hidden. The repository one assigns the two properties in the
            // reverse order, with the same result on the wrapper.
            ICommand cmdBranchRename = new BranchRenameCmd();
            CommandWithName cmdBranchRenameCustom = new CommandWithName(
                "rnbr", "renamebranch", cmdBranchRename);
            cmdBranchRenameCustom.CommandType = CommandType.Additional;
            cmdBranchRenameCustom.IsVisible = false;
            cmdBranchRenameCustom.RegisterCommand(ref commands);

            ICommand cmdLabelRename = new LabelRenameCmd();
            CommandWithName cmdLabelRenameCustom = new CommandWithName(
                "rnlb", "renamelabel", cmdLabelRename);
            cmdLabelRenameCustom.CommandType = CommandType.Additional;
            cmdLabelRenameCustom.IsVisible = false;
            cmdLabelRenameCustom.RegisterCommand(ref commands);

            ICommand cmdWorkspaceRename = new WorkspaceRenameCmd();
            CommandWithName cmdWorkspaceRenameCustom = new CommandWithName(
                "rnwk", "renameworkspace", cmdWorkspaceRename);
            cmdWorkspaceRenameCustom.CommandType = CommandType.Additional;
            cmdWorkspaceRenameCustom.IsVisible = false;
            cmdWorkspaceRenameCustom.RegisterCommand(ref commands);

            ICommand cmdRepositoryRename = new RepositoryRenameCmd();
            CommandWithName cmdRepositoryRenameCustom = new CommandWithName(
                "rnrep", "renamerepository", cmdRepositoryRename);
            cmdRepositoryRenameCustom.IsVisible = false;
            cmdRepositoryRenameCustom.CommandType = CommandType.Additional;
            cmdRepositoryRenameCustom.RegisterCommand(ref commands);

            ICommand cmdLabelDelete = new LabelDeleteCmd();
            // Label and branch removal use the same hidden Additional setup as the renames,
            // whereas repository removal further down is Administrative.
            CommandWithName cmdLabelDeleteCustom = new CommandWithName(
                "rmlb", "removelabel", cmdLabelDelete);
            cmdLabelDeleteCustom.CommandType = CommandType.Additional;
            cmdLabelDeleteCustom.IsVisible = false;
            cmdLabelDeleteCustom.RegisterCommand(ref commands);

            ICommand cmdBranchDelete = new BranchDeleteCmd();
            CommandWithName cmdBranchDeleteCustom = new CommandWithName(
                "rmbr", "removebranch", cmdBranchDelete);
            cmdBranchDeleteCustom.CommandType = CommandType.Additional;
            cmdBranchDeleteCustom.IsVisible = false;
            cmdBranchDeleteCustom.RegisterCommand(ref commands);

            ICommand cmdGetRevision = new GetRevisionCmd();
            CommandWithName cmdGetRevisionCustom = new CommandWithName(
                string.Empty, "getrevision", new string[] { "gr" }, cmdGetRevision);
            cmdGetRevisionCustom.CommandType = CommandType.Automation;
            cmdGetRevisionCustom.RegisterCommand(ref commands);

            ICommand cmdLicenseInfo = new LicenseInfoCmd();
            // The license information and user activation and deactivation entries are
            // Administrative and have no IsVisible assignment.
            CommandWithName cmdLicenseInfoCustom = new CommandWithName(
                "li", "licenseinfo", cmdLicenseInfo);
            cmdLicenseInfoCustom.CommandType = CommandType.Administrative;
            cmdLicenseInfoCustom.RegisterCommand(ref commands);

            ICommand cmdActivate = new ActivateUserCmd();
            CommandWithName cmdActivateCustom = new CommandWithName(
                "au", "activateuser", cmdActivate);
            cmdActivateCustom.CommandType = CommandType.Administrative;
            cmdActivateCustom.RegisterCommand(ref commands);

            ICommand cmdDeactivate = new DeactivateUserCmd();
            CommandWithName cmdDeactivateCustom = new CommandWithName(
                "du", "deactivateuser", cmdDeactivate);
            cmdDeactivateCustom.CommandType = CommandType.Administrative;
            cmdDeactivateCustom.RegisterCommand(ref commands);

            ICommand cmdRepositoryDelete = new RepositoryDeleteCmd();
            CommandWithName cmdRepositoryDeleteCustom = new CommandWithName(
                "rmrep", "removerepository", cmdRepositoryDelete);
            cmdRepositoryDeleteCustom.IsVisible = false;
            cmdRepositoryDeleteCustom.CommandType = CommandType.Administrative;
            cmdRepositoryDeleteCustom.RegisterCommand(ref commands);

            ICommand cmdRepositoryAdd = new RepositoryAddCmd();
            // Repository addition is hidden and Administrative, matching the repository creation
            // and removal entries.
            CommandWithName cmdRepositoryAddCustom = new CommandWithName(
                "addrep", "addrepository", cmdRepositoryAdd);
            cmdRepositoryAddCustom.IsVisible = false;
            cmdRepositoryAddCustom.CommandType = CommandType.Administrative;
            cmdRepositoryAddCustom.RegisterCommand(ref commands);

            ICommand cmdGetConfig = new GetConfigCmd();
            // getconfig takes "gc" as its only alias and is tagged Automation.
            CommandWithName cmdGetConfigCustom = new CommandWithName(
                string.Empty, "getconfig", new string[] { "gc" }, cmdGetConfig);
            cmdGetConfigCustom.CommandType = CommandType.Automation;
            cmdGetConfigCustom.RegisterCommand(ref commands);

            ICommand cmdSwitchToBranch = new SwitchToBranchCmd();
            // switchtobranch is registered hidden with category Additional. The separate switch
            // entry that follows uses the three-argument form with an empty first string and no
            // properties.
            CommandWithName cmdSwitchToBranchCustom = new CommandWithName(
                "stb", "switchtobranch", cmdSwitchToBranch);
            cmdSwitchToBranchCustom.CommandType = CommandType.Additional;
            cmdSwitchToBranchCustom.IsVisible = false;
            cmdSwitchToBranchCustom.RegisterCommand(ref commands);

            ICommand cmdSwitch = new SwitchCmd();
            CommandWithName cmdSwitchCustom = new CommandWithName(
                string.Empty, "switch", cmdSwitch);
            cmdSwitchCustom.RegisterCommand(ref commands);

            ICommand cmdUncoUnchanged = new UncoUnchangedCmd();
            CommandWithName cmdUncoUnchangedCustom = new CommandWithName(
                "unuc", "uncounchanged", cmdUncoUnchanged);
            cmdUncoUnchangedCustom.IsVisible = false;
            cmdUncoUnchangedCustom.CommandType = CommandType.Additional;
            cmdUncoUnchangedCustom.RegisterCommand(ref commands);

            ICommand cmdQuery = new QueryCmd();
            // query and find are built from different command classes, QueryCmd and FindQueryCmd.
            // query has the alias "q" and category Additional; find uses the single-name form and
            // keeps the defaults.
            CommandWithName cmdQueryCustom = new CommandWithName(
                string.Empty, "query", new string[] { "q" }, cmdQuery);
            cmdQueryCustom.CommandType = CommandType.Additional;
            cmdQueryCustom.RegisterCommand(ref commands);

            ICommand cmdFind = new FindQueryCmd();
            CommandWithName cmdFindCustom = new CommandWithName(
                "find", cmdFind);
            cmdFindCustom.RegisterCommand(ref commands);

            ICommand cmdFileInfo = new FileInfoCmd();
            // Single-name form, but unlike find it is given the Automation category.
            CommandWithName cmdFileInfoCustom = new CommandWithName(
                "fileinfo", cmdFileInfo);
            cmdFileInfoCustom.CommandType = CommandType.Automation;
            cmdFileInfoCustom.RegisterCommand(ref commands);

            ICommand cmdShowFindObjects = new ShowFindObjectsCmd();
            CommandWithName cmdShowFindObjectsCustom = new CommandWithName(
                "sfo", "showfindobjects", cmdShowFindObjects);
            cmdShowFindObjectsCustom.CommandType = CommandType.Additional;
            cmdShowFindObjectsCustom.RegisterCommand(ref commands);

            ICommand cmdObjectSpec = new ObjectSpecCmd();
            // The argument order is reversed compared with the other three-argument entries:
            // "objectspec" sits in the first slot and string.Empty in the second. Whatever
            // CommandWithName does with each slot, this entry gives it the opposite arrangement
            // from, for example, switch or iostats.
            CommandWithName cmdObjectSpecCustom = new CommandWithName(
                "objectspec", string.Empty, cmdObjectSpec);
            cmdObjectSpecCustom.CommandType = CommandType.Additional;
            cmdObjectSpecCustom.RegisterCommand(ref commands);

            ICommand cmdChangeUserPassword = new ChangeUserPasswordCmd();
            CommandWithName cmdChangeUserPasswordCustom = new CommandWithName(
                string.Empty, "passwd", new string[] { "cp", "changepassword" }, cmdChangeUserPassword);
            cmdChangeUserPasswordCustom.CommandType = CommandType.Administrative;
            cmdChangeUserPasswordCustom.RegisterCommand(ref commands);

            ICommand cmdUndelete = new UndeleteCmd();
            // undelete and revert each use an empty first string, one short alias and the
            // Additional category.
            CommandWithName cmdUndeleteCustom = new CommandWithName(
                string.Empty, "undelete", new string[] { "und" }, cmdUndelete);
            cmdUndeleteCustom.CommandType = CommandType.Additional;
            cmdUndeleteCustom.RegisterCommand(ref commands);

            ICommand cmdRevert = new RevertCmd();
            CommandWithName cmdRevertCustom = new CommandWithName(
                string.Empty, "revert", new string[] { "rv" }, cmdRevert);
            cmdRevertCustom.CommandType = CommandType.Additional;
            cmdRevertCustom.RegisterCommand(ref commands);

            ICommand cmdReplicate = new ReplicateCmd();
            CommandWithName cmdReplicateCustom = new CommandWithName(
                string.Empty, "replicate", new string[] { "rp" }, cmdReplicate);
            // Replicate is hidden with no category. The pull, push and clone entries after it are
            // single-name and keep all defaults.
            cmdReplicateCustom.IsVisible = false;
            cmdReplicateCustom.RegisterCommand(ref commands);

            ICommand cmdPull = new PullCmd();
            CommandWithName cmdPullCustom = new CommandWithName(
                "pull", cmdPull);
            cmdPullCustom.RegisterCommand(ref commands);

            ICommand cmdPush = new PushCmd();
            CommandWithName cmdPushCustom = new CommandWithName(
                "push", cmdPush);
            cmdPushCustom.RegisterCommand(ref commands);

            ICommand cmdClone = new CloneCmd();
            CommandWithName cmdCloneCustom = new CommandWithName(
                "clone", cmdClone);
            cmdCloneCustom.RegisterCommand(ref commands);

            ICommand cmdAttribute = new AttributeCmd();
            // The attribute umbrella entry is Additional with no IsVisible assignment. The create,
            // rename, remove and set entries below, and the realization-removal entry after them,
            // are Additional and hidden.
            CommandWithName cmdAttributeCustom = new CommandWithName(
                "att", "attribute", cmdAttribute);
            cmdAttributeCustom.CommandType = CommandType.Additional;
            cmdAttributeCustom.RegisterCommand(ref commands);

            ICommand cmdAttributeCreate = new AttributeCreateCmd();
            CommandWithName cmdAttributeCreateCustom = new CommandWithName(
                "mkatt", "makeattribute", cmdAttributeCreate);
            cmdAttributeCreateCustom.CommandType = CommandType.Additional;
            cmdAttributeCreateCustom.IsVisible = false;
            cmdAttributeCreateCustom.RegisterCommand(ref commands);

            ICommand cmdAttributeRename = new AttributeRenameCmd();
            CommandWithName cmdAttributeRenameCustom = new CommandWithName(
                "rnatt", "renameattribute", cmdAttributeRename);
            cmdAttributeRenameCustom.CommandType = CommandType.Additional;
            cmdAttributeRenameCustom.IsVisible = false;
            cmdAttributeRenameCustom.RegisterCommand(ref commands);

            ICommand cmdAttributeDelete = new AttributeDeleteCmd();
            CommandWithName cmdAttributeDeleteCustom = new CommandWithName(
                "rmatt", "removeattribute", cmdAttributeDelete);
            cmdAttributeDeleteCustom.CommandType = CommandType.Additional;
            cmdAttributeDeleteCustom.IsVisible = false;
            cmdAttributeDeleteCustom.RegisterCommand(ref commands);

            ICommand cmdAttributeSet = new AttributeSetCmd();
            CommandWithName cmdAttributeSetCustom = new CommandWithName(
                "statt", "setattribute", cmdAttributeSet);
            cmdAttributeSetCustom.CommandType = CommandType.Additional;
            cmdAttributeSetCustom.IsVisible = false;
            cmdAttributeSetCustom.RegisterCommand(ref commands);

            ICommand cmdAttributeUnset = new AttributeUnsetCmd();
            // An empty first string, one long name and three aliases; together with merge, this is
            // the largest alias array in the method.
            CommandWithName cmdAttributeUnsetCustom = new CommandWithName(
                string.Empty, "rmattributereal",
                new string[] { "rmattr", "removeattributerealization",
                               "rmattributerealization" },
                cmdAttributeUnset);
            cmdAttributeUnsetCustom.CommandType = CommandType.Additional;
            cmdAttributeUnsetCustom.IsVisible = false;
            cmdAttributeUnsetCustom.RegisterCommand(ref commands);

            ICommand cmdWkStatus = new WorkspaceStatusCmd();
            // The workspace status command is named "status" with the alias "workspacestatus" and
            // has no property assignments.
            CommandWithName cmdWkStatusCustom = new CommandWithName(
                string.Empty, "status", new string[] { "workspacestatus" }, cmdWkStatus);
            cmdWkStatusCustom.RegisterCommand(ref commands);

            ICommand cmdGetWkFromPath = new GetWorkspaceFromPathCmd();
            CommandWithName cmdGetWkFromPathCustom = new CommandWithName(
                string.Empty, "getworkspacefrompath", new string[] { "gwp" }, cmdGetWkFromPath);
            cmdGetWkFromPathCustom.CommandType = CommandType.Automation;
            cmdGetWkFromPathCustom.RegisterCommand(ref commands);

            ICommand cmdGetWkWorkingInfo = new GetWorkspaceWorkingInfoCmd();
            // Workspace info is tagged Automation and hidden, while getworkspacefrompath just
            // above stays without an IsVisible assignment.
            CommandWithName cmdGetWkWorkingInfoCustom = new CommandWithName(
                "wi", "workspaceinfo", cmdGetWkWorkingInfo);
            cmdGetWkWorkingInfoCustom.CommandType = CommandType.Automation;
            cmdGetWkWorkingInfoCustom.IsVisible = false;
            cmdGetWkWorkingInfoCustom.RegisterCommand(ref commands);

            ICommand cmdTrigger = new TriggerCmd();
            // The trigger umbrella entry is Administrative with no IsVisible assignment. The five
            // trigger entries after it (make, remove, change, list, show types) are Administrative
            // and hidden, and four of them carry one alias each.
            CommandWithName cmdTriggerCustom = new CommandWithName(
               "tr", "trigger", cmdTrigger);
            cmdTriggerCustom.CommandType = CommandType.Administrative;
            cmdTriggerCustom.RegisterCommand(ref commands);

            ICommand cmdTriggerCreate = new TriggerCreateCmd();
            CommandWithName cmdTriggerCreateCustom = new CommandWithName(
                "mktr", "maketrigger", new string[] { "mktrigger" }, cmdTriggerCreate);
            cmdTriggerCreateCustom.CommandType = CommandType.Administrative;
            cmdTriggerCreateCustom.IsVisible = false;
            cmdTriggerCreateCustom.RegisterCommand(ref commands);

            ICommand cmdTriggerDelete = new TriggerDeleteCmd();
            CommandWithName cmdTriggerDeleteCustom = new CommandWithName(
                "rmtr", "removetrigger", new string[] { "rmtrigger" }, cmdTriggerDelete);
            cmdTriggerDeleteCustom.CommandType = CommandType.Administrative;
            cmdTriggerDeleteCustom.IsVisible = false;
            cmdTriggerDeleteCustom.RegisterCommand(ref commands);

            ICommand cmdTriggerEdit = new TriggerEditCmd();
            CommandWithName cmdTriggerEditCustom = new CommandWithName(
                "chtr", "changetrigger", new string[] { "chtrigger" }, cmdTriggerEdit);
            cmdTriggerEditCustom.CommandType = CommandType.Administrative;
            cmdTriggerEditCustom.IsVisible = false;
            cmdTriggerEditCustom.RegisterCommand(ref commands);

            ICommand cmdTriggerList = new TriggerListCmd();
            CommandWithName cmdTriggerListCustom = new CommandWithName(
                "ltr", "listtriggers", new string[] { "lstr" }, cmdTriggerList);
            cmdTriggerListCustom.CommandType = CommandType.Administrative;
            cmdTriggerListCustom.IsVisible = false;
            cmdTriggerListCustom.RegisterCommand(ref commands);

            ICommand cmdTriggerShowTypes = new TriggerShowTypesCmd();
            CommandWithName cmdTriggerShowTypesCustom = new CommandWithName(
                "stt", "showtriggertypes", cmdTriggerShowTypes);
            cmdTriggerShowTypesCustom.CommandType = CommandType.Administrative;
            cmdTriggerShowTypesCustom.IsVisible = false;
            cmdTriggerShowTypesCustom.RegisterCommand(ref commands);

            ICommand cmdShelve = new ShelveCmd();
            // shelve is hidden with no category. shelveset, right after, has no property
            // assignments and carries the alias "stash".
            CommandWithName cmdShelveCustom = new CommandWithName(
                string.Empty, "shelve", new string[] { "shelvefile" }, cmdShelve);
            cmdShelveCustom.IsVisible = false;
            cmdShelveCustom.RegisterCommand(ref commands);

            ICommand cmdShelveset = new ShelvesetCmd();
            CommandWithName cmdShelvesetCustom = new CommandWithName(
                string.Empty, "shelveset", new string[] { "stash" }, cmdShelveset);
            cmdShelvesetCustom.RegisterCommand(ref commands);

            ICommand cmdAnnotate = new AnnotateCmd();
            // annotate is given three strings: "blame" in the first slot, "annotate" in the second
            // and "ann" as an alias.
            CommandWithName cmdAnnotateCustom = new CommandWithName(
                "blame", "annotate", new string[] { "ann" }, cmdAnnotate);
            cmdAnnotateCustom.RegisterCommand(ref commands);

            ICommand cmdCheckDB = new CheckDBIntegrityCmd();
            // The database check, user listing, connection check and configure entries are all
            // Administrative with no IsVisible assignment.
            CommandWithName cmdCheckDBCustom = new CommandWithName(
                "chkdb", "checkdatabase", cmdCheckDB);
            cmdCheckDBCustom.CommandType = CommandType.Administrative;
            cmdCheckDBCustom.RegisterCommand(ref commands);

            ICommand cmdListUsers = new ListUsersCmd();
            CommandWithName cmdListUsersCustom = new CommandWithName(
                "lu", "listusers", cmdListUsers);
            cmdListUsersCustom.CommandType = CommandType.Administrative;
            cmdListUsersCustom.RegisterCommand(ref commands);

            ICommand cmdCheckConnection = new CheckConnectionCmd();
            CommandWithName cmdCheckConnectionCustom = new CommandWithName(
                string.Empty, "checkconnection", new string[] { "cc" }, cmdCheckConnection);
            cmdCheckConnectionCustom.CommandType = CommandType.Administrative;
            cmdCheckConnectionCustom.RegisterCommand(ref commands);

            ICommand cmdConfigure = new ConfigureClientCmd();
            CommandWithName cmdConfigureCustom = new CommandWithName(
                string.Empty, "configure", new string[] { "cfg" }, cmdConfigure);
            cmdConfigureCustom.CommandType = CommandType.Administrative;
            cmdConfigureCustom.RegisterCommand(ref commands);

            ICommand cmdLog = new LogCmd();
            // log uses an empty first string and the single alias "l", with default properties.
            CommandWithName cmdLogCustom = new CommandWithName(
                string.Empty, "log", new string[] { "l" }, cmdLog);
            cmdLogCustom.RegisterCommand(ref commands);

            ICommand cmdArchive = new ArchiveCmd();
            CommandWithName cmdArchiveCustom = new CommandWithName(
                "arch", "archive", cmdArchive);
            cmdArchiveCustom.CommandType = CommandType.Administrative;
            cmdArchiveCustom.RegisterCommand(ref commands);

            ICommand cmdBranchShowMain = new BranchShowMainCmd();
            // Of the branch and selector automation helpers here, getmainbranch and
            // getmergeneededbranches are hidden, while gettaskbranches, checkselectorsyntax and
            // manipulateselector have no IsVisible assignment.
            CommandWithName cmdBranchShowMainCustom = new CommandWithName(
                string.Empty, "getmainbranch", new string[] { "gmb" }, cmdBranchShowMain);
            cmdBranchShowMainCustom.CommandType = CommandType.Automation;
            cmdBranchShowMainCustom.IsVisible = false;
            cmdBranchShowMainCustom.RegisterCommand(ref commands);

            ICommand cmdGetTaskBranches = new GetTaskBranchesCmd();
            CommandWithName cmdGetTaskBranchesCustom = new CommandWithName(
                string.Empty, "gettaskbranches", new string[] { "gtb" }, cmdGetTaskBranches);
            cmdGetTaskBranchesCustom.CommandType = CommandType.Automation;
            cmdGetTaskBranchesCustom.RegisterCommand(ref commands);

            ICommand cmdBranchShowMerges = new BranchShowMergesCmd();
            CommandWithName cmdBranchShowMergesCustom = new CommandWithName(
                string.Empty, "getmergeneededbranches", new string[] { "gmnb" }, cmdBranchShowMerges);
            cmdBranchShowMergesCustom.CommandType = CommandType.Automation;
            cmdBranchShowMergesCustom.IsVisible = false;
            cmdBranchShowMergesCustom.RegisterCommand(ref commands);

            ICommand cmdCheckSelectorSyntax = new CheckSelectorSyntaxCmd();
            CommandWithName cmdCheckSelectorSyntaxCustom = new CommandWithName(
                string.Empty, "checkselectorsyntax", new string[] { "css" }, cmdCheckSelectorSyntax);
            cmdCheckSelectorSyntaxCustom.CommandType = CommandType.Automation;
            cmdCheckSelectorSyntaxCustom.RegisterCommand(ref commands);

            ICommand cmdManipulateSelector = new ManipulateSelectorCmd();
            CommandWithName cmdManipulateSelectorCustom = new CommandWithName(
                string.Empty, "manipulateselector", new string[] { "ms" }, cmdManipulateSelector);
            cmdManipulateSelectorCustom.CommandType = CommandType.Automation;
            cmdManipulateSelectorCustom.RegisterCommand(ref commands);

            ICommand cmdXLink = new XLinkCmd();
            // xlink takes the alias "xl" and keeps default properties.
            CommandWithName cmdXLinkCustom = new CommandWithName(
                string.Empty, "xlink", new string[] { "xl" }, cmdXLink);
            cmdXLinkCustom.RegisterCommand(ref commands);

            ICommand cmdFastImport = new FastImportCmd();
            // Names may contain a hyphen, as in "fast-import" and "fast-export". Both entries put
            // a two-letter string in the first slot and are Administrative.
            CommandWithName cmdFastImportCustom = new CommandWithName(
                "fi", "fast-import", cmdFastImport);
            cmdFastImportCustom.CommandType = CommandType.Administrative;
            cmdFastImportCustom.RegisterCommand(ref commands);

            ICommand cmdFastExport = new FastExportCmd();
            CommandWithName cmdFastExportCustom = new CommandWithName(
                "fe", "fast-export", cmdFastExport);
            cmdFastExportCustom.CommandType = CommandType.Administrative;
            cmdFastExportCustom.RegisterCommand(ref commands);

            ICommand cmdCodeReview = new CodeReviewCmd();
            CommandWithName cmdCodeReviewCustom = new CommandWithName(
                "cr", "codereview", cmdCodeReview);
            cmdCodeReviewCustom.CommandType = CommandType.Additional;
            cmdCodeReviewCustom.RegisterCommand(ref commands);

            ICommand cmdRevisionTree = new RevisionTreeCmd();
            // tree is a single-name entry, hidden and Additional.
            CommandWithName cmdRevisionTreeCustom = new CommandWithName(
                "tree", cmdRevisionTree);
            cmdRevisionTreeCustom.CommandType = CommandType.Additional;
            cmdRevisionTreeCustom.IsVisible = false;
            cmdRevisionTreeCustom.RegisterCommand(ref commands);

            ICommand cmdSync = new SyncCmd();
            // sync and synchronize are the two names of one SyncCmd, tagged Additional.
            CommandWithName cmdSyncCustom = new CommandWithName(
                "sync", "synchronize", cmdSync);
            cmdSyncCustom.CommandType = CommandType.Additional;
            cmdSyncCustom.RegisterCommand(ref commands);

            ICommand cmdPartial = new PartialCmd();
            CommandWithName cmdPartialCustom = new CommandWithName(
                "partial", cmdPartial);
            cmdPartialCustom.RegisterCommand(ref commands);

            ICommand cmdIssueTracker = new IssueTrackerCmd();
            CommandWithName cmdIssueTrackerCustom = new CommandWithName(
                "it", "issuetracker", cmdIssueTracker);
            cmdIssueTrackerCustom.RegisterCommand(ref commands);

            ICommand cmdLinkTask = new LinkTaskCmd();
            CommandWithName cmdLinkTaskCustom = new CommandWithName(
                string.Empty, "linktask", new string[] { "lt" }, cmdLinkTask);
            cmdLinkTaskCustom.CommandType = CommandType.Automation;
            cmdLinkTaskCustom.RegisterCommand(ref commands);

            ICommand cmdBranchHistory = new BranchHistoryCmd();
            CommandWithName cmdBranchHistoryCustom = new CommandWithName(
                string.Empty, "branchhistory", new string[] { "describebranchhistory", "dbh" }, cmdBranchHistory);
            cmdBranchHistoryCustom.CommandType = CommandType.Automation;
            cmdBranchHistoryCustom.IsVisible = false;
            cmdBranchHistoryCustom.RegisterCommand(ref commands);

            ICommand cmdLock = new LockCmd();
            // lock is the umbrella entry, Administrative with no IsVisible assignment. listlocks
            // and unlock, which use an empty first string with one alias each, are Administrative
            // and hidden.
            CommandWithName cmdLockCustom = new CommandWithName(
                "lock", cmdLock);
            cmdLockCustom.CommandType = CommandType.Administrative;
            cmdLockCustom.RegisterCommand(ref commands);

            ICommand cmdLockList = new LockListCmd();
            CommandWithName cmdLockListCustom = new CommandWithName(
                string.Empty, "listlocks", new string[] { "llck" }, cmdLockList);
            cmdLockListCustom.CommandType = CommandType.Administrative;
            cmdLockListCustom.IsVisible = false;
            cmdLockListCustom.RegisterCommand(ref commands);

            ICommand cmdLockUnlock = new LockUnlockCmd();
            CommandWithName cmdLockUnlockCustom = new CommandWithName(
                string.Empty, "unlock", new string[] { "unl" }, cmdLockUnlock);
            cmdLockUnlockCustom.CommandType = CommandType.Administrative;
            cmdLockUnlockCustom.IsVisible = false;
            cmdLockUnlockCustom.RegisterCommand(ref commands);

            ICommand cmdIOStats = new IOStatsCmd();
            // Three-argument form with an empty first string and no alias array, so "iostats" is
            // the only non-empty name this entry carries.
            CommandWithName cmdIOStatsCustom = new CommandWithName(
                string.Empty, "iostats", cmdIOStats);
            cmdIOStatsCustom.CommandType = CommandType.Administrative;
            cmdIOStatsCustom.RegisterCommand(ref commands);

            ICommand cmdPatch = new PatchCmd();
            CommandWithName cmdPatchCustom = new CommandWithName(
                "patch", cmdPatch);
            cmdPatchCustom.RegisterCommand(ref commands);

            ICommand cmdChangelist = new ChangelistCmd();
            CommandWithName cmdChangelistCustom = new CommandWithName(
                "clist", "changelist", cmdChangelist);
            cmdChangelistCustom.CommandType = CommandType.Additional;
            cmdChangelistCustom.RegisterCommand(ref commands);

            ICommand cmdPurge = new PurgeCmd();
            // From purge through accesstoken, every entry is hidden. wktreenodestatus and
            // addignorepattern are the ones in this group that set no category.
            CommandWithName cmdPurgeCustom = new CommandWithName(
                "purge", cmdPurge);
            cmdPurgeCustom.IsVisible = false;
            cmdPurgeCustom.CommandType = CommandType.Additional;
            cmdPurgeCustom.RegisterCommand(ref commands);

            ICommand cmdBrEx = new BrExCmd();
            CommandWithName cmdBrExCustom = new CommandWithName(
                "brex", "branchexplorer", cmdBrEx);
            cmdBrExCustom.IsVisible = false;
            cmdBrExCustom.CommandType = CommandType.Automation;
            cmdBrExCustom.RegisterCommand(ref commands);

            ICommand cmdApplyLocalChanges = new ApplyLocalChangesCmd();
            CommandWithName cmdApplyLocalChangesCustom = new CommandWithName(
                "al", "applylocal", cmdApplyLocalChanges);
            cmdApplyLocalChangesCustom.IsVisible = false;
            cmdApplyLocalChangesCustom.CommandType = CommandType.Automation;
            cmdApplyLocalChangesCustom.RegisterCommand(ref commands);

            ICommand cmdShowPendingMergeLinks = new ShowPendingMergeLinksCmd();
            CommandWithName cmdShowPendingMergeLinksCustom = new CommandWithName(
                "spl", "showpendinglinks", cmdShowPendingMergeLinks);
            cmdShowPendingMergeLinksCustom.IsVisible = false;
            cmdShowPendingMergeLinksCustom.CommandType = CommandType.Automation;
            cmdShowPendingMergeLinksCustom.RegisterCommand(ref commands);

            ICommand cmdWkTreeNodeStatus = new WkTreeNodeStatusCmd();
            CommandWithName cmdWkTreeNodeStatusCustom = new CommandWithName(
                "wktreenodestatus", cmdWkTreeNodeStatus);
            cmdWkTreeNodeStatusCustom.IsVisible = false;
            cmdWkTreeNodeStatusCustom.RegisterCommand(ref commands);

            ICommand cmdAddIgnorePattern = new AddIgnorePatternCmd();
            CommandWithName cmdAddIgnorePatternCustom = new CommandWithName(
                "addignorepattern", cmdAddIgnorePattern);
            cmdAddIgnorePatternCustom.IsVisible = false;
            cmdAddIgnorePatternCustom.RegisterCommand(ref commands);

            ICommand cmdAutoCheckin = new AutoCheckinCmd();
            CommandWithName cmdAutoCheckinCustom = new CommandWithName(
                "autoci", "autocheckin", cmdAutoCheckin);
            cmdAutoCheckinCustom.IsVisible = false;
            cmdAutoCheckinCustom.CommandType = CommandType.Additional;
            cmdAutoCheckinCustom.RegisterCommand(ref commands);

            ICommand cmdAccessToken = new AccessTokenCmd();
            CommandWithName cmdAccessTokenCustom = new CommandWithName(
                "accesstoken", cmdAccessToken);
            cmdAccessTokenCustom.IsVisible = false;
            cmdAccessTokenCustom.CommandType = CommandType.Administrative;
            cmdAccessTokenCustom.RegisterCommand(ref commands);

            ICommand cmdChangeset = new ChangesetCmd();
            CommandWithName cmdChangesetCustom = new CommandWithName(
                "cset", "changeset", cmdChangeset);
            cmdChangesetCustom.CommandType = CommandType.Additional;
            cmdChangesetCustom.RegisterCommand(ref commands);

            // AdminCmd is reached through the Admin namespace qualifier; the entry registers it
            // under the single name "admin".
            ICommand cmdAdmin = new Admin.AdminCmd();
            CommandWithName cmdAdminCustom = new CommandWithName(
                "admin", cmdAdmin);
            cmdAdminCustom.CommandType = CommandType.Administrative;
            cmdAdminCustom.RegisterCommand(ref commands);

            ICommand cmdSupport = new SupportCmd();
            CommandWithName cmdSupportCustom = new CommandWithName(
                "support", cmdSupport);
            cmdSupportCustom.CommandType = CommandType.Additional;
            cmdSupportCustom.RegisterCommand(ref commands);

            ICommand cmdWorkspace= new WorkspaceCmd();
            // The workspace umbrella entry has no property assignments, unlike the hidden
            // workspace list, move, delete and rename entries registered earlier.
            CommandWithName cmdWorkspaceCustom = new CommandWithName(
                "wk", "workspace", cmdWorkspace);
            cmdWorkspaceCustom.RegisterCommand(ref commands);

            ICommand cmdProfile = new ProfileCmd();
            CommandWithName cmdProfileCustom = new CommandWithName(
                "profile", cmdProfile);
            cmdProfileCustom.CommandType = CommandType.Additional;
            cmdProfileCustom.RegisterCommand(ref commands);

            ICommand cmdApiCmd = new CmApiCmd();
            // Last registration. Because the calls run in source order, an entry appended after
            // this one would be registered after every other entry.
            CommandWithName cmdApiCmdCustom = new CommandWithName(
                "api", cmdApiCmd);
            cmdApiCmdCustom.CommandType = CommandType.Automation;
            cmdApiCmdCustom.RegisterCommand(ref commands);
        }
    }
}
