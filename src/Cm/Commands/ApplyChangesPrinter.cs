/*
 * Prints the result of applying local changes: each change as its short type codes followed by its
 * path relative to the workspace, or a header and the dependencies that stopped the operation.
 * Items that are not ChangeInfo objects are printed with ToString.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Prints what applylocal did: the local changes it turned into pending changes, or the
    /// changes the selected ones depend on when it could not apply them alone.
    /// </summary>
    internal class ApplyChangesPrinter
    {
        internal ApplyChangesPrinter(WorkspaceInfo wkInfo, ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mNotifier = notifier;
        }

        /// <summary>
        /// A null list prints nothing.
        /// </summary>
        internal void PrintChanges(IList appliedChanges)
        {
            if (appliedChanges == null)
                return;

            foreach (object change in appliedChanges)
                PrintChange(change);
        }

        internal void PrintDependencies(IList dependencies, DependenciesOperation operation)
        {
            // The header is sent as an error and depends on the operation: Undo gets its own
            // message and every other operation gets the apply-local one.
            mNotifier.NotifyError(BaseCommandsLocalization.GetString(
                operation == DependenciesOperation.Undo ?
                    BaseCommandsLocalization.Name.UndoDependenciesFound :
                    BaseCommandsLocalization.Name.ApplyLocalDependenciesFound));

            foreach (object dependency in dependencies)
                PrintChange(dependency);
        }

        void PrintChange(object change)
        {
            ChangeInfo changeInfo = change as ChangeInfo;

            // Any item that is not a ChangeInfo is printed as plain text.
            if (changeInfo == null)
            {
                mNotifier.NotifyMessage(change.ToString());
                return;
            }

            // Several change types become one space-separated field of short codes.
            string type = string.Join(" ",
                WorkspaceStatusConstants.GetShortTypesArray(changeInfo.ChangeTypes));

            string path = GetRelativePath(changeInfo.GetFullPath());

            // The raw message carries the formatted line along with the type and the path as
            // separate values.
            mNotifier.NotifyRawMessage(
                string.Format("{0} {1}", type, path), type, path);
        }

        string GetRelativePath(string fullPath)
        {
            // Without a workspace or a path, the full path is returned unchanged.
            if (mWkInfo == null || string.IsNullOrEmpty(fullPath))
                return fullPath;

            // With a client path of /wk and a full path of /wk/src/a.cs the result is src/a.cs; a
            // path outside the workspace is returned with leading ".." segments.
            return System.IO.Path.GetRelativePath(mWkInfo.ClientPath, fullPath);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly ICmdNotifier mNotifier;
    }
}
