using System;
using System.Data.SqlClient;

namespace renrato.Components.SY
{
	/// <summary>
	/// Document numbers: the key's prefix, the date as yyMMdd and a counter that starts again each day (table asyseqno).
	/// </summary>
	public class VasySeqNo
	{
		private string mDBStr;

		public string setDBStr
		{
			set { mDBStr=value; }
		}

		public string NextSeqno(string key,DateTime date,SqlCommand cmd)
		{
			string day=date.ToString("yyyy-MM-dd");
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@key",key);
			cmd.Parameters.AddWithValue("@day",day);
			cmd.CommandText="update asyseqno set lastno=case when lastdate=@day then lastno+1 else 1 end,lastdate=@day where seqkey=@key";
			if (cmd.ExecuteNonQuery()==0)
				throw new ArgumentException("No number sequence "+key);
			cmd.CommandText="select prefix from asyseqno where seqkey=@key";
			string prefix=cmd.ExecuteScalar().ToString();
			cmd.CommandText="select lastno from asyseqno where seqkey=@key";
			int no=Convert.ToInt32(cmd.ExecuteScalar());
			cmd.Parameters.Clear();
			return prefix+date.ToString("yyMMdd")+no.ToString("000");
		}
	}
}
