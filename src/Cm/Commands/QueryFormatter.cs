/*
 * Turns query results into text lines using a format string with named placeholders such as {id,
 * -8}. The constructor picks the type's default format when none is given, rewrites names into
 * positional indexes and rejects names not allowed for the object type. PrintQueryResult builds a
 * type-specific ObjectFormatter from the field names, resolves one string array per result row and
 * fills the format with it. Dump prints each line at once, or buffers it in sbQuery when a dump
 * file is set. The file is written only by PrintSuffixAndDump, so that call must come after all
 * results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class QueryFormatter
    {
        // This mechanism allow us to print by console in
        // an structurated way the results of a query
        protected Dictionary<EnumQueryObjectType, List<string>> mFomatters;

        // Formatter variables
        private string mFormat;
        /// <summary>
        /// Passed unchanged to every ObjectFormatter; here it may stay null, while the XML subclass
        /// substitutes its own default.
        /// </summary>
        private string mDateFormat;
        /// <summary>
        /// Lowercase field names in positional order: entry i names the value that fills
        /// placeholder {i} in mFormat and column i of each resolved row.
        /// </summary>
        private string[] mFields;
        private EnumQueryObjectType mObjectType;

        /// <summary>
        /// When null, the notifier encoding is left untouched and the dump file is written with
        /// Encoding.Default.
        /// </summary>
        protected Encoding mEncoding;
        /// <summary>
        /// Null sends every line straight to the notifier; any other value makes Dump accumulate
        /// lines for a single write at the end.
        /// </summary>
        protected string mDumpfile;
        private ICmdNotifier mNotifier;
        /// <summary>
        /// Holds all dumped lines, each ended with CRLF; used only when mDumpfile is set.
        /// </summary>
        protected StringBuilder sbQuery = new StringBuilder();

        internal QueryFormatter(ICmdNotifier notifier, EnumQueryObjectType type, string format, string dateformat, string dumpfile, Encoding encoding)
        {
            mEncoding = encoding;
            mDumpfile = dumpfile;
            mNotifier = notifier;
            // The notifier encoding changes only when one is given.
            if (encoding != null)
                mNotifier.SetEncoding(encoding);

            // Allowed field names per object type. This table must be filled before the default
            // format is chosen, because the XmlQueryFormatter override of GetDefaultFormat builds
            // its template from it. Types absent from the table skip validation in
            // CheckFormatFields.
            mFomatters = new Dictionary<EnumQueryObjectType, List<string>>() {
        { EnumQueryObjectType.BRANCH, new List<string>(new string[] { "id", "comment", "date", "owner", "name", "parent", "repository", "repname", "repserver", "type", "changeset" , "guid"}) },
        { EnumQueryObjectType.REVISION, new List<string>(new string[] { "id", "comment", "date", "owner", "type", "size", "changeset", "parent", "item", "itemid", "branch", "path", "repository", "repname", "repserver" , "hash"}) },
        { EnumQueryObjectType.LABEL, new List<string>(new string[] { "id", "comment", "date", "owner", "name", "changeset", "repository", "repname", "repserver" ,"branch", "branchid"}) },
        { EnumQueryObjectType.LINKENTITY, new List<string>(new string[] { "id", "comment", "date", "owner", "name", "repository", "repname", "repserver"}) },
        { EnumQueryObjectType.ATTRIBUTEENTITY, new List<string>(new string[] { "id", "comment", "date", "owner", "name", "repository", "repname", "repserver"}) },
        { EnumQueryObjectType.CHANGESET, new List<string>(new string[] { "id", "changesetid", "comment", "date", "owner", "repository", "repname", "repserver", "branch", "parent", "guid", "rootrev" }) },
        { EnumQueryObjectType.SHELVE, new List<string>(new string[] { "id", "shelveid", "comment", "date", "owner", "repository", "repname", "repserver", "parent", "guid" }) },
        { EnumQueryObjectType.USER, new List<string>(new string[] { "name", "code", "group" }) },
        { EnumQueryObjectType.LINK, new List<string>(new string[] { "id", "comment", "date", "owner", "type", "srcid", "srccomment", "srcdate", "srcowner", "srcrepid", "srcrepname", "srcrepserver", "dstid", "dstcomment", "dstdate", "dstowner", "dstrepid", "dstrepname", "dstrepserver" }) },
        { EnumQueryObjectType.MERGE, new List<string>(new string[] { "id", "date", "owner", "type", "srcid", "srccomment", "srcdate", "srcowner", "srcchangeset", "srcbranch", "dstid", "dstcomment", "dstdate", "dstowner", "dstchangeset", "dstbranch", "baseid", "basecomment", "basedate", "baseowner", "basechangeset", "basebranch", "src", "dst" }) },
        { EnumQueryObjectType.ATTRIBUTE, new List<string>(new string[] { "id", "comment", "date", "owner", "type", "srcid", "srccomment", "srcdate", "srcowner", "srcrepid", "srcrepname", "srcrepserver", "name", "value" }) },
        { EnumQueryObjectType.REMOVEDREALIZATION, new List<string>(new string[] { "itemid", "branch", "dirrevid", "changeset", "item", "path", "id", "repid", "repository", "repname", "repserver" , "comment", "date", "owner" }) },
        { EnumQueryObjectType.MOVEDREALIZATION, new List<string>(new string[] { "id", "repid", "repository", "repname", "repserver" , "owner", "itemid", "srcbranch", "srcdirrevid", "srcchangeset", "dstbranch", "dstdirrevid", "dstchangeset", "srcpath", "srcitem", "dstpath", "dstitem", "comment", "date" }) }, 
        { EnumQueryObjectType.REPLICATIONSOURCE, new List<string>(new string[] { "id", "server", "repository", "repname", "guid" }) },
        { EnumQueryObjectType.REPLICATIONLOG, new List<string>(new string[] { "id", "owner", "date", "server", "repository", "repname", "package" }) },
        { EnumQueryObjectType.REVIEW, new List<string>(new string[] { "id", "owner", "date", "title", "status", "assignee", "targettype", "target" }) },
        { EnumQueryObjectType.REVIEWCOMMENT, new List<string>(new string[] { "id", "owner", "date", "comment", "revisionid", "reviewid", "location" }) },
        { EnumQueryObjectType.CHANGEREVIEWCOMMENT, new List<string>(new string[] { "id", "owner", "date", "comment", "revisionid", "reviewid", "location", "type","parent","changeset", "appliedinchangeset", "guid" }) },
        { EnumQueryObjectType.SECUREDPATH, new List<string>(new string[] { "id", "owner", "date", "path", "tag", "branches" }) }, 
            };

            mObjectType = type;
            // Only null selects the default; an empty string is kept and yields a format with no
            // fields.
            if (format == null)
                format = GetDefaultFormat(type);
            mDateFormat = dateformat;
            // We have a collection of default formatters divided by object type
            // (user, changeset, revision, etc)

            ParseFormatString(format);
            // This method sort the format parameters as diffrent Plastic CM objects have in diff order

            CheckFormatFields();
            // This method checks if the current formatter is valid for the current object
        }

        /// <summary>
        /// Chooses the built-in text template for a type; a type with no case returns "", which
        /// parses to no fields and prints empty lines.
        /// </summary>
        protected virtual string GetDefaultFormat(EnumQueryObjectType type)
        {
            switch (type)
            {
                case EnumQueryObjectType.REVISION:
                    return REVISION_FORMAT;

                case EnumQueryObjectType.BRANCH:
                    return BRANCH_FORMAT;

                case EnumQueryObjectType.LABEL:
                    return MARKER_FORMAT;

                case EnumQueryObjectType.LINKENTITY:
                    return LINKENTITY_FORMAT;

                case EnumQueryObjectType.ATTRIBUTEENTITY:
                    return ATTRIBUTEENTITY_FORMAT;

                case EnumQueryObjectType.CHANGESET:
                    return CHANGESET_FORMAT;

                case EnumQueryObjectType.SHELVE:
                    return SHELVE_FORMAT;

                case EnumQueryObjectType.USER:
                    return USER_FORMAT;

                case EnumQueryObjectType.LINK:
                    return LINK_FORMAT;

                case EnumQueryObjectType.MERGE:
                    return MERGE_FORMAT;

                case EnumQueryObjectType.ATTRIBUTE:
                    return ATTRIBUTE_FORMAT;

                case EnumQueryObjectType.REMOVEDREALIZATION:
                    return REMOVEDREALIZATION_FORMAT;

                case EnumQueryObjectType.MOVEDREALIZATION:
                    return MOVEDREALIZATION_FORMAT;

                case EnumQueryObjectType.REPLICATIONSOURCE:
                    return REPLICATION_SOURCE_FORMAT;

                case EnumQueryObjectType.REPLICATIONLOG:
                    return REPLICATION_LOG_FORMAT;

                case EnumQueryObjectType.REVIEW:
                    return REVIEW_FORMAT;

                case EnumQueryObjectType.REVIEWCOMMENT:
                    return REVIEWCOMMENT_FORMAT;

                case EnumQueryObjectType.CHANGEREVIEWCOMMENT:
                    return CHANGEREVIEWCOMMENT_FORMAT;

                case EnumQueryObjectType.SECUREDPATH:
                    return SECUREDPATH_FORMAT;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Each placeholder is {name} or {name, alignment}; after parsing it becomes a
        /// composite-format item such as {3, -8}, left-aligned and padded to 8 characters. Literal
        /// text like "#" is copied as is.
        /// </summary>
        protected string REVISION_FORMAT =
            "{id, -8} {date} {type} {owner, -8} {path}#{branch}#{changeset}   {comment}";
        protected string REMOVEDREALIZATION_FORMAT =
            "{date} {owner, -8} {changeset, -8} {branch, -20} {path}";
        protected string MOVEDREALIZATION_FORMAT =
            "{owner, -8} {date} {srcchangeset, -8} {srcbranch, -20} {srcpath} {dstchangeset, -8} {dstbranch, -20} {dstpath}";
        protected string BRANCH_FORMAT =
            "{id, -8} {date} {name, -8} {owner, -8} {repository} {type}";
        protected string MARKER_FORMAT =
            "{id, -8} {date} {name, -8} {changeset} {branch, -20} {owner, -8} {repository}";
        protected string LINKENTITY_FORMAT =
            "{id, -8} {date} {name, -8} {owner}";
        protected string ATTRIBUTEENTITY_FORMAT =
            "{id, -8} {date} {name, -8}  {owner, -8} {repository}";
        protected string CHANGESET_FORMAT =
            "{id, -8} {changesetid, -8} {branch, -20} {date} {owner, -8} {repository} {comment}";
        protected string SHELVE_FORMAT =
            "{id, -8} {shelveid, -8} {date} {owner, -8} {repository} {comment}";
        protected string USER_FORMAT =
            "{name, -20} {group}";
        protected string MERGE_FORMAT =
            "{src} --> {dst}";
        /// <summary>
        /// Text outside braces, such as "objid:" or " --&gt; ", is copied into every line
        /// unchanged.
        /// </summary>
        protected string LINK_FORMAT =
            "objid:{srcid}@repid:{srcrepid}@repserver:{srcrepserver} --> objid:{dstid}@repid:{dstrepid}@repserver:{dstrepserver}";
        protected string ATTRIBUTE_FORMAT =
            "objid:{srcid}@repid:{srcrepid}@repserver:{srcrepserver} -- {type} --> {value}";
        protected string REPLICATION_SOURCE_FORMAT = "{id, -8} {repository}@{server} {guid, -36}";
        protected string REPLICATION_LOG_FORMAT = "{id, -8} {date} {repository}@{server} {package, -3} {owner}";
        protected string REVIEW_FORMAT = "{id, -8} {date} {owner, -8} {status} {assignee} \"{title}\" {targettype} {target}";
        protected string REVIEWCOMMENT_FORMAT = "{reviewid} {date} {owner, -8} {comment} [{revisionid}-{location}]";
        protected string CHANGEREVIEWCOMMENT_FORMAT = "{reviewid} {date} {owner, -8} {type, -10} {parent} {comment} [{revisionid}-{location}]";
        protected string SECUREDPATH_FORMAT = "{id, -8} {path, -20} {tag, -20} {branches}";

        /// <summary>
        /// Hook run before results; plain text has no header, while the XML subclass writes its
        /// declaration and root tag here.
        /// </summary>
        internal virtual void PrintPreffix()
        {
            // Template method
        }

        /// <summary>
        /// Writes the whole buffer in one call; with no dump file it does nothing, because every
        /// line was already printed.
        /// </summary>
        internal virtual void PrintSuffixAndDump()
        {
            if (mDumpfile != null)
            {
                Encoding encoding = mEncoding;
                if (encoding == null)
                    encoding = Encoding.Default;
                BaseServices.WriteFile(mDumpfile, encoding.GetBytes(sbQuery.ToString()));
            }
            // Template method
        }

        /// <summary>
        /// Revision and realization formatters also get the workspace info. Each resolved row holds
        /// its values in mFields order, so value i fills placeholder {i}. Repeated calls append to
        /// the same output or buffer.
        /// </summary>
        internal void PrintQueryResult(RepositoryInfo repInfo, WorkspaceInfo wkInfo, IList result)
        {
            ObjectFormatter formater = null;

            switch (mObjectType)
            {
                case EnumQueryObjectType.REVISION:
                    formater = new RevisionFormatter(repInfo, wkInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.BRANCH:
                    formater = new BranchFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.LABEL:
                    formater = new MarkerFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.LINKENTITY:
                    formater = new LinkEntityFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.ATTRIBUTEENTITY:
                    formater = new AttributeEntityFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.CHANGESET:
                    formater = new ChangesetFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.SHELVE:
                    formater = new ShelveFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.USER:
                    formater = new UserFormatter(result, mFields);
                    break;
                case EnumQueryObjectType.LINK:
                    formater = new LinkFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.MERGE:
                    formater = new MergeFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.ATTRIBUTE:
                    formater = new AttributeFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.REMOVEDREALIZATION:
                    formater = new RemovedRealizationFormater(repInfo, wkInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.MOVEDREALIZATION:
                    formater = new MoveRealizationFormater(repInfo, wkInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.REPLICATIONSOURCE:
                    formater = new ReplicationSourceFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.REPLICATIONLOG:
                    formater = new ReplicationLogFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.REVIEW:
                    formater = new ReviewFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.REVIEWCOMMENT:
                    formater = new ReviewCommentFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.CHANGEREVIEWCOMMENT:
                    formater = new ChangeReviewCommentFormatter(repInfo, result, mFields, mDateFormat);
                    break;
                case EnumQueryObjectType.SECUREDPATH:
                    formater = new SecuredPathFormatter(repInfo, result, mFields, mDateFormat);
                    break;
            }

            string[][] values = formater.Resolve();
            for (int i = 0; i < values.Length; ++i)
            {
                string format = mFormat;
                // The string[] is passed as the params object[] itself, so each element becomes
                // one format argument, after the escaping hook has run.
                string msg = string.Format(format, ScapeSolvedFields(values[i]));
                Dump(msg);
            }
        }

        /// <summary>
        /// Hook for per-value escaping; plain text returns the values unchanged.
        /// </summary>
        protected virtual string[] ScapeSolvedFields(string[] solvedFields)
        {
            return solvedFields;
        }

        /// <summary>
        /// Example: "{id, -8} {date} {owner}" captures [id, date, owner], sorts to [date, id,
        /// owner] and reverses to [owner, id, date]. The replacements then give "{1, -8} {2} {0}",
        /// with mFields [owner, id, date]. Reverse order replaces a longer name before any name
        /// that is its prefix, so "{srcid" is handled before "{src" can corrupt it. A repeated name
        /// maps all its occurrences to its first index.
        /// </summary>
        private void ParseFormatString(string format)
        {
            string pattern = "[{]([A-Za-z]+)";
            List<string> fields = new List<string>();
            foreach (Match m in Regex.Matches(format, pattern, RegexOptions.IgnoreCase))
                fields.Add(m.Groups[1].ToString());

            fields.Sort();
            fields.Reverse();

            // Replace is case-sensitive and uses the name as written; lowercasing happens only
            // afterwards, so "{ID}" still becomes "{0}" with field "id".
            for (int i = 0; i < fields.Count; i++)
                format = format.Replace("{" + fields[i], "{" + i);

            for (int i = 0; i < fields.Count; i++)
                fields[i] = fields[i].ToLower();

            mFormat = format;
            mFields = fields.ToArray();
        }

        /// <summary>
        /// Names are compared after lowercasing. The first name not in the type's list throws a
        /// CmClientException carrying "FORMATTER_ERROR" and that name.
        /// </summary>
        private void CheckFormatFields()
        {
            List<string> allowedfields;
            if (mFomatters.TryGetValue(mObjectType, out allowedfields))
                foreach (string field in mFields)
                    if (!allowedfields.Contains(field))
                        throw new CmClientException("FORMATTER_ERROR", field);
        }

        /// <summary>
        /// Lines always end in CRLF in the buffer, whatever the platform.
        /// </summary>
        protected void Dump(string msg)
        {
            if (mDumpfile == null)
            {
                mNotifier.NotifyMessage(msg);
                return;
            }

            sbQuery.Append(msg);
            sbQuery.Append("\r\n");
        }
    }
}
