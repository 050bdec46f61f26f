using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

using System.Xml;
using renrato.Components.common;
using renrato.Components.SY;


namespace renrato.Components.CM 
{
	/// <summary>
	/// Reads and saves a document made of one acmcmdoh header row, its acmcmdoi item rows and the
	/// acmcmbom rows keyed under them.
	/// </summary>
	public class VAcmdo
	{
	  #region Xml方法
		/// <summary>
		/// Returns the header and items as one XML string, or "error" on any exception; a null
		/// Danno is queried as an empty string.
		/// </summary>
		public static  string   GetItem(string Danno,string DBStr) 
			{
			try  
			{
                string SQLStr  = "select * from acmcmdoh_V where danno=@danno";
				System.Data.DataSet lhdsSource  = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, SQLStr, new SqlParameter("@danno", Danno ?? ""));
				
				// Items are ordered by sortno as an integer, so "10" comes after "9"; a
				// non-numeric sortno fails the query and the method returns "error".
				SQLStr  = "select * from acmcmdoi_V where danno=@danno order by CONVERT(int, sortno)";
				System.Data.DataSet lhdiSource  = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, SQLStr, new SqlParameter("@danno", Danno ?? ""));

				System.Xml.XmlDocument lDom  = ConvertXml.AddChildNodes(lhdsSource,lhdiSource);

				if (lhdsSource!=null) {lhdsSource.Dispose();}
				if (lhdiSource!=null) {lhdiSource.Dispose();}
				
				return lDom.InnerXml;
				
			}
			catch 
			{  return "error";}
			
		}
					   
		/// <summary>
		/// Applies the header and then each nested item in a single transaction, returning "ok"
		/// plus the document number, or the exception message after rollback.
		/// </summary>
		public static string   SaveItem(System.Xml.XmlDocument lDom,string DBStr)
		{
			string    SQLStr	  = "";
			string  cDanno    ="";
			string cCmno      ="";
			string hpartno     ="";
			int temlen        =0;
			int i,j,s;
			bool ifDoflow;
			VasyAlert lVS= new VasyAlert();
			lVS.setDBStr=DBStr;
			// Every value is spliced into a quoted SQL literal below, so single quotes are doubled
			// first to keep them inside the literal.
			foreach (XmlNode attr in lDom.SelectNodes("//@*"))
				attr.Value = attr.Value.Replace("'","''");
			XmlNamespaceManager nsmgr  = new XmlNamespaceManager(lDom.NameTable);
			nsmgr.AddNamespace("z", "#RowsetSchema");
			// The first z:row in document order is the header; the item rows are nested inside it.
			XmlElement lhroot  = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);//单据主表节点
			SqlCommand	lsqlCmd  	= SqlHelper.GetTranCommand1(DBStr);
			try  
			{
				// When no flow is defined for this document type, each saved header is marked
				// dook=1 directly.
				ifDoflow =lVS.HaveFlow(lsqlCmd,"CM_CM_CM");
				DateTime SqlNowDate=DateTime.Today;
			    VasySeqNo lSeqno = new VasySeqNo();
			    lSeqno.setDBStr=DBStr;
				// An empty danno draws the next CMDANNO number for today on the same transaction
				// command, so a rollback also discards the save.
				if(lhroot.GetAttribute("danno")=="")
					cDanno=lSeqno.NextSeqno("CMDANNO",SqlNowDate, lsqlCmd);
				else 
					cDanno=lhroot.GetAttribute("danno");
				
				// temlen is the width that sortno is zero-padded to for bomkey; it must fit Int16,
				// or the conversion throws and the save rolls back.
				if(lhroot.GetAttribute("temlen")!="")
					temlen=Convert.ToInt16(lhroot.GetAttribute("temlen"));

				// The header cmno is used as the partno of every item row.
				hpartno		=	lhroot.GetAttribute("cmno");
			
				// Editmode 1 inserts, 2 updates and 3 deletes; any other value leaves the header
				// unchanged but still processes the items.
				switch (lhroot.GetAttribute("editmode"))
				{
					case "1":    
						// Numeric columns such as dayqty, precost, ifsucceed and risk are
						// unquoted, so they must hold numbers; chkdt keeps only its first 10
						// characters.
						SQLStr 	= 
							"insert acmcmdoh(danno,"+
							"cmno," +
							"mendcontent,"+
							"doby,"+
							"deptno,"+
							"dayqty,"+
							"precost,"+
							"cmgoal,"+
							"ifsucceed,"+
							"chkdt,"+
							"remark,"+
							"classreg,"+
							"risk,"+
							"createby,"+
							"lasteditby"+
				
							") values('"+cDanno+"','"+
							lhroot.GetAttribute("cmno")+"', N'"+
							lhroot.GetAttribute("mendcontent")+"','"+
							lhroot.GetAttribute("doby")+"','" +
							lhroot.GetAttribute("deptno")+"'," +
							lhroot.GetAttribute("dayqty")+"," +
							lhroot.GetAttribute("precost")+",N'" +
							lhroot.GetAttribute("cmgoal")+"'," +
							lhroot.GetAttribute("ifsucceed")+",'" +
							TypeCheck.SubString(lhroot.GetAttribute("chkdt"),0,10)+"',N'" +
              lhroot.GetAttribute("remark")+"',N'"+
              lhroot.GetAttribute("classreg") + "'," +
							lhroot.GetAttribute("risk")+",'" +
							lhroot.GetAttribute("createby")+"','"+
							lhroot.GetAttribute("createby")+"')";

						
						lsqlCmd.CommandText = SQLStr;
						lsqlCmd.ExecuteNonQuery();
						if(ifDoflow==false)
						{
							lsqlCmd.CommandText="update acmcmdoh set dook=1 where danno='"+cDanno+"'";
							lsqlCmd.ExecuteNonQuery();
						}
		
						break;
					case "2": 
						
						SQLStr=
							"update acmcmdoh set "+
							"cmno='" +
							lhroot.GetAttribute("cmno")+"'," +
							"mendcontent='"+
							lhroot.GetAttribute("mendcontent")+"'," +
							"doby='"+
							lhroot.GetAttribute("doby")+"'," +
							"deptno='"+
							lhroot.GetAttribute("deptno")+"'," +
							"dayqty="+
							lhroot.GetAttribute("dayqty")+"," +
							"precost="+
							lhroot.GetAttribute("precost")+"," +
							"chkdt='" +
							TypeCheck.SubString(lhroot.GetAttribute("chkdt"),0,10)+"'," +
							"risk="+
							lhroot.GetAttribute("risk")+"," +
							"remark=N'"+
							lhroot.GetAttribute("remark")+"'," +
							"cmgoal=N'"+
							lhroot.GetAttribute("cmgoal")+"'," +
							"classreg=N'"+
							lhroot.GetAttribute("classreg")+"'," +
							"ifsucceed='"+
							lhroot.GetAttribute("ifsucceed")+"'," +
							"lasteditby='"+
				
							lhroot.GetAttribute("lasteditby")+
							"',lasteditdt=getdate()"
						    + " where danno='"+cDanno+"'";
						lsqlCmd.CommandText = SQLStr;
						lsqlCmd.ExecuteNonQuery();
						//自动修改子表的料号
						lsqlCmd.CommandText = "update acmcmdoi set partno='"+hpartno+"'" +
							"  where danno='"+cDanno+"'";
						lsqlCmd.ExecuteNonQuery();
						
						if(ifDoflow==false)
						{
							lsqlCmd.CommandText="update acmcmdoh set dook=1 where danno='"+cDanno+"'";
							lsqlCmd.ExecuteNonQuery();
						}
					 
					break;
					case "3":
						
						//进行串联表数据删除
						lsqlCmd.CommandText="delete acmcmdoh where danno='"+cDanno+"'";
						lsqlCmd.ExecuteNonQuery();
						lsqlCmd.CommandText="delete acmcmdoi where danno='"+cDanno+"'";
						lsqlCmd.ExecuteNonQuery();
						lsqlCmd.CommandText="delete acmcmbom where danno='"+cDanno+"'";
						lsqlCmd.ExecuteNonQuery();
						SqlHelper.SqlCommit(lsqlCmd);
						return "ok"+cDanno;

				}//end switch

				// Descendant match, so item rows at any depth under the header are included.
				XmlNodeList lhd_n	= lDom.SelectNodes("//z:row//z:row", nsmgr);
				string  bomkey;
				for (i=0;i<lhd_n.Count;i++)
				{
					XmlElement lhd	=(XmlElement)lhd_n[i];
					try
					{ 
						lhd.GetAttribute("sortno");
					}
					catch
					{
						lhd.SetAttribute("sortno","0");
					}
					bomkey =	lhd.GetAttribute("sortno").ToString();
					//自动补0
					if(bomkey.Trim().Length<temlen)
					{
						s=bomkey.Trim().Length;
						for(j=0;j<temlen-s;j++)  bomkey	="0"+bomkey;
					}
					// For items that are neither inserted nor deleted, the stored bomkey is
					// replaced and every acmcmbom row under it is re-prefixed.
					if (lhd.GetAttribute("editmode")!="1" && lhd.GetAttribute("editmode")!="3" && lhd.GetAttribute("editmode")!="")
					{//只修改位阶KEY
						lsqlCmd.CommandText = "select bomkey,partno from acmcmdoi where seqno='"+lhd.GetAttribute("seqno")+"'";
						SqlDataReader laySqlDataReader=lsqlCmd.ExecuteReader();
						if (laySqlDataReader.Read())
						{
							string hbomkey	=laySqlDataReader[0].ToString().Trim();
							string bompartno	=laySqlDataReader[1].ToString().Trim();
							// The reader must be closed before the same command runs another
							// statement on its connection.
							laySqlDataReader.Close();
							// Swaps the old prefix for the new one; with old "002" and new "005",
							// bom key "002010" becomes "005010".
							lsqlCmd.CommandText = "UPDATE acmcmbom set bomkey='"+bomkey+"'+substring(bomkey,"+
								(hbomkey.Length+1)+",150)  where left(bomkey,"+hbomkey.Length+")='"+hbomkey+"'" +
								" and danno='"+cDanno+"'";
							lsqlCmd.ExecuteNonQuery();
							lsqlCmd.CommandText = "update acmcmdoi set bomkey='"+bomkey+"' where seqno='"+lhd.GetAttribute("seqno")+"'";
							lsqlCmd.ExecuteNonQuery();
						}
						laySqlDataReader.Close();
					}
					switch (lhd.GetAttribute("editmode"))
					{
						case "1":    
							
							SQLStr 	= 
								"insert acmcmdoi" +
								"(danno,partno,"+
								"partdesc,sizes,sortno,cpartno,usage,qty,shrate,unit,unitrate,curcode,exrate,"+
								"routetype,batproddays,leaddays,puprice,price,proddays,dayqty,"+
								"vendno,shiptono,remark,createby,lasteditby,plugno,persum,fysum,"+
								"devsum,othsum,difflag,risk,account,yydt,fidt,cost,dantype,userno,bomkey"+
								")values('"+cDanno+"',N'"+hpartno+"',N'"+
								lhd.GetAttribute("partdesc")+"','" +
								lhd.GetAttribute("sizes")+"'," +
								lhd.GetAttribute("sortno")+",'" +
								lhd.GetAttribute("cpartno")+"','" +
								lhd.GetAttribute("usage")+"'," +
								Convert.ToDouble(lhd.GetAttribute("qty"))+"," +
								Convert.ToDouble(lhd.GetAttribute("shrate"))+",'" +
								lhd.GetAttribute("unit")+"'," +
								Convert.ToDouble(lhd.GetAttribute("unitrate"))+",'" +
								lhd.GetAttribute("curcode")+"'," +
								Convert.ToDouble(lhd.GetAttribute("exrate"))+
								",'" +
								lhd.GetAttribute("routetype")+"'," +
								Convert.ToDouble(lhd.GetAttribute("batproddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("leaddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("puprice"))+"," +
								Convert.ToDouble(lhd.GetAttribute("price"))+"," +
								Convert.ToDouble(lhd.GetAttribute("proddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("dayqty"))+",'" +
								
								lhd.GetAttribute("vendno")+"','"+lhd.GetAttribute("shiptono")+"',N'"+
								lhd.GetAttribute("remark")+"'," +
								"'"+lhd.GetAttribute("userno")+"',"+
								"'"+lhd.GetAttribute("userno")+"'," +
								"'"+lhd.GetAttribute("plugno")+"'," +
								Convert.ToDouble(lhd.GetAttribute("persum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("fysum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("devsum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("othsum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("difflag"))+ ",'" +
								lhd.GetAttribute("risk")+"','" +
								lhd.GetAttribute("account")+"','" +
								lhd.GetAttribute("yydt")+"','" +
								lhd.GetAttribute("fidt")
								+"'," +
					
								Convert.ToDouble(lhd.GetAttribute("cost"))+ ",'" +
								lhd.GetAttribute("dantype")+"','" +
								lhd.GetAttribute("userno")+"','" +
								bomkey+"')";
					
							lsqlCmd.CommandText = SQLStr;
							lsqlCmd.ExecuteNonQuery();
						
							break;
						case "2": 
							
							SQLStr=
								"update acmcmdoi set danno='" +
								cDanno+"',partdesc='" +
								lhd.GetAttribute("partdesc")+"'," +
								"sizes='"+
								lhd.GetAttribute("sizes")+"'," +
								"sortno="+
								lhd.GetAttribute("sortno")+"," +
								"cpartno='"+
								lhd.GetAttribute("cpartno")+"'," +
								"usage='"+
								lhd.GetAttribute("usage")+"'," +
								"qty="+
								Convert.ToDouble(lhd.GetAttribute("qty"))+"," +
								"shrate="+
								Convert.ToDouble(lhd.GetAttribute("shrate"))+"," +
								"unit='"+
								lhd.GetAttribute("unit")+"',"+
								"unitrate="+
								Convert.ToDouble(lhd.GetAttribute("unitrate"))+"," +
								"curcode='"+
								lhd.GetAttribute("curcode")+"'," +
								"exrate="+
								Convert.ToDouble(lhd.GetAttribute("exrate"))+"," +
								"routetype='"+
								lhd.GetAttribute("routetype")+"'," +
								"batproddays="+
								Convert.ToDouble(lhd.GetAttribute("batproddays"))+"," +
								"leaddays="+
								Convert.ToDouble(lhd.GetAttribute("leaddays"))+"," +
								" puprice="+
								Convert.ToDouble(lhd.GetAttribute("puprice"))+"," +
								" price="+
								Convert.ToDouble(lhd.GetAttribute("price"))+"," +
								" proddays="+
								Convert.ToDouble(lhd.GetAttribute("proddays"))+"," +
								" dayqty="+
								Convert.ToDouble(lhd.GetAttribute("dayqty"))+"," +
								" vendno='"+
								lhd.GetAttribute("vendno")+"'," +
								"shiptono='"+lhd.GetAttribute("shiptono")+"'," +
								"remark=N'"+
								lhd.GetAttribute("remark")+"'," +
								"dantype='"+
								lhd.GetAttribute("dantype")+"'," +
								"plugno='"+
								lhd.GetAttribute("plugno")+"'," +
								"lasteditby='"+
								lhd.GetAttribute("lasteditby")+"'," +
								"lasteditdt=getdate(),"+
								"persum="+
								Convert.ToDouble(lhd.GetAttribute("persum"))+"," +
								"fysum="+
								Convert.ToDouble(lhd.GetAttribute("fysum"))+"," +
								"devsum="+
								Convert.ToDouble(lhd.GetAttribute("devsum"))+"," +
								"othsum="+
								Convert.ToDouble(lhd.GetAttribute("othsum"))+"," +
								"difflag="+
								Convert.ToDouble(lhd.GetAttribute("difflag"))+",risk='"+
								lhd.GetAttribute("risk")+"',account='"+
								lhd.GetAttribute("account")+"',yydt='" +
								TypeCheck.SubString(lhd.GetAttribute("yydt"),0,10)+"',fidt='" +
								TypeCheck.SubString(lhd.GetAttribute("fidt"),0,10)+"',cost=" +
								Convert.ToDouble(lhd.GetAttribute("cost"))+"," +
								"userno='" +
								lhd.GetAttribute("userno")+
								"' where seqno='"+lhd.GetAttribute("seqno")+"'";

							lsqlCmd.CommandText = SQLStr;
							lsqlCmd.ExecuteNonQuery();
						
						break;
						case "3":
							
							//删除下级所有零件
							lsqlCmd.CommandText = "select bomkey,partno from acmcmdoi where seqno='"+lhd.GetAttribute("seqno")+"'";
							SqlDataReader laySqlDataReader=lsqlCmd.ExecuteReader();
							string hbomkey	="";
							if (laySqlDataReader.Read())
								hbomkey	=laySqlDataReader[0].ToString().Trim();
							laySqlDataReader.Close();
							//进行串联表数据删除
							lsqlCmd.CommandText="delete acmcmdoi where seqno='"+lhd.GetAttribute("seqno")+"'";
							lsqlCmd.ExecuteNonQuery();
							// An empty key is skipped because left(bomkey,0)='' would match every
							// acmcmbom row of the document.
							if (hbomkey.Length>0)
							{
								lsqlCmd.CommandText = "delete acmcmbom where left(bomkey,"+hbomkey.Length+")='"+hbomkey+"'" +
									" and danno='"+cDanno+"'";
								lsqlCmd.ExecuteNonQuery();
							}
						break;

					}//end switch


			  	} //对item进行操作
				SqlHelper.SqlCommit(lsqlCmd);
				return "ok"+cDanno;
			
		  }

		  catch (Exception ldex)
		  {
			  SqlHelper.SqlRollback(lsqlCmd);
			  return ldex.Message;
		  }
		 
		}
		#endregion 
		  
    }

}
