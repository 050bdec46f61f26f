// Stand-in for the data-access helper library (com.midarex.elvavan.DataAccessLayer.SqlHelper) over the SqlClient stand-in.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace com.midarex.elvavan.DataAccessLayer
{
    public static class SqlHelper
    {
        public static SqlCommand GetCommand1(string connStr)
        {
            SqlConnection conn = new SqlConnection(connStr);
            conn.Open();
            return new SqlCommand { Connection = conn };
        }

        public static SqlCommand GetTranCommand1(string connStr)
        {
            SqlCommand cmd = GetCommand1(connStr);
            cmd.Transaction = cmd.Connection.BeginTransaction();
            return cmd;
        }

        public static void SqlCommit(SqlCommand cmd)
        {
            cmd.Transaction.Commit();
            cmd.Connection.Close();
        }

        // Tolerates a null command, no transaction, and a transaction already ended.
        public static void SqlRollback(SqlCommand cmd)
        {
            if (cmd == null)
                return;
            try
            {
                cmd.Transaction?.Rollback();
            }
            catch (InvalidOperationException)
            {
            }
            cmd.Connection.Close();
        }

        public static DataSet ExecuteDataset(string connStr, CommandType type, string sql, params SqlParameter[] parameters)
        {
            SqlCommand cmd = GetCommand1(connStr);
            try
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(parameters);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static DataSet ExecuteDataset(string connStr, string spName, params object[] values)
        {
            return ExecuteDataset(connStr, CommandType.StoredProcedure, ProcedureCall(connStr, spName, values),
                values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());
        }

        public static int ExecuteNonQuery(string connStr, string spName, params object[] values)
        {
            ExecuteDataset(connStr, spName, values);
            return -1;
        }

        // The procedure's parameters are discovered and the values assigned by position.
        private static string ProcedureCall(string connStr, string spName, object[] values)
        {
            DataSet ds = ExecuteDataset(connStr, CommandType.Text,
                "select pronargs from pg_proc where proname=lower(@name)", new SqlParameter("@name", spName));
            if (ds.Tables[0].Rows.Count == 0)
                throw new ArgumentException("Could not find stored procedure '" + spName + "'.");
            if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) != values.Length)
                throw new ArgumentException("Parameter count does not match Parameter Value count.");
            return "select * from " + spName + "(" + string.Join(",", values.Select((v, i) => "@p" + i)) + ")";
        }
    }
}
