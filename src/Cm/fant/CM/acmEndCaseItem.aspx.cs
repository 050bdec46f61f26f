/*
 * Serves end-case item data as XML. With no save value it returns one record chosen by endno. With
 * save=1 it passes the posted XML to VacmEndCase.SaveItem. With any other save value it runs the
 * AcmCount_sp procedure for a cmno.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using com.midarex.elvavan.DataAccessLayer;

namespace CM.fant.CM
{
	/// <summary>
	/// acmEndCaseItem 的摘要说明。
	/// </summary>
	public class acmEndCaseItem : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			string save=Request.QueryString["save"];

			string DBStr=(string)Session["DBStr"];

			// The first else pairs with the inner save=="1" test and the second else pairs with
			// this null test, whatever the indentation suggests.
			if (save!=null)
				if (save=="1")
			{
				System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
				xmldoc.XmlResolver = null;
				xmldoc.Load(Request.InputStream);

				Response.ContentType="text/xml";
				Response.Write(renrato.Components.CM.VacmEndCase.SaveItem(xmldoc.InnerXml,DBStr ));
			}
			else
			{
				// Writes nothing back, and cmno must be present in the query string.
				SqlHelper.ExecuteNonQuery(DBStr,"AcmCount_sp",Request.QueryString["cmno"].ToString());
			}
			else
			{
				string endno=Request.QueryString["endno"];
				Response.ContentType="text/xml";
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" );
				Response.Write(renrato.Components.CM.VacmEndCase.GetItem(endno,DBStr));

			}
		}
		
		#region Web Form 设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
