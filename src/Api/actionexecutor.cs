/*
 * Runs an action on a background task for a workspace and keeps, per workspace id, the watcher
 * given at launch and the last exception the action threw, so callers can poll them later. A
 * launch refuses locked workspaces, records the watcher, clears the old exception, then starts the
 * task. A continuation stores any fault. Locks are always taken workspace lock first, then the
 * global lock, and only the global lock guards the three maps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Codice.Client.Api.Operations;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Api {
    public class ActionExecutor : IActionExecutor {
        protected ActionExecutor() {
            mWatchers = new Dictionary<Guid, IOperationWatcher>();
            mCmdExceptions = new Dictionary<Guid, Exception>();
            mPerWorkspaceLocks = new Dictionary<Guid, object>();
        }

        internal ActionExecutor(
            IBaseCommands baseCommands) : this() {

            mBaseCommands = baseCommands;
        }

        public void LaunchNotifierAction(
            WorkspaceInfo wkInfo, IOperationWatcher notifier, Action action) {
            Task launchedTask;

            // All per-workspace state (watcher, last exception) is read and written under that
            // workspace's own lock, so different workspaces run in parallel; the maps that hold it
            // are shared, so each access to them also takes the global lock.
            lock (GetWorkspaceLock(wkInfo.Id)) {
                // Throws before any state changes, so a refused launch keeps the previous watcher
                // and exception.
                CheckIsUnlockedWorkspace(wkInfo);

                SetWatcher(wkInfo.Id, notifier);
                // Clearing the old fault makes GetException return null while this action runs or
                // after it succeeds.
                SetException(wkInfo.Id, null);

                // The lock covers only starting the task; the action itself runs outside it.
                launchedTask = Task.Factory.StartNew(action);

                // These two options together leave only the Faulted state, so the continuation
                // runs just when the action threw.
                launchedTask.ContinueWith((antecedent) => ProcessException(
                        launchedTask, wkInfo.Id),
                    TaskContinuationOptions.NotOnRanToCompletion |
                    TaskContinuationOptions.NotOnCanceled);
            }
        }

        /// <summary>
        /// Returns null for a workspace that has never launched an action.
        /// </summary>
        public IOperationWatcher GetOperationWatcher(Guid wkId) {
            lock (GetWorkspaceLock(wkId)) {
                IOperationWatcher watcher;

                lock (mGlobalLock) {
                    if (!mWatchers.TryGetValue(wkId, out watcher))
                        return null;
                }

                return watcher;
            }
        }

        public Exception GetException(Guid wkId) {
            lock (GetWorkspaceLock(wkId)) {
                Exception cmdException;

                lock (mGlobalLock) {
                    if (!mCmdExceptions.TryGetValue(wkId, out cmdException))
                        return null;
                }

                return cmdException;
            }
        }

        /// <summary>
        /// A lock is created on first use for an id and kept for the executor's lifetime, so every
        /// caller with the same id gets the same object.
        /// </summary>
        private object GetWorkspaceLock(Guid wkId) {
            lock (mGlobalLock) {
                object perWorkspaceLock;

                if (!mPerWorkspaceLocks.TryGetValue(wkId, out perWorkspaceLock)) {
                    perWorkspaceLock = new object();
                    mPerWorkspaceLocks.Add(wkId, perWorkspaceLock);
                }

                return perWorkspaceLock;
            }
        }

        private void CheckIsUnlockedWorkspace(WorkspaceInfo wkInfo) {
            if (!mBaseCommands.IsWorkspaceLocked(wkInfo))
                return;

            throw new WorkspaceLockedException(wkInfo.Name);
        }

        private void SetWatcher(Guid wkId, IOperationWatcher watcher) {
            lock (mGlobalLock)
                mWatchers[wkId] = watcher;
            // The notifier must not be null. Its command notifier goes to the single shared
            // commands object, so that object holds the notifier from the most recent launch.
            mBaseCommands.SetNotifier(watcher.GetCmdNotifier());
        }

        private void ProcessException(Task executedTask, Guid wkId) {
            if (executedTask.Exception == null)
                return;

            // Flatten unwraps nested aggregate exceptions and each inner one is stored in turn, so
            // the last one wins. Returning true marks all of them handled, so nothing is rethrown.
            executedTask.Exception.Flatten().Handle((ex) => {
                lock (GetWorkspaceLock(wkId)) {
                    SetException(wkId, ex);
                    return true;
                }
            });
        }

        private void SetException(Guid wkId, Exception exception) {
            lock (mGlobalLock)
                mCmdExceptions[wkId] = exception;
        }

        object mGlobalLock = new object();

        Dictionary<Guid, IOperationWatcher> mWatchers;
        Dictionary<Guid, Exception> mCmdExceptions;
        Dictionary<Guid, object> mPerWorkspaceLocks;

        IBaseCommands mBaseCommands;
    }
}
