/*
 * Saves a production order from a rowset XML document in one transaction. The header z:row goes to
 * apdprodh, and each z:row nested in it goes to apdprodi through VApupur.Insert, all under the
 * same number. It returns "ok" followed by the number, or the exception message after a rollback.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;
using renrato.Components.PU;

namespace renrato.Components.PD
{
	/// <summary>
	/// Production orders (apdprodh, lines apdprodi) saved from a rowset document: the header row with its lines nested.
	/// </summary>
	public class VApdprod
	{
		public static string SaveItem(string DBStr,string xml)
		{
			XmlDocument dom=new XmlDocument();
			// Malformed XML throws here, before any transaction command exists, so the exception
			// reaches the caller instead of becoming a returned message.
			dom.LoadXml(xml);
			XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(dom.NameTable);
			XmlElement head=(XmlElement)dom.SelectSingleNode("//rs:data/z:row",nsmgr);
			SqlCommand cmd=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				string pdno=head.GetAttribute("pdno");
				// The number is drawn on the same transaction, so a rollback also undoes the
				// advance of the counter.
				if (pdno=="")
					pdno=new VasySeqNo().NextSeqno("PDNO",DateTime.Today,cmd);
				VApupur.Insert(cmd,"apdprodh","pdno",pdno,head,"tranfrom,dodt,doby,curcode,excrate,vendno,psum,ptax,ptot,osum,otax,otot,otaxchg,remarks,createby");
				foreach (XmlElement row in head.SelectNodes("z:row",nsmgr))
					VApupur.Insert(cmd,"apdprodi","pdno",pdno,row,"sortno,cpartno,partdesc,qty,price,psum,sdate,orefno,oseqno,remark");
				SqlHelper.SqlCommit(cmd);
				return "ok"+pdno;
			}
			catch (Exception e)
			{
				// A missing header row also lands here, because GetAttribute on a null head throws
				// inside the try.
				SqlHelper.SqlRollback(cmd);
				return e.Message;
			}
		}
	}
}
