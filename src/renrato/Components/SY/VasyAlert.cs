using System;
using System.Data.SqlClient;

namespace renrato.Components.SY
{
	/// <summary>
	/// The approval flows defined per function (table asyflow, one row per step).
	/// </summary>
	public class VasyAlert
	{
		private string mDBStr;

		public string setDBStr
		{
			set { mDBStr=value; }
		}

		public bool HaveFlow(SqlCommand cmd,string funcno)
		{
			return GetNextFlow(cmd,funcno,"m")!="";
		}

		/// <summary>
		/// The first step of the function's flow of the given kind, or "" when it has none.
		/// </summary>
		public string GetNextFlow(SqlCommand cmd,string funcno,string kind)
		{
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@funcno",funcno);
			cmd.Parameters.AddWithValue("@kind",kind);
			cmd.CommandText="select min(stepno) from asyflow where funcno=@funcno and kind=@kind";
			string step=Convert.ToString(cmd.ExecuteScalar());
			cmd.Parameters.Clear();
			return step;
		}
	}

	public class AsyAlert
	{
		private string mDBStr;

		public string setDBStr
		{
			set { mDBStr=value; }
		}
	}

	public class DataTools
	{
		/// <summary>
		/// True when the record goes through no approval flow, so it is confirmed at once.
		/// </summary>
		public static bool IsNoByFlow(string funcno,string DBStr,string where,string table,SqlCommand cmd)
		{
			return !new VasyAlert().HaveFlow(cmd,funcno);
		}
	}
}
