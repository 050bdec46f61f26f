/*
 * Emits query results as XML by reusing the QueryFormatter pipeline with a generated template per
 * object type. Each allowed field becomes an uppercase element holding its placeholder, inside an
 * element named after the type. PrintPreffix writes the XML declaration and opening root, and
 * PrintSuffixAndDump closes the root before the base write. Every resolved value is XML-escaped
 * before formatting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class XmlQueryFormatter : QueryFormatter
    {
        protected virtual string GetFormatterString(string caption, List<string> fields)
        {
            StringBuilder strFields = new StringBuilder();
            foreach (string field in fields)
            {
                // Example: "id" yields "    <ID>{id}</ID>" plus CRLF; "{{" and "}}" emit literal
                // braces around the field name.
                strFields.Append(string.Format("    <{0}>{{{1}}}</{0}>\r\n", field.ToUpper(), field));
            }
            return string.Format("  <{0}>\r\n{1}  </{0}>", caption, strFields.ToString());
        }

        protected override string GetDefaultFormat(EnumQueryObjectType type)
        {
            // The base constructor fills mFomatters before it calls this override, so the table is
            // present there.
            if (mFomatters != null)
            {
                string caption = type.ToString().ToUpper();
                List<string> fields;
                mFomatters.TryGetValue(type, out fields);
                return GetFormatterString(caption, fields);
            }
            return null;
        }
        /// <summary>
        /// A null or empty date format becomes "yyyy-MM-ddTHH:mm:ssK", where K appends time zone
        /// information.
        /// </summary>
        internal XmlQueryFormatter(ICmdNotifier notifier, EnumQueryObjectType type, String format, String dateformat, String file, Encoding encoding)
            : base(notifier, type, format, (String.IsNullOrEmpty(dateformat))
                ? "yyyy-MM-ddTHH:mm:ssK" : dateformat,
              file,
              encoding)
        {
        }

        internal override void PrintPreffix()
        {
            Encoding encoding = mEncoding;
            if (encoding == null)
                encoding = Encoding.UTF8;
            // WebName supplies the declared encoding name, for example "utf-8" for UTF8.
            string msg = string.Format("<?xml version=\"1.0\" encoding=\"{0}\" ?>\r\n<PLASTICQUERY>",
              encoding.WebName);
            Dump(msg);
        }

        internal override void PrintSuffixAndDump()
        {
            string queryend = "</PLASTICQUERY>";
            Dump(queryend);
            // The closing tag must be dumped before the base call writes the buffer, or the file
            // would end without it.
            base.PrintSuffixAndDump();
        }

        protected override string[] ScapeSolvedFields(string[] solvedFields)
        {
            string[] scapedSolvedFields = new string[solvedFields.Length];
            for (int i = 0; i < solvedFields.Length; ++i)
            {
                scapedSolvedFields[i] = ScapeTextField(solvedFields[i]);
            }
            return scapedSolvedFields;
        }

        string ScapeTextField(string text)
        {
            // Replaces <, >, &, " and ' with entities, so "a<b" becomes "a&lt;b".
            return SecurityElement.Escape(text);
        }
    }
}
