/*
 * Exception types whose constructors build a fixed English message from the names, ids or specs
 * they are given. Most derive from NotFoundException, so one catch of that base covers each failed
 * lookup. WorkspaceLockedException derives straight from Exception, so such a handler does not
 * catch it.
 */
using System;

namespace Codice.Client.Api {

    /// <summary>
    /// Passes the message through unchanged; subclasses format theirs before calling this.
    /// </summary>
    public class NotFoundException : System.Exception {
        public NotFoundException(string message) : base(message) {
        }
    }

    public class RepositoryNotFoundException : NotFoundException {
        public RepositoryNotFoundException(string repName) :
            base(string.Format("Unknown repository: {0}", repName)) {
        }

        public RepositoryNotFoundException(string wkName, string wkPath) :
            base(string.Format("No repository found in workspace {0} ({1})",
                wkName, wkPath)) {
        }
    }

    public class WorkspaceNotFoundException : NotFoundException {
        public WorkspaceNotFoundException(string wkName) :
            base(string.Format("Unknown workspace: {0}", wkName)) {
        }
    }

    public class BranchNotFoundException : NotFoundException {
        public BranchNotFoundException(string fullBranchName, string repName) :
            base(string.Format("Branch '{0}' not found in repository {1}",
                fullBranchName, repName)) {
        }

        /// <summary>
        /// Takes only a spec, so the message calls the spec not valid and names no repository.
        /// </summary>
        public BranchNotFoundException(string spec) :
            base(string.Format("Branch spec {0} is not valid", spec)) {
        }
    }

    public class LabelNotFoundException : NotFoundException {
        public LabelNotFoundException(string labelName, string repName) :
            base(string.Format("Label '{0}' not found in repository {1}",
                labelName, repName)) {
        }

        public LabelNotFoundException(string spec) :
            base(string.Format("Label spec {0} is not valid", spec)) {
        }
    }

    public class ChangesetNotFoundException : NotFoundException {
        /// <summary>
        /// For example, (42, "main") gives "Changeset 42 not found in repository main".
        /// </summary>
        public ChangesetNotFoundException(long changesetId, string repName) :
            base(string.Format("Changeset {0} not found in repository {1}",
                changesetId, repName)) {
        }

        public ChangesetNotFoundException(string spec) :
            base(string.Format("Changeset spec {0} is not valid", spec)) {
        }
    }

    public class ParentChangesetNotFound : NotFoundException {
        public ParentChangesetNotFound(string branchName, string repName) :
            base(string.Format("Parent changeset of branch '{0}' not found in repository {1}",
                branchName, repName)) {
        }
    }

    public class ItemNotFoundException : NotFoundException {
        /// <summary>
        /// The message reorders the arguments: ("/src/a.cs", "changeset", "12", "main") gives "Item
        /// '/src/a.cs' not found in repository main at changeset 12."
        /// </summary>
        public ItemNotFoundException(string path, string objectType, string source, string repName) :
            base(string.Format("Item '{0}' not found in repository {1} at {2} {3}.",
                path, repName, objectType, source)) {
        }
    }

    public class RevisionNotFoundException : NotFoundException {
        public RevisionNotFoundException(long revId, string repName) :
            base(string.Format("Revision {0} not found in repository {1}",
                revId, repName)) {
        }
    }

    /// <summary>
    /// Thrown by ActionExecutor when it refuses a launch for a locked workspace; the workspace name
    /// appears quoted in the message.
    /// </summary>
    public class WorkspaceLockedException : System.Exception {
        public WorkspaceLockedException(string wkName) :
            base(string.Format("Unable to perform the requested action: workspace '{0}' is locked.",
                wkName)) {
        }
    }
}
