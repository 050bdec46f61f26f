// Stand-in for the vendor's client library: query formatters for shelves and merge links (find shelve / find merge).
namespace Codice.Client.BaseCommands
{
    /// <summary>Rows of "find shelve": one row per shelve (a changeset with a negative id), columns in field order.</summary>
    public class ShelveFormatter : ObjectFormatter
    {
        public ShelveFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        /// <summary>The shelve's number (sh:N holds changeset -N) and the changeset it was made on.</summary>
        protected override string ResolveField(object row, string field)
        {
            ChangesetInfo sh = row as ChangesetInfo;
            if (sh != null && field == "shelveid")
                return (-sh.ChangesetId).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (sh != null && field == "parent")
                return sh.ParentId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return base.ResolveField(row, field);
        }
    }

    /// <summary>Rows of "find merge": one row per merge link, columns in field order.</summary>
    public class MergeFormatter : ObjectFormatter
    {
        public MergeFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }
    }
}
