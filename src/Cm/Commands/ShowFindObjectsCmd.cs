/*
 * Lists, for each object type the query formatter knows, the field names it accepts, one line per
 * type in the form "type: field1, field2". The table comes from subclassing QueryFormatter. A
 * throwaway instance is built for BRANCH with the remaining arguments null, and its protected
 * mFomatters dictionary is exposed.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ShowFindObjectsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWFINDOBJECTS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWFINDOBJECTS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWFINDOBJECTS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Types appear in the dictionary's enumeration order, lower-cased, with their fields
            // joined by a comma and a space.
            foreach (KeyValuePair<EnumQueryObjectType, List<string>> entry in new FieldTable(notifier).Fields)
            {
                notifier.NotifyMessage(string.Format("{0}: {1}",
                    entry.Key.ToString().ToLower(), string.Join(", ", entry.Value)));
            }

            return 0;
        }

        /// <summary>
        /// Exposes the per-type field table the formatter checks its format against.
        /// </summary>
        class FieldTable : QueryFormatter
        {
            /// <summary>
            /// The object type and null arguments exist only to satisfy the base constructor;
            /// afterwards only the field table is read.
            /// </summary>
            internal FieldTable(ICmdNotifier notifier)
                : base(notifier, EnumQueryObjectType.BRANCH, null, null, null, null)
            {
            }

            internal Dictionary<EnumQueryObjectType, List<string>> Fields
            {
                // Returns the base's own dictionary reference, not a copy, so changing it would
                // change what the formatter checks against.
                get { return mFomatters; }
            }
        }
    }
}
