/*
 * XML endpoint for affair records. save=1 passes the posted body, as text, to Vacmaffair.SaveItem;
 * any other save value, or none, returns the record for danno from Vacmaffair.GetItem.
 */
using System;
using System.Web;
using System.Xml;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace renrato.fant.CM
{
	/// <summary>
	/// acmaffairItem 的摘要说明。
	/// </summary>
	public class acmaffairItem : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			string save=Request.QueryString["save"];

			string DBStr=(string)Session["DBStr"];

			if (save!=null && save=="1")
			{
				System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
				// With the resolver cleared, loading the body fetches no external resources.
				xmldoc.XmlResolver = null;
				xmldoc.Load(Request.InputStream);
				Response.ContentType="text/xml";
				// SaveItem takes the document's InnerXml string, not the XmlDocument.
				Response.Write(renrato.Components.CM.Vacmaffair.SaveItem(xmldoc.InnerXml,DBStr));
			}
			else
			{
				string danno=Request.QueryString["danno"];
				Response.ContentType="text/xml";
				// The XML declaration is written here, before the record text from GetItem.
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				Response.Write(renrato.Components.CM.Vacmaffair.GetItem(danno,DBStr));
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
