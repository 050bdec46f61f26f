/*
 * Collects the names of undone items from progress callbacks: each SetProgressElement stores the
 * current text, and each NotifyProgress appends it to UndoneItems.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.Api
{
    internal class UndoProgressNotifier : IProgressNotifier
    {
        internal List<string> UndoneItems { get { return mUndoneItems; } }

        List<string> mUndoneItems = new List<string>();
        string mCurrentItem = string.Empty;

        public void SetProgressElement(ProgressEventArgs e)
        {
            mCurrentItem = e.ProgressText;
        }

        public void NotifyProgress() {
            // If SetProgressElement has not been called yet, an empty string is recorded.
            mUndoneItems.Add(mCurrentItem);
        }

        public void SetProgressTotalWork(int totalElements) {}
    }
}
