/*
 * Reads and writes a tell record: one header row in acmtellh with its item rows in acmtelli.
 * Getitem merges the acmtellh_v and acmtelli_v query results into one XML string. SaveItem sends
 * every statement through a single SqlCommand, with ExecNonQuery and ExecScalar swapping its text
 * and parameters. The steps run in order: header change, duplicate oseqno check, item changes,
 * then either direct confirmation through FlowConfirm or an asyalert row when a flow exists. It
 * ends in SqlCommit or SqlRollback and returns a status string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;

using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.CM
{
	public class Vacmtellno
	{
		private const string Funcno="CM_CM_TELL";
		/// <summary>
		/// Returns the merged XML, or the literal string "error" if either query or the merge
		/// throws. A null number is sent as an empty string parameter.
		/// </summary>
		public static string Getitem(string Acmtellno,string DBStr)//Call the routine to return the XML string for a single record
		{
			try
			{
				DataSet myDataSetm =SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.* from  acmtellh_v  a where acmtellno=@acmtellno",new SqlParameter("@acmtellno",Acmtellno ?? ""));
				DataSet myDataSetd =SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.* from acmtelli_v a where acmtellno=@acmtellno",new SqlParameter("@acmtellno",Acmtellno ?? ""));

				XmlDocument xmldoc= ConvertXml.AddChildNodes(myDataSetm ,myDataSetd);
				myDataSetm.Dispose();
				myDataSetd.Dispose();
				return xmldoc.InnerXml;
			}
			catch
			{
				return "error";
			}
		}


		/// <summary>
		/// Runs one statement on the shared command. Parameters are cleared before binding and
		/// again in finally, so each call starts from an empty collection even when the previous
		/// statement threw.
		/// </summary>
		private static int ExecNonQuery(SqlCommand command,string sql,params SqlParameter[] parameters)
		{
			command.Parameters.Clear();
			command.CommandText=sql;
			command.Parameters.AddRange(parameters);
			try
			{
				return command.ExecuteNonQuery();
			}
			finally
			{
				command.Parameters.Clear();
			}
		}


		/// <summary>
		/// Uses the same binding pattern as ExecNonQuery and returns the first column of the first
		/// row. The count(*) queries here always yield one row, so Convert.ToInt32 gets a number.
		/// </summary>
		private static object ExecScalar(SqlCommand command,string sql,params SqlParameter[] parameters)
		{
			command.Parameters.Clear();
			command.CommandText=sql;
			command.Parameters.AddRange(parameters);
			try
			{
				return command.ExecuteScalar();
			}
			finally
			{
				command.Parameters.Clear();
			}
		}


		/// <summary>
		/// Checks that a value parses as a decimal under the invariant culture, then returns the
		/// original text unchanged for splicing into SQL. "12.5" and "-3" pass as written. "" (what
		/// GetAttribute gives for a missing attribute) and "1,000" throw FormatException, which
		/// SaveItem's catch turns into a rollback with the message returned.
		/// </summary>
		private static string SqlNumber(string value)
		{
			decimal number;
			if (!decimal.TryParse(value,NumberStyles.Float,CultureInfo.InvariantCulture,out number))
				throw new FormatException("Invalid number: "+value);
			return value;
		}


		/// <summary>
		/// Applies the posted header and item rows in one transaction. It returns "ok:" plus the
		/// record number, "20" when an oseqno is held by more than one item, or an error message.
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc,string DBStr)
		{
			String Acmtellno="";
			String editmode="";

			int i=0;
			XmlElement xmlelem;
			XmlElement xmlrecord;
			XmlNodeList nodelist;
			XmlNodeList nodelistm;
			Boolean flowstart;

			string temp_xmldoc="";
			string returnValue="ERROR";
			// Every statement, the sequence number and flow lookups included, runs on this one
			// command, and the method ends it with SqlCommit or SqlRollback.
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				temp_xmldoc= xmldoc.InnerXml;

				XmlDocument mydoc= new XmlDocument();
				mydoc.XmlResolver = null;
				mydoc.LoadXml(temp_xmldoc);
				XmlNamespaceManager mgr = ConvertXml.getNamespaceManager_rsz(mydoc.NameTable);
				// The first rs:data/z:row is the header. If there is none, xmlelem is null, the
				// next GetAttribute throws, and the catch rolls back.
				xmlelem = (XmlElement)mydoc.SelectSingleNode("//rs:data/z:row",mgr);
				DateTime theday =DateTime.Today;

				VasySeqNo objSeqNo=new VasySeqNo();
				objSeqNo.setDBStr=DBStr;

				// An empty or missing acmtellno means a new record, numbered by NextSeqno for the
				// CMTELL series and today's date on the same command.
				if (xmlelem.GetAttribute("acmtellno")=="")  Acmtellno=objSeqNo.NextSeqno("CMTELL",theday,command);
				else Acmtellno=xmlelem.GetAttribute("acmtellno");

				VasyAlert objvasyAlert=new VasyAlert();
				objvasyAlert.setDBStr=DBStr;

				flowstart=objvasyAlert.HaveFlow(command,Funcno) ;
				editmode=xmlelem.GetAttribute("editmode");

				// Keeps the header element because xmlelem is reused for item rows, and createby
				// and lasteditby are read from the header later.
				xmlrecord=xmlelem;

				#region 
				
				// The header step depends on editmode: 1 inserts, 2 updates, 3 deletes and
				// returns. Any other value leaves the header untouched but still runs the item
				// steps. Dates are cut to their first 10 characters by TypeCheck.SubString.
				switch(xmlelem.GetAttribute("editmode"))
				{
					case "1":  
						ExecNonQuery(command,"insert acmtellh(acmtellno,deptno,cmno,dodt,duedt,"+
							"doby,remark,note1,note2) values(@acmtellno,@deptno,@cmno,@dodt,@duedt,@doby,@remark,@note1,@note2)",
							new SqlParameter("@acmtellno",Acmtellno),
							new SqlParameter("@deptno",xmlelem.GetAttribute("deptno")),
							new SqlParameter("@cmno",xmlelem.GetAttribute("cmno")),
							new SqlParameter("@dodt",TypeCheck.SubString(xmlelem.GetAttribute("dodt"),0,10)),
							new SqlParameter("@duedt",TypeCheck.SubString(xmlelem.GetAttribute("duedt"),0,10)),
							new SqlParameter("@doby",xmlelem.GetAttribute("doby")),
							new SqlParameter("@remark",xmlelem.GetAttribute("remark")),
							new SqlParameter("@note1",xmlelem.GetAttribute("note1")),
							new SqlParameter("@note2",xmlelem.GetAttribute("note2")));
						break;
					case "2":
						ExecNonQuery(command,"update acmtellh set deptno=@deptno,cmno=@cmno,dodt=@dodt,duedt=@duedt,"+
							"doby=@doby,remark=@remark,note1=@note1,note2=@note2 where acmtellno=@acmtellno",
							new SqlParameter("@deptno",xmlelem.GetAttribute("deptno")),
							new SqlParameter("@cmno",xmlelem.GetAttribute("cmno")),
							new SqlParameter("@dodt",TypeCheck.SubString(xmlelem.GetAttribute("dodt"),0,10)),
							new SqlParameter("@duedt",TypeCheck.SubString(xmlelem.GetAttribute("duedt"),0,10)),
							new SqlParameter("@doby",xmlelem.GetAttribute("doby")),
							new SqlParameter("@remark",xmlelem.GetAttribute("remark")),
							new SqlParameter("@note1",xmlelem.GetAttribute("note1")),
							new SqlParameter("@note2",xmlelem.GetAttribute("note2")),
							new SqlParameter("@acmtellno",Acmtellno));
						break;
					case "3":
						// Removes the header, item, history and alert rows in one batch, then
						// commits and returns, so the item and alert steps below never run for a
						// delete.
						ExecNonQuery(command,"delete acmtellh where acmtellno=@acmtellno;delete acmtelli where acmtellno=@acmtellno;"+
							"delete acmtellhist where acmtellno=@acmtellno;delete asyalert where funcno='CM_CM_TELL' and refno=@acmtellno",
							new SqlParameter("@acmtellno",Acmtellno));
						SqlHelper.SqlCommit(command);  
						return "ok:" + Acmtellno;
				}
				#endregion

				// Before any item change, each nested row whose editmode is not 3 has its oseqno
				// counted in acmtelli. Rows with no editmode attribute fail the XPath test and are
				// skipped. Two or more existing rows abort the save with "20".
				nodelistm= mydoc.SelectNodes("//z:row/z:row[@editmode!=3]",mgr);
				for (i=0;i<nodelistm.Count;i++)
				{
					xmlelem= (XmlElement)nodelistm[i];
					int ioutcount=Convert.ToInt32(ExecScalar(command,"select count(*) from acmtelli where oseqno=@oseqno",
						new SqlParameter("@oseqno",xmlelem.GetAttribute("oseqno"))));
					if (ioutcount>1)
					{
						returnValue="20";  //产生错误,没有提示
						goto errLine; 
					}
				}
				
				
				nodelist= mydoc.SelectNodes("//z:row/z:row",mgr);
				for (i=0;i<nodelist.Count;i++)
				{
					xmlelem= (XmlElement)nodelist[i];


					#region 
					
					switch(xmlelem.GetAttribute("editmode"))
					{
						case "0":
							// Editmode 0 only re-sorts: sortno is checked by SqlNumber and spliced
							// into the text, and the row is found by seqno.
							ExecNonQuery(command,"update acmtelli set sortno="
								+SqlNumber(xmlelem.GetAttribute("sortno")) 
								+" where seqno=@seqno",
								new SqlParameter("@seqno",xmlelem.GetAttribute("seqno")));
							break;
						case "1":
							// fcost is spliced in as a checked number while the other columns are
							// parameters. The new row takes the header's number, not any acmtellno
							// on the item.
							ExecNonQuery(command,"insert acmtelli (acmtellno,osortno,sortno,busino,cmno,finishtime,duetime,orefno,oseqno,remark,result,fcost)"
								+  "values (@acmtellno,@osortno,@sortno,@busino,@cmno,@finishtime,@duetime,@orefno,@oseqno,@remark,@result,"
								+ SqlNumber(xmlelem.GetAttribute("fcost"))+")",
								new SqlParameter("@acmtellno",Acmtellno),
								new SqlParameter("@osortno",xmlelem.GetAttribute("osortno")),
								new SqlParameter("@sortno",xmlelem.GetAttribute("sortno")),
								new SqlParameter("@busino",xmlelem.GetAttribute("busino")),
								new SqlParameter("@cmno",xmlelem.GetAttribute("cmno")),
								new SqlParameter("@finishtime",TypeCheck.SubString(xmlelem.GetAttribute("finishtime"),0,10)),
								new SqlParameter("@duetime",TypeCheck.SubString(xmlelem.GetAttribute("duetime"),0,10)),
								new SqlParameter("@orefno",xmlelem.GetAttribute("orefno")),
								new SqlParameter("@oseqno",xmlelem.GetAttribute("oseqno")),
								new SqlParameter("@remark",xmlelem.GetAttribute("remark")),
								new SqlParameter("@result",xmlelem.GetAttribute("result")));

							xmlelem= (XmlElement)nodelist[i];
							// Recounting after the insert catches an oseqno now held twice. One
							// existing row plus this one gives 2, so the whole save rolls back
							// with "20".
							int outcount=Convert.ToInt32(ExecScalar(command,"select count(*) from acmtelli where oseqno=@oseqno",
								new SqlParameter("@oseqno",xmlelem.GetAttribute("oseqno"))));
							if (outcount>1)
							{
								returnValue="20";  //产生错误,没有提示
								goto errLine; 
							}
							break;
						case "2":
							// sortno and osortno are spliced in after SqlNumber, while fcost here
							// goes as a string parameter.
							ExecNonQuery(command,"update acmtelli set sortno="
								+SqlNumber(xmlelem.GetAttribute("sortno"))  
								+ ", osortno="+SqlNumber(xmlelem.GetAttribute("osortno"))  
								+ ",busino=@busino,cmno=@cmno,duetime=@duetime,finishtime=@finishtime,remark=@remark"
								+ ",oseqno=@oseqno,orefno=@orefno,result=@result,fcost=@fcost where seqno=@seqno",
								new SqlParameter("@busino",xmlelem.GetAttribute("busino")),
								new SqlParameter("@cmno",xmlelem.GetAttribute("cmno")),
								new SqlParameter("@duetime",TypeCheck.SubString(xmlelem.GetAttribute("duetime"),0,10)),
								new SqlParameter("@finishtime",TypeCheck.SubString(xmlelem.GetAttribute("finishtime"),0,10)),
								new SqlParameter("@remark",xmlelem.GetAttribute("remark")),
								new SqlParameter("@oseqno",xmlelem.GetAttribute("oseqno")),
								new SqlParameter("@orefno",xmlelem.GetAttribute("orefno")),
								new SqlParameter("@result",xmlelem.GetAttribute("result")),
								new SqlParameter("@fcost",xmlelem.GetAttribute("fcost")),
								new SqlParameter("@seqno",xmlelem.GetAttribute("seqno")));
							break;
						case "3":
							ExecNonQuery(command,"delete acmtelli where seqno=@seqno",
								new SqlParameter("@seqno",xmlelem.GetAttribute("seqno")));
							break;
					}
					#endregion
				}
				
				
			
				#region  生成异动通知信息
				switch (editmode)
				{
					case "1":
						//直接保存
							if (!flowstart)
						{
							// Without a flow the record is confirmed now: dook is set and
							// FlowConfirm marks the linked acmaffairi rows finished. A non-empty
							// result is its "er:" message and rolls everything back.
							ExecNonQuery(command,"update acmtellh set dook=1 where acmtellno=@acmtellno",
								new SqlParameter("@acmtellno",Acmtellno));    //确认

							returnValue = FlowConfirm(Acmtellno,1 ,command);
							if (returnValue!="") goto errLine;
						}
						else  
						{
							// With a flow, any alert row for this record is replaced by one whose
							// dotype is the next step from GetNextFlow. The ""+ turns a null from
							// GetNextFlow or ERPConfig into an empty string.
							ExecNonQuery(command,"delete asyalert where funcno='CM_CM_TELL' and refno=@acmtellno;"
								+ "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values("
								+ "@acmtellno,N'CM_CM_TELL',N'acmtellno',@dotype,@createby,@createby,@remark)",
								new SqlParameter("@acmtellno",Acmtellno),
								new SqlParameter("@dotype",""+objvasyAlert.GetNextFlow(command ,Funcno,"m")),
								new SqlParameter("@createby",xmlrecord.GetAttribute("createby")),
								new SqlParameter("@remark",""+ERPConfig.GetString("addno")));   
						}
						break;
					case "2":
						//如果修改
						//直接保存
						if (!flowstart)
						{
							ExecNonQuery(command,"update acmtellh set dook=1 where acmtellno=@acmtellno",
								new SqlParameter("@acmtellno",Acmtellno));    //确认
							returnValue = FlowConfirm(Acmtellno,1,command);
							if (returnValue!="") goto errLine;
						}
						else 
						{
							// On edit, the existing alert row gets the next step and a remark made
							// of the editor plus the modifyno text. If no alert row exists, the
							// update changes nothing and the save still commits.
							ExecNonQuery(command,"update asyalert set dotype=@dotype,remark=@remark where funcno=N'CM_CM_TELL' and refno=@acmtellno",
								new SqlParameter("@dotype",""+objvasyAlert.GetNextFlow(command ,Funcno,"m")),
								new SqlParameter("@remark",xmlrecord.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")),
								new SqlParameter("@acmtellno",Acmtellno));  
						}
						break;
				}
				#endregion


				SqlHelper.SqlCommit(command);  
				return "ok:" + Acmtellno;


				errLine:
				SqlHelper.SqlRollback(command);   
				return returnValue; 
			}
			catch(Exception exp)
			{ 
				SqlHelper.SqlRollback(command);
				return exp.Message;
			}
		}


		

		/// <summary>
		/// Sets finished on each acmaffairi row whose seqno equals the oseqno of one of this
		/// record's items. doType 1 sets it to 1 and copies that item's finishtime into findate;
		/// any other value sets 0 and leaves findate. It neither commits nor rolls back, and it
		/// returns "" on success or "er:" plus the message on failure.
		/// </summary>
		public static string FlowConfirm(String Acmtellno,byte doType,SqlCommand command)
		{
			try
			{
				if (doType == 1)
				{
					ExecNonQuery(command,"update acmaffairi set finished=1,findate=f.finishtime from (select orefno,oseqno,osortno,finishtime from acmtelli where acmtellno=@acmtellno) f where f.oseqno=acmaffairi.seqno",
						new SqlParameter("@acmtellno",Acmtellno ?? "")); 
					
					
				}
				else
				{
					ExecNonQuery(command,"update acmaffairi set finished=0 from (select orefno,oseqno,osortno,finishtime from acmtelli where acmtellno=@acmtellno) f where f.oseqno=acmaffairi.seqno",
						new SqlParameter("@acmtellno",Acmtellno ?? "")); 
							
				}
				

			}
			catch (Exception exp)
			{ 
				return  "er:"+exp.Message ;
			}
			return "";
		}

	}
}
