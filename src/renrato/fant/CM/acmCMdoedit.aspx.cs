/*
 * Workflow edit page for a record keyed by danno. It sets the edit mode and flow type, then runs
 * the FlowPage load against acmcmdoh and its history table under CM_CM_CM. Finally it supplies the
 * base currency code and fills both repeaters with the currency list.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.AC;
using renrato.Components.common;


namespace renrato.fant.CM
{
	/// <summary>
	/// acmCMdoEdit 的摘要说明。
	/// </summary>
	public class acmCMdoedit : FlowPage
	{
		protected String danno="";
		protected String basecurcode="";
		protected System.Web.UI.WebControls.Repeater C1List; 
		protected System.Web.UI.WebControls.Repeater C2List; 

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			danno = Request.QueryString["danno"];
			
			// leditmode and flowtype are inherited fields, filled before base.Page_Load is called.
			leditmode=Request.QueryString["editmode"];
			flowtype=Request.QueryString["flowtype"];
		
			base.Page_Load("acmcmdoh","acmcmdohist","danno",danno,"CM_CM_CM");

			LoadLanguageTags("CM");

			VaacBaseCur ca =new VaacBaseCur();
			ca.setDBStr=DBStr;
			ca.LoadData();
			basecurcode=ca.Curcode;

			// GetVaacCurs must run before AcCurs is read, and both repeaters are bound to the same
			// list.
			VaacCurList.GetVaacCurs(DBStr,"SEARCH");
			C1List.DataSource = VaacCurList.AcCurs; 
			C1List.DataBind();
			C2List.DataSource = VaacCurList.AcCurs; 
			C2List.DataBind();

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
