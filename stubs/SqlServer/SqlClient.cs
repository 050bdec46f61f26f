// Stand-in for SQL Server's client library: the System.Data.SqlClient types the site uses, handing on to PostgreSQL through Npgsql.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection
    {
        internal readonly NpgsqlConnection mConn;

        public SqlConnection(string connStr)
        {
            mConn = new NpgsqlConnection(connStr);
        }

        public void Open()
        {
            mConn.Open();
        }

        public void Close()
        {
            mConn.Close();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(mConn.BeginTransaction());
        }
    }

    public sealed class SqlTransaction
    {
        internal readonly NpgsqlTransaction mTran;

        internal SqlTransaction(NpgsqlTransaction tran)
        {
            mTran = tran;
        }

        public void Commit()
        {
            mTran.Commit();
        }

        public void Rollback()
        {
            mTran.Rollback();
        }
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }

        // String values go untyped, so PostgreSQL converts them as SQL Server converts its strings; an empty one
        // as tsql_empty (site/schema.sql), which converts as SQL Server's ''.
        internal NpgsqlParameter ToNpgsql()
        {
            if ((Value as string) == "")
                return new NpgsqlParameter(ParameterName, Value) { DataTypeName = "tsql_empty" };
            if (Value is string)
                return new NpgsqlParameter(ParameterName, NpgsqlDbType.Unknown) { Value = Value };
            // A null Value is sent as DBNull here. SqlClient itself sends no value when Value is
            // null (as opposed to DBNull), and SQL Server then reports the parameter as not
            // supplied.
            return new NpgsqlParameter(ParameterName, Value ?? DBNull.Value);
        }
    }

    public sealed class SqlParameterCollection : List<SqlParameter>
    {
        public SqlParameter AddWithValue(string name, object value)
        {
            SqlParameter p = new SqlParameter(name, value);
            Add(p);
            return p;
        }
    }

    public sealed class SqlCommand
    {
        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery()
        {
            return ToNpgsql().ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return ToNpgsql().ExecuteScalar();
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(ToNpgsql().ExecuteReader());
        }

        internal NpgsqlCommand ToNpgsql()
        {
            // Unlike SqlClient's SqlCommand, which sends CommandText to SQL Server as written,
            // this stub runs the command on PostgreSQL through Npgsql after Translate has
            // rewritten the T-SQL forms.
            NpgsqlCommand cmd = new NpgsqlCommand(Translate(CommandText), Connection.mConn, Transaction?.mTran);
            foreach (SqlParameter p in Parameters)
                cmd.Parameters.Add(p.ToNpgsql());
            return cmd;
        }

        // T-SQL forms the statements use and PostgreSQL lacks. getdate(), + on strings,
        // date + number and '' as a date or an int come from the schema instead.
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"^\s*if\s+(exists.*?)\s*select\s+'true'\s+else\s+select\s+'false'\s*$",
                "select case when $1 then 'true' else 'false' end", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                string s = parts[i];
                if (i > 0 && Regex.IsMatch(s, @"^\s*(delete|insert|update)\b", RegexOptions.IgnoreCase))
                    s = ";" + s;
                if (i < parts.Length - 1)
                    s = Regex.Replace(s, @"(?<![\w@])N$", "");
                s = Regex.Replace(s, @"\binsert\s+(?!into\b)", "insert into ", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"\bdelete\s+(?!from\b)", "delete from ", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"\bconvert\s*\(\s*(\w+(?:\(\d+\))?)\s*,\s*([\w.]+)\s*(?:,\s*\d+\s*)?\)", "cast($2 as $1)", RegexOptions.IgnoreCase);
                parts[i] = s;
                if (i < parts.Length - 1 && parts[i + 1] == "''")
                    parts[i + 1] = "''::tsql_empty";
            }
            return string.Concat(parts);
        }
    }

    public sealed class SqlDataReader
    {
        private readonly NpgsqlDataReader mReader;

        internal SqlDataReader(NpgsqlDataReader reader)
        {
            mReader = reader;
        }

        public bool HasRows
        {
            get { return mReader.HasRows; }
        }

        public object this[int i]
        {
            get { return mReader[i]; }
        }

        public bool Read()
        {
            return mReader.Read();
        }

        public void Close()
        {
            mReader.Close();
        }
    }

    public sealed class SqlDataAdapter
    {
        private readonly SqlCommand mCommand;

        public SqlDataAdapter(SqlCommand command)
        {
            mCommand = command;
        }

        public int Fill(DataSet ds)
        {
            return new NpgsqlDataAdapter(mCommand.ToNpgsql()).Fill(ds);
        }
    }
}
