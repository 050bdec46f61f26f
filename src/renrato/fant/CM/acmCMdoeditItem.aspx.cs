/*
 * XML endpoint for the danno record and its BOM and affair steps, switched on the save query
 * value. With no save value it returns the record from VAcmdo.GetItem. Values 1 and 3 save a
 * posted XML body through VAcmdo and Vacmbom, 2 reads one BOM item, 4 and bom run stored
 * procedures, 5 and 7 call Vacmaffair conversions, and 6 calls Vacmaffair.Undo. A save value
 * matching no case writes nothing.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.common;
using renrato.Components.AC;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.fant.CM
{
	/// <summary>
	/// acmCMdoeditItem 的摘要说明。
	/// </summary>
	public class acmCMdoeditItem : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			string save=Request.QueryString["save"];

			string DBStr=(string)Session["DBStr"];

			string danno="";
			string cmno="";

			if (save!=null)
			{
				switch (save)
				{
					case "1":
						System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
						xmldoc.XmlResolver = null;
						// The posted body is the XML document, and the resolver is cleared so
						// loading it fetches no external resources.
						xmldoc.Load(Request.InputStream);
						Response.ContentType="text/xml";					
						Response.Write(renrato.Components.CM.VAcmdo.SaveItem(xmldoc,DBStr));
						break;
					case "2":
						// The oseqno goes through TypeCheck.ChkSeqno before it reaches
						// Vacmbom.GetItem.
						string oseqno=TypeCheck.ChkSeqno(Request.QueryString["oseqno"]);
						Response.ContentType="text/xml";
						Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" );
						Response.Write(renrato.Components.CM.Vacmbom.GetItem(oseqno,DBStr));
						break;
					case "3":
						System.Xml.XmlDocument xmldoc3 = new System.Xml.XmlDocument();
						xmldoc3.XmlResolver = null;
						xmldoc3.Load(Request.InputStream);
						Response.ContentType="text/xml";	
						Response.Write(renrato.Components.CM.Vacmbom.SaveItem(xmldoc3,DBStr));
						break;		
					case "4":
					{
						// Sets no content type. A missing danno or cmno throws on ToString inside
						// the try, and the exception message is written as the whole reply.
						try
						{
							danno=Request.QueryString["danno"];
							cmno=Request.QueryString["cmno"];
							SqlHelper.ExecuteNonQuery(DBStr,"AcmcmBom_sp",danno.ToString(),                         
								cmno.ToString(),"0");
						}
						catch(System.Exception exp)
						{
							Response.Write(exp.Message);
						}
                        break;
					}
					case "5":
					{
						try
						{
							danno=Request.QueryString["danno"];
							cmno=Request.QueryString["cmno"];
							// Three results are written back to back in one response. If one call
							// throws, the output of earlier calls stays and the later calls are
							// skipped.
							Response.Write(renrato.Components.CM.Vacmaffair.ToAffair(danno,cmno,DBStr));
							Response.Write(renrato.Components.CM.Vacmaffair.ToPU(danno,cmno,DBStr));
							Response.Write(renrato.Components.CM.Vacmaffair.ToPD(danno,cmno,DBStr));
						}
						catch(System.Exception exp)
						{
							Response.Write(exp.Message);
						}
						break;
					}
					case "7":
					{
						try
						{
							danno=Request.QueryString["danno"];
							cmno=Request.QueryString["cmno"];
							string pdate=Request.QueryString["pdate"];
							string pstyle=Request.QueryString["pstyle"];
                            // ToAffair runs before ToBAT, which also takes the pdate and pstyle
                            // query values.
                            Response.Write(renrato.Components.CM.Vacmaffair.ToAffair(danno, cmno, DBStr));
							Response.Write(renrato.Components.CM.Vacmaffair.ToBAT(danno,cmno,pdate,pstyle,DBStr));							
						}
						catch(System.Exception exp)
						{
							Response.Write(exp.Message);
						}
						break;
					}
					case "6":
						danno=Request.QueryString["danno"];
						Response.ContentType="text/xml";	
						Response.Write(renrato.Components.CM.Vacmaffair.Undo(danno,DBStr));
						break;
					case "bom":
					{
						try
						{
							danno=Request.QueryString["danno"];
							// openbom and userNo are passed as strings along with false, and any
							// missing value throws inside the try.
							SqlHelper.ExecuteNonQuery(DBStr,"acmcmdoopenbom_sp",danno.ToString(),                         
								Request.QueryString["openbom"].ToString(),Request.QueryString["userNo"].ToString(),false);
						}
						catch(System.Exception exp)
						{
							Response.Write(exp.Message);
						}
						break;
					}
				}
			}	
			else
			{
				danno=Request.QueryString["danno"];
				Response.ContentType="text/xml";
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" );
				Response.Write(renrato.Components.CM.VAcmdo.GetItem(danno,DBStr));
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
