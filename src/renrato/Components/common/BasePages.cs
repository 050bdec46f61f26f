using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.common
{
	/// <summary>
	/// Base of the pages that show no workflow: the connection string and the language tags for the markup.
	/// </summary>
	public class NoFlowPage : System.Web.UI.Page
	{
		protected string DBStr="";
		public string leditmode="";
		protected Hashtable LangTags=new Hashtable();

		protected void Page_Load()
		{
			Page_Load("");
		}

		protected void Page_Load(string funcno)
		{
			DBStr=(string)Session["DBStr"];
		}

		protected void LoadLanguageTags(string module)
		{
			DataSet ds=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select tagid,tagtext from asylang where module=@module",new SqlParameter("@module",module));
			foreach (DataRow dr in ds.Tables[0].Rows)
				LangTags[dr[0].ToString()]=dr[1].ToString();
		}
	}

	/// <summary>
	/// Base of the pages of a document under a workflow. A new document is edited as an insert (1), a saved one as an
	/// update (2); one waiting at a flow step or already passed through the flow (its history table has rows) only shown (0).
	/// </summary>
	public class FlowPage : NoFlowPage
	{
		public string flowtype="";
		protected string flowstep="";

		protected void Page_Load(string table,string histTable,string keyField,string keyValue)
		{
			Page_Load(table,histTable,keyField,keyValue,"");
		}

		protected void Page_Load(string table,string histTable,string keyField,string keyValue,string funcno)
		{
			Page_Load(funcno);
			DataSet ds=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select (select count(*) from "+histTable+" where "+keyField+"=@key),"
				+"(select max(dotype) from asyalert where refno=@key and reffld=@field"+(funcno=="" ? "" : " and funcno=@funcno")+") from "+table+" where "+keyField+"=@key",
				new SqlParameter("@key",keyValue ?? ""),new SqlParameter("@field",keyField),new SqlParameter("@funcno",funcno));
			if (ds.Tables[0].Rows.Count==0)
			{
				leditmode="1";
				return;
			}
			DataRow dr=ds.Tables[0].Rows[0];
			flowstep=dr[1].ToString();
			if (flowstep!="" || Convert.ToInt32(dr[0])>0)
				leditmode="0";
			else if (leditmode==null || leditmode=="")
				leditmode="2";
		}
	}
}
