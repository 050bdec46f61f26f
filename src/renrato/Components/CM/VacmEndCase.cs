/*
 * Loads and saves end-case records: a header row in acmendcaseh with detail rows in acmendcasei.
 * GetItem reads the header, joined to user and case names, and the detail rows sorted by sortno,
 * then turns both data sets into one XML string. SaveItem parses an XML document and inserts,
 * updates or deletes the header and then each nested detail row according to its editmode
 * attribute. All of that runs on one transactional SqlCommand, which is committed before
 * VasyDoFlow runs. FlowConfirm shares that command to clear or copy the header's dodt and
 * ifsucceed onto the acmcmdoh row with the same cmno.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

using System.Xml;
using renrato.Components.common;
using renrato.Components.SY;
using renrato.Components.BS;

namespace renrato.Components.CM
{
	public class VacmEndCase
	{
		/// <summary>
		/// Uses the caller's command, so its update joins the caller's transaction. doType 1 copies
		/// the header's dodt and ifsucceed to acmcmdoh, doType 0 resets chkdt to empty and
		/// ifsucceed to 0, and any other value changes nothing. Each of these returns "". On
		/// failure it rolls back and returns "error", which callers detect by its first two
		/// characters "er".
		/// </summary>
		public static  string FlowConfirm(string endno,int doType,SqlCommand command)
		{
            // The fill runs outside the try, so an exception here reaches the caller instead of
            // becoming "error".
            command.CommandText = "select * from acmendcaseh  where endno='" + endno + "'";
			SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
            DataSet ds=new DataSet();
			dataAdapter.Fill(ds);

			try
			{
				if(doType==1)
				{
								
					// The derived table f holds every header row; the endno filter picks the one
					// whose values go to the acmcmdoh row with a matching cmno.
					command.CommandText = "update acmcmdoh set chkdt=f.dodt,ifsucceed=f.ifsucceed " + 
						"from (select ifsucceed,dodt,cmno,endno from acmendcaseh ) f " + 
						" where acmcmdoh.cmno=f.cmno and f.endno='" +endno+ "'";
					command.ExecuteNonQuery();
					
					return "";
			 	}
			 	if(doType==0)
			 	{

			 		command.CommandText = "update acmcmdoh set chkdt='',ifsucceed=0 " + 
						"from (select ifsucceed,dodt,cmno,endno from acmendcaseh ) f " + 
						" where acmcmdoh.cmno=f.cmno and f.endno='" +endno+ "'";
					command.ExecuteNonQuery();
					
					return "";
			 	}
				return "";
			}
			catch
			{

					SqlHelper.SqlRollback(command);
					return "error";
			}
			
		}

		  #region Xml方法

		
		public static  string   GetItem(string endno,string DBStr) 
		{
			
			try  
			{
				System.Data.DataSet lhdsSource;
				string tempSQLStr;
                tempSQLStr  = "select a.*,b.lname as dobyname,c.cmname from acmendcaseh a left outer join asyuser b on a.doby=b.userno left outer join acmbacase c on a.cmno=c.cmno where a.endno=@endno";
				lhdsSource  = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, tempSQLStr, new SqlParameter("@endno", endno ?? ""));
				
                tempSQLStr  = "select b.lname as persname,a.pers_no,a.seqno,a.sortno,a.summary,a.result,a.remark,a.createdt,a.lasteditby,a.lasteditdt from acmendcasei a left outer join asyuser b on a.pers_no=b.userno  where a.endno=@endno order by a.sortno";
				System.Data.DataSet iSource = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, tempSQLStr, new SqlParameter("@endno", endno ?? ""));
				
				// AddChildNodes2 merges the header and detail data sets into a single XML string;
				// the data sets are disposed only when this succeeds.
				string lDoc= ConvertXml.AddChildNodes2(lhdsSource,iSource);
				
				if (lhdsSource!=null) {lhdsSource.Dispose();}
				if (iSource!=null) {iSource.Dispose();}
				
				return lDoc;
				
			}
			catch 
			{  return "error";}
			
		}
		   
		
			
		
		          
		/// <summary>
		/// Expects the header at //xml/rs:data/z:row, with detail rows as z:row children; editmode
		/// 1 inserts, 2 updates and 3 deletes. Returns "ok:" plus the end number, an "er"-prefixed
		/// result from FlowConfirm, or an exception message.
		/// </summary>
		public static string   SaveItem(string domXmlStr,string DBStr)
		{
			XmlDocument lDom=new XmlDocument();
			XmlElement lhdroot=null;
			XmlNodeList lhd_n;
			string SQLStr;
			AsyAlert lAlert ;
			bool ifDoflow = false ;
			string modeChk="";
			string flowResult;
			int i = 0 ;
			string dodt = "";
			string cDanno;
			DateTime Dt;
			Dt=new DateTime();
			
			SqlCommand	lsqlCmd  = null;
										  
			try  
			{
				XmlDocument ldom = new XmlDocument();
				// With no resolver, LoadXml does not fetch external resources that the document
				// refers to.
				ldom.XmlResolver = null;
				ldom.LoadXml(domXmlStr.ToString());
				// Single quotes are doubled so each value fits inside the quoted literals of the
				// SQL built below; O'Neil becomes O''Neil.
				foreach (XmlNode attr in ldom.SelectNodes("//@*"))
					attr.Value = attr.Value.Replace("'","''");
				
                // From here on, every statement, the sequence number and FlowConfirm use this one
                // transaction.
                lsqlCmd = SqlHelper.GetTranCommand1(DBStr);

				XmlNamespaceManager	nsmgr = ConvertXml.getNamespaceManager_rsz(ldom.NameTable);
				
				// If no header row matches, lhdroot is null, and the next GetAttribute call throws
				// into the outer catch.
				lhdroot	= (XmlElement)ldom.SelectSingleNode("//xml/rs:data/z:row", nsmgr); 
				lAlert = new AsyAlert();
				lAlert.setDBStr=DBStr;

				//先转化时间
				if(lhdroot.GetAttribute("dodt").Length>10)
                    dodt = lhdroot.GetAttribute("dodt").Substring(0, 10);
				else
    				dodt=lhdroot.GetAttribute("dodt");

				try
				{
                    // If dodt does not parse, Dt keeps its default DateTime value and is still
                    // passed to NextSeqno.
                    Dt = System.Convert.ToDateTime(dodt);
				}
				catch
				{}

				//取单号
				if(lhdroot.GetAttribute("endno").Length==0)
				{
					VasySeqNo seq=new VasySeqNo();
					seq.setDBStr=DBStr;
                    // An empty endno draws a new number from the "ENDCAS" sequence inside the
                    // transaction; otherwise the supplied number is kept.
                    cDanno = seq.NextSeqno("ENDCAS", Dt, lsqlCmd);
				}
				else
                    cDanno = lhdroot.GetAttribute("endno");
				
				modeChk=lhdroot.GetAttribute("editmode");

				// For update and delete, the flow check runs before any change. For insert, it
				// runs only after the row exists. ifDoflow false is what triggers the FlowConfirm
				// calls.
				if(modeChk!="1")
					ifDoflow	=!DataTools.IsNoByFlow("CM_CM_ENDCAS",DBStr,"endno='"+cDanno+"'","acmendcaseh",lsqlCmd);

				switch (lhdroot.GetAttribute("editmode"))
				{
					case "1":
						SQLStr 	= "insert acmendcaseh(endno,cmno,dodays,casefile1,casefile2,docost,remarks,dodt,doby,ifsucceed,createby,lasteditby) " +
							"values(N'"+cDanno+"',N'" + 
							lhdroot.GetAttribute("cmno")+"',N'" +
							lhdroot.GetAttribute("dodays")+"',N'" +
							lhdroot.GetAttribute("casefile1")+"',N'" +
							lhdroot.GetAttribute("casefile2")+"','" +
							lhdroot.GetAttribute("docost")+"',N'" +
							lhdroot.GetAttribute("remarks")+"',N'" +
							dodt+"',N'" +
							lhdroot.GetAttribute("doby")+"','" +
							lhdroot.GetAttribute("ifsucceed")+"',N'" +
							lhdroot.GetAttribute("createby")+"',N'" +
							lhdroot.GetAttribute("lasteditby")+"')";
						lsqlCmd.CommandText = SQLStr ;
						lsqlCmd.ExecuteNonQuery();
						ifDoflow	=!DataTools.IsNoByFlow("CM_CM_ENDCAS",DBStr,"endno='"+cDanno+"'","acmendcaseh",lsqlCmd);
						break;
					case "2": 
						
						// Before the header changes, the linked acmcmdoh values are reset; an "er"
						// result rolls back and returns at once.
						if(ifDoflow==false)
						{
							flowResult=FlowConfirm(cDanno,0,lsqlCmd);
							if(TypeCheck.SubString(flowResult,0,2).Equals("er"))
							{
								SqlHelper.SqlRollback(lsqlCmd);
								return flowResult;
							}
						}
						SQLStr=
							"update acmendcaseh set cmno=N'" +
							lhdroot.GetAttribute("cmno")+"',dodays=N'" +
							lhdroot.GetAttribute("dodays")+"',docost='" +
							lhdroot.GetAttribute("docost")+"'," +
							"casefile1=N'"+
							lhdroot.GetAttribute("casefile1")+"'," +
							"casefile2=N'"+
							lhdroot.GetAttribute("casefile2")+"'," +
							"remarks=N'"+
							lhdroot.GetAttribute("remarks")+"'," +
							"dodt=N'"+
							dodt+"'," +
							"doby=N'" +
							lhdroot.GetAttribute("doby")+"'," +
							"ifsucceed='" +
							lhdroot.GetAttribute("ifsucceed")+"'," +
							"lasteditby=N'" +
							lhdroot.GetAttribute("lasteditby")+"',"+
							"lasteditdt=getdate() " +
							"where endno='"+cDanno+"'";
						
						lsqlCmd.CommandText = SQLStr;
						lsqlCmd.ExecuteNonQuery();
						break;
					// The delete removes detail, history and header rows in that order. It then
					// commits, runs the flow and returns, so detail rows and the final FlowConfirm
					// are skipped.
					case "3":
						if(ifDoflow==false)
						{
							flowResult=FlowConfirm(cDanno,0,lsqlCmd);
							if(TypeCheck.SubString(flowResult,0,2).Equals("er"))
							{
								SqlHelper.SqlRollback(lsqlCmd);
								return flowResult;
							}
						}
						lsqlCmd.CommandText	=	"delete acmendcasei where endno='" + lhdroot.GetAttribute("endno")+"'";
						lsqlCmd.ExecuteNonQuery();

						lsqlCmd.CommandText	=	"delete acmendcasehist where endno='" + lhdroot.GetAttribute("endno")+"'";
						lsqlCmd.ExecuteNonQuery();

						lsqlCmd.CommandText	=	"delete acmendcaseh where endno='" + lhdroot.GetAttribute("endno")+"'";
						lsqlCmd.ExecuteNonQuery();

						SqlHelper.SqlCommit(lsqlCmd);
						new VasyDoFlow("CM_CM_ENDCAS",DBStr,"acmendcaseh","endno",cDanno,"m",modeChk).DoWithFlow();
						return "ok:"+cDanno;
				}//end switch

			
				// Detail inserts use cDanno, so a newly numbered header gets its details; updates
				// and deletes are keyed by seqno.
				lhd_n	= ldom.SelectNodes("//z:row/z:row", nsmgr);
				for (i=0;i<lhd_n.Count;i++)
				{
					lhdroot	= (XmlElement)lhd_n[i];
					switch (lhdroot.GetAttribute("editmode"))
					{
						case "1":    
							
							
							SQLStr 	= 
								"insert acmendcasei(endno,sortno,pers_no,summary,result,remark,createby,lasteditby) " +
								"values(N'"+cDanno+"','" +
								lhdroot.GetAttribute("sortno")+"',N'" +
								lhdroot.GetAttribute("pers_no")+"',N'" +
								lhdroot.GetAttribute("summary")+"',N'" +
								lhdroot.GetAttribute("result")+"',N'" +
								lhdroot.GetAttribute("remark")+"',N'" +
								lhdroot.GetAttribute("createby")+"','" +
								lhdroot.GetAttribute("lasteditby")+"')";

							lsqlCmd.CommandText = SQLStr ;
							lsqlCmd.ExecuteNonQuery();
							break;
						case "2": 
							
							SQLStr=
								"update acmendcasei set sortno='" +
								lhdroot.GetAttribute("sortno")+"',pers_no='" +
								lhdroot.GetAttribute("pers_no")+"'," +
								"summary=N'"+
								lhdroot.GetAttribute("summary")+"'," +
								"result=N'"+
								lhdroot.GetAttribute("result")+"'," +
								"lasteditby=N'"+
								lhdroot.GetAttribute("lasteditby")+"'," +
								"lasteditdt=getdate()," +
								"remark=N'"+
								lhdroot.GetAttribute("remark")+"' where seqno='"+lhdroot.GetAttribute("seqno")+"'";
							lsqlCmd.CommandText =SQLStr ;
							lsqlCmd.ExecuteNonQuery();
							
							break;
						case "3":	
							
							
							// Removing a detail row also resets acmcmdoh first, as the header
							// update and delete do.
							if(ifDoflow==false)
							{
								flowResult=FlowConfirm(cDanno,0,lsqlCmd);
								if(TypeCheck.SubString(flowResult,0,2).Equals("er"))
								{
									SqlHelper.SqlRollback(lsqlCmd);
									return flowResult;
								}
							}
							SQLStr	=	"delete acmendcasei where seqno='" + lhdroot.GetAttribute("seqno")+"'";

							lsqlCmd.CommandText =SQLStr ;
							lsqlCmd.ExecuteNonQuery();
							break;

					}//end switch
				}//end for
				

			  	// Once every statement has run, the header's values are copied back to acmcmdoh
			  	// and the header is marked dook=1. This happens only when ifDoflow is false.
			  	if(ifDoflow == false)
				{
						
					flowResult=FlowConfirm(cDanno,1,lsqlCmd);
					
					if(TypeCheck.SubString(flowResult,0,2).Equals("er"))
					{
						SqlHelper.SqlRollback(lsqlCmd);
						return flowResult;
					}
						

					SQLStr="update acmendcaseh set dook=1 where endno='"+cDanno+"'";
					lsqlCmd.CommandText = SQLStr;
					lsqlCmd.ExecuteNonQuery();
					
				}
				//提交事件
				SqlHelper.SqlCommit(lsqlCmd);

				// The flow runs after the commit, so its work is not part of the transaction
				// above.
				VasyDoFlow lWFlow=new VasyDoFlow("CM_CM_ENDCAS",DBStr,"acmendcaseh","endno",cDanno,"m",modeChk);
				lWFlow.DoWithFlow();

			    return "ok:"+cDanno;
			  } 

			  catch (Exception ex)
			{
				// Any exception rolls back and returns the raw exception message as the result.
				SqlHelper.SqlRollback(lsqlCmd);
				string s = ex.Message.ToString();
				return s;
			
			}
		 
		  }
		  		#endregion 

		  
	}
}
