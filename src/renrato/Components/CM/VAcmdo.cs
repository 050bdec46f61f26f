/*
 * Loads and saves a document made of a header row (acmcmdoh), item rows (acmcmdoi) and structure
 * rows (acmcmbom) tied together by danno and bomkey. GetItem reads the header and item views and
 * merges them into one XML string through ConvertXml.AddChildNodes. SaveItem takes XML in the same
 * row shape: the first z:row is the header and the z:row elements nested under it are items. It
 * runs every statement on one transactional command. It commits and returns "ok" plus the document
 * number on success, and rolls back and returns the exception message on failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

using System.Xml;
using renrato.Components.common;
using renrato.Components.SY;


namespace renrato.Components.CM 
{
	public class VAcmdo
	{
	  #region Xml方法
		/// <summary>
		/// A null Danno is queried as an empty string. Any failure returns the literal "error"
		/// instead of throwing.
		/// </summary>
		public static  string   GetItem(string Danno,string DBStr) 
			{
			try  
			{
                string SQLStr  = "select * from acmcmdoh_V where danno=@danno";
				System.Data.DataSet lhdsSource  = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, SQLStr, new SqlParameter("@danno", Danno ?? ""));
				
				// Items are sorted by the numeric value of sortno, so "10" follows "9". A
				// non-numeric sortno makes the query fail, and the method returns "error".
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
		/// Parameters are added to one shared command and never removed until the item loop, so
		/// header parameters stay bound for every header statement.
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
			// HaveFlow for "CM_CM_CM" decides whether a saved header is marked dook=1 at once.
			VasyAlert lVS= new VasyAlert();
			lVS.setDBStr=DBStr;
			XmlNamespaceManager nsmgr  = new XmlNamespaceManager(lDom.NameTable);
			// The "z" prefix must map to "#RowsetSchema" for the row XPath queries to match
			// anything.
			nsmgr.AddNamespace("z", "#RowsetSchema");
			XmlElement lhroot  = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);//单据主表节点
			// Every statement below runs in this command's transaction, so one failure undoes the
			// whole save, including a newly drawn sequence number.
			SqlCommand	lsqlCmd  	= SqlHelper.GetTranCommand1(DBStr);
			try  
			{
				ifDoflow =lVS.HaveFlow(lsqlCmd,"CM_CM_CM");
				DateTime SqlNowDate=DateTime.Today;
			    VasySeqNo lSeqno = new VasySeqNo();
			    lSeqno.setDBStr=DBStr;
				// An empty danno means a new document: the next "CMDANNO" number for today's date
				// is drawn inside the transaction.
				if(lhroot.GetAttribute("danno")=="")
					cDanno=lSeqno.NextSeqno("CMDANNO",SqlNowDate, lsqlCmd);
				else 
					cDanno=lhroot.GetAttribute("danno");
				
				// temlen is the width that item bomkeys are zero-padded to. A non-numeric value
				// throws here and the save rolls back.
				if(lhroot.GetAttribute("temlen")!="")
					temlen=Convert.ToInt16(lhroot.GetAttribute("temlen"));

				// The header cmno becomes the partno of every item inserted below.
				hpartno		=	lhroot.GetAttribute("cmno");
				lsqlCmd.Parameters.AddWithValue("@danno", cDanno);
				foreach (string name in new string[] {"cmno","mendcontent","doby","deptno","dayqty","precost","cmgoal",
					"ifsucceed","remark","classreg","risk","createby","lasteditby"})
					lsqlCmd.Parameters.AddWithValue("@"+name, lhroot.GetAttribute(name));
				lsqlCmd.Parameters.AddWithValue("@chkdt", TypeCheck.SubString(lhroot.GetAttribute("chkdt"),0,10));
			
				// "1" inserts, "2" updates, and "3" deletes the whole document. Any other value
				// leaves the header untouched but still processes the items.
				switch (lhroot.GetAttribute("editmode"))
				{
					case "1":    
						// On insert, lasteditby is filled from @createby.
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
				
							") values(@danno,@cmno,@mendcontent,@doby,@deptno,@dayqty,@precost,@cmgoal,@ifsucceed,"+
							"@chkdt,@remark,@classreg,@risk,@createby,@createby)";

						
						lsqlCmd.CommandText = SQLStr;
						lsqlCmd.ExecuteNonQuery();
						if(ifDoflow==false)
						{
							lsqlCmd.CommandText="update acmcmdoh set dook=1 where danno=@danno";
							lsqlCmd.ExecuteNonQuery();
						}
		
						break;
					case "2": 
						
						SQLStr=
							"update acmcmdoh set "+
							"cmno=@cmno," +
							"mendcontent=@mendcontent," +
							"doby=@doby," +
							"deptno=@deptno," +
							"dayqty=@dayqty," +
							"precost=@precost," +
							"chkdt=@chkdt," +
							"risk=@risk," +
							"remark=@remark," +
							"cmgoal=@cmgoal," +
							"classreg=@classreg," +
							"ifsucceed=@ifsucceed," +
							"lasteditby=@lasteditby"+
							",lasteditdt=getdate()"
						    + " where danno=@danno";
						lsqlCmd.CommandText = SQLStr;
						lsqlCmd.ExecuteNonQuery();
						//自动修改子表的料号
						lsqlCmd.CommandText = "update acmcmdoi set partno=@cmno" +
							"  where danno=@danno";
						lsqlCmd.ExecuteNonQuery();
						
						if(ifDoflow==false)
						{
							lsqlCmd.CommandText="update acmcmdoh set dook=1 where danno=@danno";
							lsqlCmd.ExecuteNonQuery();
						}
					 
					break;
					// This deletes the header, its items and its structure rows, then commits and
					// returns. Item rows in the XML are ignored.
					case "3":
						
						//进行串联表数据删除
						lsqlCmd.CommandText="delete acmcmdoh where danno=@danno";
						lsqlCmd.ExecuteNonQuery();
						lsqlCmd.CommandText="delete acmcmdoi where danno=@danno";
						lsqlCmd.ExecuteNonQuery();
						lsqlCmd.CommandText="delete acmcmbom where danno=@danno";
						lsqlCmd.ExecuteNonQuery();
						SqlHelper.SqlCommit(lsqlCmd);
						return "ok"+cDanno;

				}//end switch

				XmlNodeList lhd_n	= lDom.SelectNodes("//z:row//z:row", nsmgr);
				string  bomkey;
				for (i=0;i<lhd_n.Count;i++)
				{
					XmlElement lhd	=(XmlElement)lhd_n[i];
					// A missing sortno is stored back as "0" before it is used as the bomkey.
					if (lhd.GetAttribute("sortno")=="")
						lhd.SetAttribute("sortno","0");
					bomkey =	lhd.GetAttribute("sortno").ToString();
					//自动补0
					if(bomkey.Trim().Length<temlen)
					{
						// Example: with temlen 3, sortno "7" becomes bomkey "007". Keys already at
						// least temlen long are unchanged.
						s=bomkey.Trim().Length;
						for(j=0;j<temlen-s;j++)  bomkey	="0"+bomkey;
					}
					// Clearing is needed because each item rebinds the same names. After the first
					// item, the header parameters are gone.
					lsqlCmd.Parameters.Clear();
					lsqlCmd.Parameters.AddWithValue("@danno", cDanno);
					lsqlCmd.Parameters.AddWithValue("@partno", hpartno);
					lsqlCmd.Parameters.AddWithValue("@bomkey", bomkey);
					foreach (string name in new string[] {"seqno","partdesc","sizes","sortno","cpartno","usage","unit","curcode",
						"routetype","vendno","shiptono","remark","userno","plugno","risk","account","dantype","lasteditby"})
						lsqlCmd.Parameters.AddWithValue("@"+name, lhd.GetAttribute(name));
					// For an existing item (editmode such as "2"), its stored bomkey is replaced
					// as a prefix in all acmcmbom rows of this document. Example: old key "01",
					// new key "003" turns "0105" into "003" + substring("0105",3,150) = "00305".
					if (lhd.GetAttribute("editmode")!="1" && lhd.GetAttribute("editmode")!="3" && lhd.GetAttribute("editmode")!="")
					{//只修改位阶KEY
						lsqlCmd.CommandText = "select bomkey,partno from acmcmdoi where seqno=@seqno";
						SqlDataReader laySqlDataReader=lsqlCmd.ExecuteReader();
						if (laySqlDataReader.Read())
						{
							string hbomkey	=laySqlDataReader[0].ToString().Trim();
							string bompartno	=laySqlDataReader[1].ToString().Trim();
							// The reader must be closed before the same command runs the next
							// statement.
							laySqlDataReader.Close();
							lsqlCmd.Parameters.AddWithValue("@hbomkey", hbomkey);
							lsqlCmd.CommandText = "UPDATE acmcmbom set bomkey=@bomkey+substring(bomkey,"+
								(hbomkey.Length+1)+",150)  where left(bomkey,"+hbomkey.Length+")=@hbomkey" +
								" and danno=@danno";
							lsqlCmd.ExecuteNonQuery();
							lsqlCmd.CommandText = "update acmcmdoi set bomkey=@bomkey where seqno=@seqno";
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
								")values(@danno,@partno,@partdesc,@sizes,@sortno,@cpartno,@usage," +
								Convert.ToDouble(lhd.GetAttribute("qty"))+"," +
								Convert.ToDouble(lhd.GetAttribute("shrate"))+",@unit," +
								Convert.ToDouble(lhd.GetAttribute("unitrate"))+",@curcode," +
								Convert.ToDouble(lhd.GetAttribute("exrate"))+
								",@routetype," +
								Convert.ToDouble(lhd.GetAttribute("batproddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("leaddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("puprice"))+"," +
								Convert.ToDouble(lhd.GetAttribute("price"))+"," +
								Convert.ToDouble(lhd.GetAttribute("proddays"))+"," +
								Convert.ToDouble(lhd.GetAttribute("dayqty"))+"," +
								
								"@vendno,@shiptono,@remark,@userno,@userno,@plugno," +
								Convert.ToDouble(lhd.GetAttribute("persum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("fysum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("devsum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("othsum"))+"," +
								Convert.ToDouble(lhd.GetAttribute("difflag"))+ ",@risk,@account,@yydt,@fidt," +
								Convert.ToDouble(lhd.GetAttribute("cost"))+ ",@dantype,@userno,@bomkey)";
							// On insert, yydt and fidt are bound as given; the update path below
							// shortens them through TypeCheck.SubString.
							lsqlCmd.Parameters.AddWithValue("@yydt", lhd.GetAttribute("yydt"));
							lsqlCmd.Parameters.AddWithValue("@fidt", lhd.GetAttribute("fidt"));
					
							lsqlCmd.CommandText = SQLStr;
							lsqlCmd.ExecuteNonQuery();
						
							break;
						case "2": 
							
							// The item is found by seqno. partno is not set here, because the
							// header update already rewrites it for all items.
							SQLStr=
								"update acmcmdoi set danno=@danno,partdesc=@partdesc," +
								"sizes=@sizes," +
								"sortno=@sortno," +
								"cpartno=@cpartno," +
								"usage=@usage," +
								"qty="+
								Convert.ToDouble(lhd.GetAttribute("qty"))+"," +
								"shrate="+
								Convert.ToDouble(lhd.GetAttribute("shrate"))+"," +
								"unit=@unit,"+
								"unitrate="+
								Convert.ToDouble(lhd.GetAttribute("unitrate"))+"," +
								"curcode=@curcode," +
								"exrate="+
								Convert.ToDouble(lhd.GetAttribute("exrate"))+"," +
								"routetype=@routetype," +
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
								" vendno=@vendno," +
								"shiptono=@shiptono," +
								"remark=@remark," +
								"dantype=@dantype," +
								"plugno=@plugno," +
								"lasteditby=@lasteditby," +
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
								Convert.ToDouble(lhd.GetAttribute("difflag"))+",risk=@risk,account=@account,yydt=@yydt,fidt=@fidt,cost=" +
								Convert.ToDouble(lhd.GetAttribute("cost"))+"," +
								"userno=@userno where seqno=@seqno";
							lsqlCmd.Parameters.AddWithValue("@yydt", TypeCheck.SubString(lhd.GetAttribute("yydt"),0,10));
							lsqlCmd.Parameters.AddWithValue("@fidt", TypeCheck.SubString(lhd.GetAttribute("fidt"),0,10));

							lsqlCmd.CommandText = SQLStr;
							lsqlCmd.ExecuteNonQuery();
						
						break;
						// The item's bomkey is read before its row is deleted, so the structure
						// rows under it can still be found afterwards.
						case "3":
							
							//删除下级所有零件
							lsqlCmd.CommandText = "select bomkey,partno from acmcmdoi where seqno=@seqno";
							SqlDataReader laySqlDataReader=lsqlCmd.ExecuteReader();
							string hbomkey	="";
							if (laySqlDataReader.Read())
								hbomkey	=laySqlDataReader[0].ToString().Trim();
							laySqlDataReader.Close();
							//进行串联表数据删除
							lsqlCmd.CommandText="delete acmcmdoi where seqno=@seqno";
							lsqlCmd.ExecuteNonQuery();
							// An empty key is skipped because left(bomkey,0) would match every
							// structure row of the document.
							if (hbomkey.Length>0)
							{
								lsqlCmd.Parameters.AddWithValue("@hbomkey", hbomkey);
								lsqlCmd.CommandText = "delete acmcmbom where left(bomkey,"+hbomkey.Length+")=@hbomkey" +
									" and danno=@danno";
								lsqlCmd.ExecuteNonQuery();
							}
						break;

					}//end switch


			  	} //对item进行操作
				// Callers can tell success from failure only by the "ok" prefix, since the catch
				// returns the bare exception message.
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
