using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal partial class DiffCmd
    {
        /// <summary>
        /// Finds the difference of one path among those of a changeset, label, shelve or branch
        /// diff, and compares its two revisions.
        /// </summary>
        static int FindAndDiffRevisions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            string path,
            WorkspaceInfo wkInfo,
            TreeDiffer.Result result,
            TreeDiffer.Flags flags)
        {
            throw new NotImplementedException();
        }
    }
}
