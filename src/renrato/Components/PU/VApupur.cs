using System;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.PU
{
	/// <summary>
	/// Purchase orders (apupurh, lines apupuri) saved from a rowset document: the header row with its lines nested.
	/// </summary>
	public class VApupur
	{
		public static string SaveItem(XmlDocument dom,string DBStr)
		{
			XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(dom.NameTable);
			XmlElement head=(XmlElement)dom.SelectSingleNode("//rs:data/z:row",nsmgr);
			SqlCommand cmd=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				string puno=head.GetAttribute("puno");
				if (puno=="")
					puno=new VasySeqNo().NextSeqno("PUNO",DateTime.Today,cmd);
				Insert(cmd,"apupurh","puno",puno,head,"tranfrom,dodt,duedt,doby,curcode,excrate,vendno,psum,ptax,ptot,osum,otax,otot,pufrom,remarks,createby");
				foreach (XmlElement row in head.SelectNodes("z:row",nsmgr))
					Insert(cmd,"apupuri","puno",puno,row,"sortno,cpartno,partdesc,qty,price,psum,duedate,orefno,oseqno,remark");
				SqlHelper.SqlCommit(cmd);
				return "ok"+puno;
			}
			catch (Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return e.Message;
			}
		}

		/// <summary>
		/// Inserts the row's attributes named in columns, with the document number under keyField.
		/// </summary>
		internal static void Insert(SqlCommand cmd,string table,string keyField,string key,XmlElement row,string columns)
		{
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@"+keyField,key);
			foreach (string c in columns.Split(','))
				cmd.Parameters.AddWithValue("@"+c,row.GetAttribute(c));
			cmd.CommandText="insert "+table+"("+keyField+","+columns+") values(@"+keyField+",@"+columns.Replace(",",",@")+")";
			cmd.ExecuteNonQuery();
		}
	}
}
