using System.Data;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.AC
{
	/// <summary>
	/// The company's base currency (table aacbasecur).
	/// </summary>
	public class VaacBaseCur
	{
		private string mDBStr;
		public string Curcode="";

		public string setDBStr
		{
			set { mDBStr=value; }
		}

		public void LoadData()
		{
			DataSet ds=SqlHelper.ExecuteDataset(mDBStr,CommandType.Text,"select curcode from aacbasecur");
			if (ds.Tables[0].Rows.Count>0)
				Curcode=ds.Tables[0].Rows[0][0].ToString();
		}
	}

	/// <summary>
	/// The currencies (table aaccur) for the pages' currency lists.
	/// </summary>
	public class VaacCurList
	{
		public static DataTable AcCurs;

		public static void GetVaacCurs(string DBStr,string mode)
		{
			AcCurs=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select curcode,curname,exrate from aaccur order by curcode").Tables[0];
		}
	}
}
