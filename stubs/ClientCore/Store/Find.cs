// Stand-in for the vendor's client library: the find query language ("find <kind> [where <conditions>] [on repository '<rep>', ...]"), evaluated on the repository store.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Codice.Client.BaseCommands
{
    public partial class BaseCommandsImpl
    {
        public QueryResult FindQuery(RepositoryInfo repInfo, string query, IUnityOrgResolver unityOrgResolver)
        {
            return new FindQueryRunner(query, unityOrgResolver).Run(repInfo);
        }

        /// <summary>
        /// A kind of object find knows: the fields a condition may name, the type of its rows and
        /// where they come from. A kind whose data the store does not hold yet has no provider and
        /// finds nothing; giving it data means giving it a provider here.
        /// </summary>
        class FindKind
        {
            public EnumQueryObjectType Type;
            public Type RowType;
            public string[] Fields;
            public Func<RepositoryState, RepositoryInfo, IEnumerable> Rows;
        }

        static FindKind Kind(EnumQueryObjectType type, Type rowType, string fields,
            Func<RepositoryState, RepositoryInfo, IEnumerable> rows = null)
        {
            return new FindKind { Type = type, RowType = rowType, Fields = fields.Split(' '), Rows = rows };
        }

        const string REP_FIELDS = " repository repname repserver";

        static readonly FindKind[] FIND_KINDS =
        {
            Kind(EnumQueryObjectType.BRANCH, typeof(BranchInfo),
                "id comment date owner name parent type changeset guid" + REP_FIELDS,
                (s, r) => s.Branches.Where(b => !b.IsHidden)),
            Kind(EnumQueryObjectType.CHANGESET, typeof(ChangesetInfo),
                "id changesetid comment date owner branch parent guid rootrev" + REP_FIELDS,
                (s, r) => s.Changesets.Where(c => c.ChangesetId >= 0).Select(c => ToInfo(c))),
            Kind(EnumQueryObjectType.LABEL, typeof(MarkerInfo),
                "id comment date owner name changeset branch branchid" + REP_FIELDS,
                (s, r) => s.Labels.Select(l => ToExtended(s, l))),
            Kind(EnumQueryObjectType.REVISION, typeof(RevisionInfo),
                "id comment date owner type size changeset parent item itemid branch path hash" + REP_FIELDS,
                (s, r) => s.Changesets.SelectMany(c => s.Walk(c.Tree, "/"))
                    .Select(n => n.Node.RevInfo).GroupBy(rev => rev.Id).Select(g => g.First())),
            Kind(EnumQueryObjectType.ATTRIBUTEENTITY, typeof(AttributeState),
                "id comment date owner name" + REP_FIELDS,
                (s, r) => s.Attributes),
            Kind(EnumQueryObjectType.ATTRIBUTE, typeof(object),
                "id comment date owner type srcid srccomment srcdate srcowner srcrepid srcrepname srcrepserver name value",
                GetAttributeRows),
            Kind(EnumQueryObjectType.USER, typeof(object), "name code group",
                (s, r) => ServerStore.For(r.Server).LoadUsers().Select(u => new Dictionary<string, object>
                    { { "name", u.Name }, { "code", u.Name }, { "group", u.IsGroup } })),
            Kind(EnumQueryObjectType.SHELVE, typeof(ChangesetInfo),
                "id shelveid comment date owner parent guid" + REP_FIELDS, (s, r) => s.Shelves),
            Kind(EnumQueryObjectType.REVIEW, typeof(ReviewInfo),
                "id owner date title status assignee targettype target", (s, r) => s.Reviews),
            Kind(EnumQueryObjectType.MERGE, typeof(object),
                "id date owner type src dst" + MergeFields("src") + MergeFields("dst") + MergeFields("base"), GetMergeRows),
            Kind(EnumQueryObjectType.REPLICATIONLOG, typeof(ReplicationLogState),
                "id owner date server repository repname package", (s, r) => s.ReplicationLogs),
            Kind(EnumQueryObjectType.REMOVEDREALIZATION, typeof(RemovedRealizationInfo),
                "id itemid branch dirrevid changeset item path comment date owner repid" + REP_FIELDS,
                (s, r) => Revisions.FindRealizations(s, "removed")),
            Kind(EnumQueryObjectType.MOVEDREALIZATION, typeof(MoveRealizationInfo),
                "id itemid srcbranch srcdirrevid srcchangeset dstbranch dstdirrevid dstchangeset srcpath srcitem dstpath dstitem" +
                " comment date owner repid" + REP_FIELDS,
                (s, r) => Revisions.FindRealizations(s, "moved")),
            Kind(EnumQueryObjectType.SECUREDPATH, typeof(object), "id owner date path tag branches",
                (s, r) => ServerStore.For(r.Server).LoadSecurity().SecuredPaths.Where(p => p.RepId == r.Id)
                    .Select(p => new Dictionary<string, object> { { "id", p.Id }, { "owner", p.Owner }, { "date", p.LocalTimeStamp },
                        { "path", p.Path }, { "branches", string.Join(",", s.Branches.Where(b => p.Branches.Contains(b.Id))) } })),
            Kind(EnumQueryObjectType.LINK, typeof(object),
                "id comment date owner type srcid srccomment srcdate srcowner srcrepid srcrepname srcrepserver" +
                " dstid dstcomment dstdate dstowner dstrepid dstrepname dstrepserver"),
            Kind(EnumQueryObjectType.LINKENTITY, typeof(object), "id comment date owner name" + REP_FIELDS),
            Kind(EnumQueryObjectType.REPLICATIONSOURCE, typeof(ReplicationLogState), "id server repository repname guid",
                (s, r) => s.ReplicationLogs.GroupBy(l => l.GUID).Select(g => g.First())),
            Kind(EnumQueryObjectType.REVIEWCOMMENT, typeof(object), "id owner date comment revisionid reviewid location"),
            Kind(EnumQueryObjectType.CHANGEREVIEWCOMMENT, typeof(object),
                "id owner date comment revisionid reviewid location type parent changeset appliedinchangeset guid"),
        };

        static string MergeFields(string side)
        {
            return string.Concat(new[] { "id", "comment", "date", "owner", "changeset", "branch" }.Select(f => " " + side + f));
        }

        /// <summary>One row per merge link: dst is the changeset that holds it, src the one merged from, base the start of an interval.</summary>
        static IEnumerable GetMergeRows(RepositoryState state, RepositoryInfo repInfo)
        {
            foreach (ChangesetState dst in state.Changesets)
            {
                foreach (StoredMergeLink link in dst.MergeLinks)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>
                        { { "id", link.Id }, { "date", dst.LocalTimeStamp }, { "owner", dst.Owner }, { "type", link.Type } };
                    AddMergeSide(row, "src", state.FindChangeset(link.SourceChangesetId), state, repInfo);
                    AddMergeSide(row, "dst", dst, state, repInfo);
                    AddMergeSide(row, "base", link.BaseChangesetId < 0 ? null : state.FindChangeset(link.BaseChangesetId), state, repInfo);
                    yield return row;
                }
            }
        }

        static void AddMergeSide(Dictionary<string, object> row, string side, ChangesetState cset, RepositoryState state, RepositoryInfo repInfo)
        {
            if (cset == null)
                return;
            row[side] = "cs:" + cset.ChangesetId + "@" + repInfo.GetRepSpec().ToDisplayString();
            row[side + "id"] = cset.Id;
            row[side + "comment"] = cset.Comment;
            row[side + "date"] = cset.LocalTimeStamp;
            row[side + "owner"] = cset.Owner;
            row[side + "changeset"] = cset.ChangesetId;
            row[side + "branch"] = state.Branches.First(b => b.Id == cset.BranchId).Name;
        }

        /// <summary>One row per value an attribute has on an object: type and name are the attribute, src the object.</summary>
        static IEnumerable GetAttributeRows(RepositoryState state, RepositoryInfo repInfo)
        {
            List<ObjectInfo> objects = state.Branches.Cast<ObjectInfo>().Concat(state.Changesets).Concat(state.Labels).ToList();

            foreach (AttributeState attribute in state.Attributes)
            {
                foreach (KeyValuePair<long, string> value in attribute.Values)
                {
                    ObjectInfo src = objects.FirstOrDefault(o => o.Id == value.Key);
                    yield return new Dictionary<string, object>
                    {
                        { "id", attribute.Id }, { "comment", attribute.Comment }, { "date", attribute.LocalTimeStamp },
                        { "owner", attribute.Owner }, { "type", attribute.Name }, { "name", attribute.Name },
                        { "value", value.Value }, { "srcid", value.Key },
                        { "srccomment", src == null ? null : src.Comment },
                        { "srcdate", src == null ? (object)null : src.LocalTimeStamp },
                        { "srcowner", src == null ? null : src.Owner },
                        { "srcrepid", repInfo.Id.id }, { "srcrepname", repInfo.Name }, { "srcrepserver", repInfo.Server },
                    };
                }
            }
        }

        /// <summary>
        /// Reads one query and evaluates it on each repository it names. A condition compares
        /// the text the kind's formatter prints for a field (dates in round-trip form): as dates
        /// for date fields, as numbers when both sides are numbers, else as text ignoring case.
        /// A branch field also takes "br:" specs, names without the leading "/" and branch ids.
        /// </summary>
        class FindQueryRunner
        {
            internal FindQueryRunner(string query, IUnityOrgResolver resolver)
            {
                mQuery = query;
                mResolver = resolver;
                foreach (Match m in TOKEN.Matches(query))
                {
                    if (!m.Groups[1].Success)
                        throw Syntax(m.Value.Trim());
                    mTokens.Add(m.Groups[1].Value);
                }
            }

            internal QueryResult Run(RepositoryInfo defaultRep)
            {
                Expect("find");
                string name = Next();
                mKind = FIND_KINDS.FirstOrDefault(k => IsKindName(k.Type, name));
                if (mKind == null)
                    throw new CmException("QUERY_UNKNOWN_OBJECT_TYPE", name);

                Func<string[], bool> condition = v => true;
                if (Accept("where"))
                    condition = ReadOr();

                List<RepositoryInfo> repInfos = new List<RepositoryInfo>();
                if (Accept("on"))
                {
                    if (!Accept("repository") && !Accept("repositories"))
                        throw Syntax(Peek());
                    do
                    {
                        string repSpec = Value();
                        RepositoryInfo repInfo = new BaseCommandsImpl().GetRepositoryInfo(repSpec, mResolver);
                        if (repInfo == null)
                            throw new CmException("REP_NOT_FOUND", repSpec);
                        repInfos.Add(repInfo);
                    } while (Accept(","));
                }
                Accept(";");
                if (Peek() != null)
                    throw Syntax(Peek());

                if (repInfos.Count == 0)
                {
                    if (defaultRep == null)
                        throw new CmException("REP_NEEDED");
                    repInfos.Add(defaultRep);
                }

                return new QueryResult(mKind.Type,
                    repInfos.Select(r => Find(r, condition)).ToArray(), repInfos.ToArray());
            }

            IList Find(RepositoryInfo repInfo, Func<string[], bool> condition)
            {
                IList result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(mKind.RowType));
                if (mKind.Rows == null)
                    return result;

                mState = RepositoryState.Of(repInfo);
                List<object> rows = mKind.Rows(mState, repInfo).Cast<object>().ToList();
                string[][] values = NewFormatter(repInfo, rows).Resolve();

                for (int i = 0; i < rows.Count; i++)
                    if (condition(values[i]))
                        result.Add(rows[i]);
                return result;
            }

            ObjectFormatter NewFormatter(RepositoryInfo repInfo, IList rows)
            {
                string[] fields = mFields.ToArray();
                switch (mKind.Type)
                {
                    case EnumQueryObjectType.BRANCH: return new BranchFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.CHANGESET: return new ChangesetFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.LABEL: return new MarkerFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.REVISION: return new RevisionFormatter(repInfo, null, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.SHELVE: return new ShelveFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.REVIEW: return new ReviewFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.REPLICATIONLOG:
                    case EnumQueryObjectType.REPLICATIONSOURCE: return new ReplicationLogFormatter(repInfo, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.REMOVEDREALIZATION: return new RemovedRealizationFormater(repInfo, null, rows, fields, DATE_FORMAT);
                    case EnumQueryObjectType.MOVEDREALIZATION: return new MoveRealizationFormater(repInfo, null, rows, fields, DATE_FORMAT);
                    default: return new ObjectFormatter(repInfo, rows, fields, DATE_FORMAT);
                }
            }

            static bool IsKindName(EnumQueryObjectType type, string name)
            {
                name = name.ToLowerInvariant();
                string main = ALIASES.ContainsKey(type) ? ALIASES[type] : null;
                foreach (string kindName in new[] { type.ToString().ToLowerInvariant(), main })
                    if (kindName != null && (name == kindName || name == kindName + "s" || name == kindName + "es"))
                        return true;
                return false;
            }

            Func<string[], bool> ReadOr()
            {
                Func<string[], bool> left = ReadAnd();
                while (Accept("or"))
                {
                    Func<string[], bool> l = left, r = ReadAnd();
                    left = v => l(v) || r(v);
                }
                return left;
            }

            Func<string[], bool> ReadAnd()
            {
                Func<string[], bool> left = ReadUnary();
                while (Accept("and"))
                {
                    Func<string[], bool> l = left, r = ReadUnary();
                    left = v => l(v) && r(v);
                }
                return left;
            }

            Func<string[], bool> ReadUnary()
            {
                if (Accept("not"))
                {
                    Func<string[], bool> inner = ReadUnary();
                    return v => !inner(v);
                }
                if (Accept("("))
                {
                    Func<string[], bool> inner = ReadOr();
                    Expect(")");
                    return inner;
                }
                return ReadComparison();
            }

            Func<string[], bool> ReadComparison()
            {
                string field = Next().ToLowerInvariant();
                if (!mKind.Fields.Contains(field))
                    throw new CmException("QUERY_UNKNOWN_FIELD", field, mKind.Type.ToString().ToLowerInvariant());
                if (!mFields.Contains(field))
                    mFields.Add(field);
                int index = mFields.IndexOf(field);

                bool negated = Accept("not");
                string op = Next().ToLowerInvariant();
                if ((negated && op != "like") || Array.IndexOf(OPERATORS, op) < 0)
                    throw Syntax(op);
                string literal = Value();

                if (op == "like")
                {
                    Regex pattern = new Regex("^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return v => pattern.IsMatch(v[index]) != negated;
                }

                bool isDate = field.EndsWith("date");
                DateTime date = DateTime.MinValue;
                if (isDate && !DateTime.TryParse(literal, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) &&
                    !DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    throw new CmException("QUERY_INVALID_DATE", literal);
                bool isBranch = field.EndsWith("branch") ||
                    (mKind.Type == EnumQueryObjectType.BRANCH && (field == "name" || field == "parent"));

                return v =>
                {
                    int cmp = isDate ? CompareDate(v[index], date) :
                        Compare(v[index], isBranch ? GetBranchName(literal) : literal);
                    switch (op)
                    {
                        case "=": return cmp == 0;
                        case "!=": case "<>": return cmp != 0;
                        case "<": return cmp < 0;
                        case "<=": return cmp <= 0;
                        case ">": return cmp > 0;
                        default: return cmp >= 0;
                    }
                };
            }

            static int CompareDate(string value, DateTime literal)
            {
                DateTime date;
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                    return -1;
                return date.CompareTo(literal);
            }

            static int Compare(string value, string literal)
            {
                double a, b;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out a) &&
                    double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    return a.CompareTo(b);
                return string.Compare(value, literal, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>The full name a branch literal stands for in the repository being searched.</summary>
            string GetBranchName(string literal)
            {
                long id;
                if (long.TryParse(literal, out id))
                {
                    BranchInfo branch = mState.Branches.FirstOrDefault(b => b.Id == id);
                    return branch == null ? literal : branch.Name;
                }
                if (literal.StartsWith("br:"))
                    literal = literal.Substring(3);
                return literal.StartsWith("/") ? literal : "/" + literal;
            }

            string Value()
            {
                string token = Next();
                if (token == null || token.Length == 1 && "=<>!(),;".Contains(token[0]))
                    throw Syntax(token);
                char quote = token[0];
                if (quote != '\'' && quote != '"')
                    return token;
                return token.Substring(1, token.Length - 2).Replace(new string(quote, 2), quote.ToString());
            }

            string Peek()
            {
                return mPosition < mTokens.Count ? mTokens[mPosition] : null;
            }

            string Next()
            {
                string result = Peek();
                if (result == null)
                    throw Syntax(null);
                mPosition++;
                return result;
            }

            bool Accept(string word)
            {
                if (!string.Equals(Peek(), word, StringComparison.OrdinalIgnoreCase))
                    return false;
                mPosition++;
                return true;
            }

            void Expect(string word)
            {
                if (!Accept(word))
                    throw Syntax(Peek());
            }

            CmException Syntax(string near)
            {
                return new CmException("QUERY_SYNTAX_ERROR", mQuery, near ?? string.Empty);
            }

            readonly string mQuery;
            readonly IUnityOrgResolver mResolver;
            readonly List<string> mTokens = new List<string>();
            readonly List<string> mFields = new List<string>();
            int mPosition;
            FindKind mKind;
            RepositoryState mState;

            const string DATE_FORMAT = "o";

            static readonly string[] OPERATORS = { "=", "!=", "<>", "<", "<=", ">", ">=", "like" };

            static readonly Dictionary<EnumQueryObjectType, string> ALIASES = new Dictionary<EnumQueryObjectType, string>
            {
                { EnumQueryObjectType.ATTRIBUTEENTITY, "attributetype" },
                { EnumQueryObjectType.REMOVEDREALIZATION, "removed" },
                { EnumQueryObjectType.MOVEDREALIZATION, "moved" },
            };

            static readonly Regex TOKEN = new Regex(
                "\\s*('(?:[^']|'')*'|\"(?:[^\"]|\"\")*\"|<=|>=|<>|!=|[=<>(),;]|[^\\s'\"=<>!(),;]+)|\\s*\\S",
                RegexOptions.Compiled);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public partial class FindQueryCmdImpl
    {
        /// <summary>The query runs on the repositories it names, else on the workspace's one.</summary>
        public QueryResult FindQuery(string query, IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = WkInfo == null ? null : WorkspaceStore.GetRepository(WorkspaceStore.Load(WkInfo));
            return new BaseCommandsImpl().FindQuery(repInfo, query, unityOrgResolver);
        }
    }
}
