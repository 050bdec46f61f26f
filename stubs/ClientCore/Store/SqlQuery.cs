// Stand-in for the vendor's client library: SQL queries on a repository, run on an in-memory SQLite database built from its store.
using System.Data;
using Microsoft.Data.Sqlite;

namespace Codice.Client.Common.Store
{
    /// <summary>
    /// The tables: branch, changeset, label, revision, attributetype and attribute (the values an
    /// attribute type has on objects). Objects refer to each other by id (a changeset's parent and a
    /// label's changeset by changeset number); owners are user names (the SEID data), dates local
    /// "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public partial class ItemHandler
    {
        public DataSet ExecuteQuery(long repId, string query)
        {
            RepositoryInfo repInfo = mStore.GetRepositories().FirstOrDefault(r => r.Id.id == repId);
            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", repId);
            RepositoryState state = mStore.LoadRepository(repInfo);

            using SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();

            AddTable(connection, "branch", "id name parent changeset basechangeset comment owner date hidden guid",
                state.Branches.Select(b => new object[] { b.Id, b.Name, b.ParentBranch, b.Changeset, b.BaseChangeset,
                    b.Comment, Seid(b.Owner), Date(b), b.IsHidden, b.GUID.ToString() }));
            AddTable(connection, "changeset", "id changesetid branch parent comment owner date guid rootrev",
                state.Changesets.Select(c => new object[] { c.Id, c.ChangesetId, c.BranchId, c.ParentId,
                    c.Comment, Seid(c.Owner), Date(c), c.GUID.ToString(), c.RootRevisionId }));
            AddTable(connection, "label", "id name changeset branch comment owner date guid",
                state.Labels.Select(l => new object[] { l.Id, l.Name, l.Changeset, l.BranchId,
                    l.Comment, Seid(l.Owner), Date(l), l.GUID.ToString() }));
            AddTable(connection, "revision", "id itemid changeset branch parent type size hash owner date",
                state.Changesets.SelectMany(c => state.Walk(c.Tree, "/")).Select(n => n.Node.RevInfo)
                    .GroupBy(r => r.Id).Select(g => g.First())
                    .Select(r => new object[] { r.Id, r.ItemId, r.Changeset, r.BranchId, r.ParentId,
                        r.Type.ToString(), r.Size, r.Hash, Seid(r.Owner), Date(r) }));
            AddTable(connection, "attributetype", "id name comment owner date",
                state.Attributes.Select(a => new object[] { a.Id, a.Name, a.Comment, Seid(a.Owner), Date(a) }));
            AddTable(connection, "attribute", "attributetype object value",
                state.Attributes.SelectMany(a => a.Values.Select(v => new object[] { a.Id, v.Key, v.Value })));

            using SqliteCommand command = new SqliteCommand(query, connection);
            using SqliteDataReader reader = command.ExecuteReader();

            DataTable table = new DataTable("plasticTable");
            for (int i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), typeof(object));

            object[] values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                table.Rows.Add(values);
            }

            DataSet result = new DataSet();
            result.Tables.Add(table);
            return result;
        }

        static void AddTable(SqliteConnection connection, string name, string columns, IEnumerable<object[]> rows)
        {
            string[] names = columns.Split(' ');
            using (SqliteCommand create = new SqliteCommand(
                string.Format("CREATE TABLE {0} ({1})", name, string.Join(", ", names)), connection))
                create.ExecuteNonQuery();

            using SqliteCommand insert = new SqliteCommand(string.Format("INSERT INTO {0} VALUES ({1})",
                name, string.Join(", ", names.Select((n, i) => "$p" + i))), connection);
            for (int i = 0; i < names.Length; i++)
                insert.Parameters.Add(new SqliteParameter("$p" + i, null));

            foreach (object[] row in rows)
            {
                for (int i = 0; i < row.Length; i++)
                    insert.Parameters[i].Value = row[i] ?? DBNull.Value;
                insert.ExecuteNonQuery();
            }
        }

        static string Seid(SEID seid)
        {
            return seid == null ? null : seid.Data;
        }

        static string Date(ObjectInfo info)
        {
            return info.LocalTimeStamp.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
