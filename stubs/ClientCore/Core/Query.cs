// Stand-in for the vendor's client library: find/query results (QueryResult, EnumQueryObjectType) and the formatters that turn rows into field values.
using System.Globalization;
using System.Reflection;

namespace Codice.CM.Common
{
    public enum EnumQueryObjectType
    {
        REVISION,
        BRANCH,
        Branch = BRANCH,
        LABEL,
        LINKENTITY,
        ATTRIBUTEENTITY,
        CHANGESET,
        SHELVE,
        USER,
        LINK,
        MERGE,
        ATTRIBUTE,
        REMOVEDREALIZATION,
        MOVEDREALIZATION,
        REPLICATIONSOURCE,
        REPLICATIONLOG,
        REVIEW,
        REVIEWCOMMENT,
        CHANGEREVIEWCOMMENT,
        SECUREDPATH,
    }

    /// <summary>Rows of a find query: Result[i] holds the rows found in RepInfos[i] (each a concrete List&lt;T&gt;).</summary>
    public class QueryResult
    {
        public EnumQueryObjectType ObjectType { get; set; }
        public IList[] Result { get; set; } = new IList[0];
        public RepositoryInfo[] RepInfos { get; set; } = new RepositoryInfo[0];

        public QueryResult() { }

        public QueryResult(EnumQueryObjectType objectType, IList[] result, RepositoryInfo[] repInfos)
        {
            ObjectType = objectType;
            Result = result;
            RepInfos = repInfos;
        }
    }

    /// <summary>
    /// Turns query rows into strings, one per requested field. Fields common to all objects (id,
    /// comment, date, owner, guid, repository...) are solved here; any other field is read from a
    /// public property or field of the row with that name (case-insensitive), or from the row when
    /// it is a dictionary.
    /// </summary>
    public class ObjectFormatter
    {
        protected RepositoryInfo mRepInfo;
        protected WorkspaceInfo mWkInfo;
        protected IList mResult;
        protected string[] mFields;
        protected string mDateFormat;

        public ObjectFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : this(repInfo, null, result, fields, dateFormat)
        {
        }

        public ObjectFormatter(RepositoryInfo repInfo, WorkspaceInfo wkInfo, IList result, string[] fields, string dateFormat)
        {
            mRepInfo = repInfo;
            mWkInfo = wkInfo;
            mResult = result ?? new ArrayList();
            mFields = fields ?? new string[0];
            mDateFormat = dateFormat;
        }

        public virtual string[][] Resolve()
        {
            string[][] rows = new string[mResult.Count][];
            for (int i = 0; i < mResult.Count; i++)
            {
                object row = mResult[i];
                string[] values = new string[mFields.Length];
                for (int j = 0; j < mFields.Length; j++)
                    values[j] = ResolveField(row, mFields[j].ToLowerInvariant()) ?? string.Empty;
                rows[i] = values;
            }
            return rows;
        }

        protected virtual string ResolveField(object row, string field)
        {
            ObjectInfo info = row as ObjectInfo;
            switch (field)
            {
                case "repository":
                    return mRepInfo == null ? string.Empty : mRepInfo.GetRepSpec().ToDisplayString();
                case "repname":
                    return mRepInfo == null ? string.Empty : mRepInfo.Name;
                case "repserver":
                    return mRepInfo == null ? string.Empty : ResolveServer.ToDisplayString(mRepInfo.Server);
                case "repid":
                    return mRepInfo == null ? string.Empty : mRepInfo.Id.ToString();
            }

            if (info != null)
            {
                switch (field)
                {
                    case "id": return info.Id.ToString(CultureInfo.InvariantCulture);
                    case "comment": return info.Comment ?? string.Empty;
                    case "date": return FormatDate(info.LocalTimeStamp);
                    case "owner": return GetOwnerName(info.Owner);
                    case "guid": return info.GUID.ToString();
                }
            }

            return ReadMember(row, field);
        }

        protected string FormatDate(DateTime date)
        {
            if (string.IsNullOrEmpty(mDateFormat))
                return date.ToString(CultureInfo.CurrentCulture);
            return date.ToString(mDateFormat, CultureInfo.CurrentCulture);
        }

        protected string GetOwnerName(SEID owner)
        {
            if (owner == null)
                return string.Empty;
            try
            {
                string server = mRepInfo == null ? null : mRepInfo.Server;
                string name = server == null
                    ? UserInfo.Get().GetNameFromSeidOnDefaultServer(owner)
                    : UserInfo.Get().GetNameFromSeidOnServer(server, owner);
                return string.IsNullOrEmpty(name) ? owner.Data : name;
            }
            catch (Exception)
            {
                return owner.Data ?? string.Empty;
            }
        }

        /// <summary>The full name of a branch of the formatter's repository.</summary>
        protected virtual string GetBranchName(long branchId)
        {
            BranchInfo branch = State == null ? null : State.Branches.FirstOrDefault(b => b.Id == branchId);
            return branch == null ? string.Empty : branch.Name;
        }

        /// <summary>The repository path of a revision of the formatter's repository (where it was first loaded).</summary>
        protected virtual string GetRevisionPath(RevisionInfo revInfo)
        {
            ChangesetState cset = State == null ? null : State.FindChangeset(revInfo.Changeset);
            TreeNodePath node = cset == null ? null :
                State.Walk(cset.Tree, "/").FirstOrDefault(n => n.Node.RevInfo.Id == revInfo.Id);
            return node == null ? string.Empty : node.Path;
        }

        RepositoryState State
        {
            get
            {
                if (mState == null && mRepInfo != null)
                    mState = RepositoryState.Of(mRepInfo);
                return mState;
            }
        }

        RepositoryState mState;

        protected static string ValueToString(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is SEID)
                return ((SEID)value).Data ?? string.Empty;
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        protected string ReadMember(object row, string field)
        {
            if (row == null)
                return string.Empty;

            IDictionary dictionary = row as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (string.Equals(entry.Key as string, field, StringComparison.OrdinalIgnoreCase))
                        return entry.Value is DateTime ? FormatDate((DateTime)entry.Value) : ValueToString(entry.Value);
                }
                return string.Empty;
            }

            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            Type type = row.GetType();
            PropertyInfo property = type.GetProperty(field, flags);
            object value = null;
            bool found = false;
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(row);
                found = true;
            }
            else
            {
                FieldInfo fieldInfo = type.GetField(field, flags);
                if (fieldInfo != null)
                {
                    value = fieldInfo.GetValue(row);
                    found = true;
                }
            }
            if (!found)
                return string.Empty;
            if (value is DateTime)
                return FormatDate((DateTime)value);
            if (value is SEID)
                return GetOwnerName((SEID)value);
            return ValueToString(value);
        }
    }

    public class BranchFormatter : ObjectFormatter
    {
        public BranchFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            BranchInfo br = row as BranchInfo;
            if (br != null)
            {
                switch (field)
                {
                    case "name": return br.Name;
                    case "parent": return br.ParentBranch == -1 ? string.Empty : GetBranchName(br.ParentBranch);
                    case "changeset": return br.Changeset.ToString(CultureInfo.InvariantCulture);
                    case "type": return br.ParentBranch == -1 ? "T" : "B";
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class MarkerFormatter : ObjectFormatter
    {
        public MarkerFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            MarkerInfo lb = row as MarkerInfo;
            if (lb != null)
            {
                switch (field)
                {
                    case "name": return lb.Name;
                    case "changeset": return lb.Changeset.ToString(CultureInfo.InvariantCulture);
                    case "branchid": return lb.BranchId.ToString(CultureInfo.InvariantCulture);
                    case "branch":
                        MarkerExtendedInfo ext = lb as MarkerExtendedInfo;
                        if (ext != null && ext.BranchName != null)
                            return ext.BranchName;
                        return GetBranchName(lb.BranchId);
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class ChangesetFormatter : ObjectFormatter
    {
        public ChangesetFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            ChangesetInfo cs = row as ChangesetInfo;
            if (cs != null)
            {
                switch (field)
                {
                    case "changesetid": return cs.ChangesetId.ToString(CultureInfo.InvariantCulture);
                    case "parent": return cs.ParentId.ToString(CultureInfo.InvariantCulture);
                    case "rootrev": return cs.RootRevisionId.ToString(CultureInfo.InvariantCulture);
                    case "branch": return GetBranchName(cs.BranchId);
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class RevisionFormatter : ObjectFormatter
    {
        public RevisionFormatter(RepositoryInfo repInfo, WorkspaceInfo wkInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, wkInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            RevisionInfo rev = row as RevisionInfo;
            if (rev != null)
            {
                switch (field)
                {
                    case "type": return StringItemType.GetItemType(rev.Type);
                    case "size": return rev.Size.ToString(CultureInfo.InvariantCulture);
                    case "changeset": return rev.ChangesetToString();
                    case "parent": return rev.ParentId.ToString(CultureInfo.InvariantCulture);
                    case "item":
                    case "path": return GetRevisionPath(rev);
                    case "itemid": return rev.ItemId.ToString(CultureInfo.InvariantCulture);
                    case "branch": return GetBranchName(rev.BranchId);
                    case "hash": return rev.Hash ?? string.Empty;
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class RemovedRealizationFormater : ObjectFormatter
    {
        public RemovedRealizationFormater(RepositoryInfo repInfo, WorkspaceInfo wkInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, wkInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            RemovedRealizationInfo removed = row as RemovedRealizationInfo;
            if (removed != null)
            {
                switch (field)
                {
                    case "itemid": return removed.ItemId.ToString(CultureInfo.InvariantCulture);
                    case "item":
                    case "path": return removed.CmPath ?? string.Empty;
                    case "dirrevid": return removed.DirRev == null ? string.Empty : removed.DirRev.Id.ToString(CultureInfo.InvariantCulture);
                    case "changeset": return removed.DirRev == null ? string.Empty : removed.DirRev.Changeset.ToString(CultureInfo.InvariantCulture);
                    case "branch":
                        if (removed.Branch != null) return removed.Branch;
                        return removed.DirRev == null ? string.Empty : GetBranchName(removed.DirRev.BranchId);
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class MoveRealizationFormater : ObjectFormatter
    {
        public MoveRealizationFormater(RepositoryInfo repInfo, WorkspaceInfo wkInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, wkInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            MoveRealizationInfo moved = row as MoveRealizationInfo;
            if (moved != null)
            {
                switch (field)
                {
                    case "itemid": return moved.ItemId.ToString(CultureInfo.InvariantCulture);
                    case "srcitem":
                    case "srcpath": return moved.SrcCmPath ?? string.Empty;
                    case "dstitem":
                    case "dstpath": return moved.DstCmPath ?? string.Empty;
                    case "srcdirrevid": return moved.SrcDirRev == null ? string.Empty : moved.SrcDirRev.Id.ToString(CultureInfo.InvariantCulture);
                    case "dstdirrevid": return moved.DstDirRev == null ? string.Empty : moved.DstDirRev.Id.ToString(CultureInfo.InvariantCulture);
                    case "srcchangeset": return moved.SrcDirRev == null ? string.Empty : moved.SrcDirRev.Changeset.ToString(CultureInfo.InvariantCulture);
                    case "dstchangeset": return moved.DstDirRev == null ? string.Empty : moved.DstDirRev.Changeset.ToString(CultureInfo.InvariantCulture);
                    case "srcbranch":
                        if (moved.SrcBranch != null) return moved.SrcBranch;
                        return moved.SrcDirRev == null ? string.Empty : GetBranchName(moved.SrcDirRev.BranchId);
                    case "dstbranch":
                        if (moved.DstBranch != null) return moved.DstBranch;
                        return moved.DstDirRev == null ? string.Empty : GetBranchName(moved.DstDirRev.BranchId);
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class LinkEntityFormatter : ObjectFormatter
    {
        public LinkEntityFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class AttributeEntityFormatter : ObjectFormatter
    {
        public AttributeEntityFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class LinkFormatter : ObjectFormatter
    {
        public LinkFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class AttributeFormatter : ObjectFormatter
    {
        public AttributeFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class UserFormatter : ObjectFormatter
    {
        public UserFormatter(IList result, string[] fields)
            : base(null, result, fields, null) { }
    }

    public class ReplicationSourceFormatter : ReplicationLogFormatter
    {
        public ReplicationSourceFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    /// <summary>The repository of a replication log (or source) is the one replicated from.</summary>
    public class ReplicationLogFormatter : ObjectFormatter
    {
        public ReplicationLogFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            ReplicationLogState log = row as ReplicationLogState;
            if (log != null && (field == "repository" || field == "repname"))
                return log.Repository;
            return base.ResolveField(row, field);
        }
    }

    public class ReviewFormatter : ObjectFormatter
    {
        public ReviewFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }

        protected override string ResolveField(object row, string field)
        {
            ReviewInfo review = row as ReviewInfo;
            if (review != null)
            {
                switch (field)
                {
                    case "id": return review.Id.ToString(CultureInfo.InvariantCulture);
                    case "title": return review.Title ?? string.Empty;
                    case "status": return review.Status.ToString();
                    case "assignee": return GetOwnerName(review.Assignee);
                    case "owner": return GetOwnerName(review.Owner);
                    case "date": return FormatDate(review.LocalTimeStamp);
                    case "targettype": return review.TargetType ?? string.Empty;
                    case "target": return review.Target ?? string.Empty;
                    case "guid": return review.GUID.ToString();
                }
            }
            return base.ResolveField(row, field);
        }
    }

    public class ReviewCommentFormatter : ObjectFormatter
    {
        public ReviewCommentFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class ChangeReviewCommentFormatter : ObjectFormatter
    {
        public ChangeReviewCommentFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }

    public class SecuredPathFormatter : ObjectFormatter
    {
        public SecuredPathFormatter(RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) { }
    }
}
