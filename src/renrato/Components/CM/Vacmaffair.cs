/*
 * Builds, reads, undoes and derives the business-affair documents stored as a header row in
 * acmaffairh with line rows in acmaffairi, all through SQL text assembled from strings. GetItem
 * and SaveItem exchange the document with the caller as rowset XML, in which the header is the
 * first z:row and its lines are z:row elements nested inside it. ToAffair, ToPU and ToPD each read
 * rows from the stored procedure AcmcmBom_sp, group them, and save each group as a new document:
 * ToAffair through SaveItem, the other two through VApupur and VApdprod. ToBAT instead copies rows
 * from the acmcmbomtobat_v view straight into apdreqmath and apdreqmati with INSERT ... SELECT
 * statements. Undo removes the affair, apupur and apdprod rows that point back to a given number.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.BS;
using renrato.Components.SY;
using renrato.Components.PU;
using renrato.Components.PD;

namespace renrato.Components.CM
{

	public class Vacmaffair
	{
		#region AcmcsoSPU账目

		/// <summary>
		/// Deletes every affair, apupur and apdprod header and line row that refers to Danno
		/// through orefno or tranfrom, in a single batch on one transactional command. Returns "ok"
		/// after commit, or "error" after rollback if any statement throws.
		/// </summary>
		public static string Undo(string Danno,string DBStr)
		{
			SqlCommand cmd=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				// A null number becomes the empty string, and single quotes are doubled so the
				// value stays inside the SQL string literals below.
				Danno = (Danno ?? "").Replace("'", "''");
				string strSql;
				strSql = "delete acmaffairh where orefno='" + Danno + "'"
					+";delete acmaffairi where orefno='" + Danno + "'"; 

				strSql = strSql
					+"delete apupurh where tranfrom='" + Danno + "'"
					+";delete apupuri where orefno='" + Danno + "'"; 

				strSql = strSql
					+"delete apdprodh where tranfrom='" + Danno + "'"
					+";delete apdprodi where orefno='" + Danno + "'"; 
                

				cmd.CommandText=strSql;;
				cmd.ExecuteNonQuery();				

				// All six deletes commit together or are rolled back together.
				SqlHelper.SqlCommit(cmd);			
				return "ok";
			}
			catch
			{
				SqlHelper.SqlRollback(cmd);
				return "error";
			}
		}

		/// <summary>
		/// Reads one document by its danno as XML: the header joined to asyuser for the display
		/// name of doby, and its lines joined to the case and business tables for their names.
		/// Returns "error" on any exception, including a failed query.
		/// </summary>
		public static string GetItem(string Danno, string DBStr)
		{
			try
			{
				Danno = (Danno ?? "").Replace("'", "''");
				DataSet dsH=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,
					"select a.*,b.lname as dobyname from acmaffairh a left outer join asyuser b on  a.doby=b.userno where danno='"+Danno+"'");
				// sortno is converted to int in the ORDER BY, so lines come back as 1, 2, 10
				// rather than in text order 1, 10, 2.
				DataSet dsI=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,
       "select a.*,b.cmname,c.businame from acmaffairi a left outer join acmbacase b on a.cmno=b.cmno left outer join acmbabusie c on c.busino=a.busino where danno='"+Danno+"' order by CONVERT(int, sortno)");

				// ConvertXml.AddChildNodes combines the header and line datasets into one document
				// before both datasets are disposed.
				XmlDocument dom=ConvertXml.AddChildNodes(dsH,dsI);
				dsH.Dispose();
				dsI.Dispose();
				return dom.InnerXml;
			}
			catch 
			{
				return "error";
			}
		}

		/// <summary>
		/// Turns an attribute value into a number for SQL, parsed and printed with the invariant
		/// culture, so a decimal point is always '.': "2.50" yields "2.50" and "1e2" yields "100".
		/// An empty, null or non-numeric value throws, and so does "1,000", because
		/// NumberStyles.Float does not allow thousands separators.
		/// </summary>
		private static string NumberLiteral(string value)
		{
			return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Saves a whole document from rowset XML in one transaction. The header's editmode picks
		/// insert ("1"), update ("2") or delete ("3"), and each nested line row carries its own
		/// editmode. Returns "ok" followed by the document number on success. On failure it rolls
		/// back and returns the exception message, which callers tell apart by the missing "ok"
		/// prefix.
		/// </summary>
		public static string SaveItem(string domXmlStr,string DBStr)
		{
			string strSql="";
			string Danno="";
      
			AsyAlert asyAlert;
			bool noFlow = false;
			string editmode="";


			System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
			dom.XmlResolver = null;
			dom.LoadXml(domXmlStr.ToString());
			// Doubles single quotes in every attribute of the document before any value is
			// concatenated into SQL. Values used below are therefore already escaped and must not
			// be escaped again.
			foreach (System.Xml.XmlNode attr in dom.SelectNodes("//@*"))
				attr.Value = attr.Value.Replace("'","''");
			System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(dom.NameTable);
			nsmgr.AddNamespace("z", "#RowsetSchema");

			// The first z:row found in document order is the header, and lines are z:row elements
			// below it. A document with no z:row leaves root null, and the GetAttribute call below
			// then throws before the try block starts.
			System.Xml.XmlElement root = (System.Xml.XmlElement)dom.SelectSingleNode("//z:row",nsmgr);
			SqlCommand cmd=SqlHelper.GetTranCommand1(DBStr);
//	操作-----------------------------------------------------------------------------
			try
			{
				asyAlert=new AsyAlert();
				asyAlert.setDBStr=DBStr;

				DateTime NowDate=System.DateTime.Today;
				VasySeqNo vs=new VasySeqNo();
				vs.setDBStr=DBStr;

				//表头
				//new 
				if(root.GetAttribute("danno")=="") Danno=vs.NextSeqno("AFFAIR",NowDate,cmd);
				else Danno=root.GetAttribute("danno");

				editmode=root.GetAttribute("editmode");
				// For edits and deletes, the flow check runs against the existing header before
				// anything changes. For new documents it runs after the insert in the switch
				// instead.
				if(editmode!="1")  noFlow=!DataTools.IsNoByFlow("CM_CM_AFFAIR",DBStr,"danno='"+Danno+"'","acmaffairh",cmd);

				// editmode values outside "1", "2" and "3" change no header row but still fall
				// through to the line processing below.
				switch(root.GetAttribute("editmode"))
				{
					case "1"://new
						strSql="insert acmaffairh(danno,dodt,doby,remark,"
							+"orefno,createby,lasteditby) " 
							+"values('"+Danno+"','"
							+TypeCheck.SubString(root.GetAttribute("dodt"),0,10)+"', N'"
							+root.GetAttribute("doby")+"', N'"	
							+root.GetAttribute("remark")+"',N'"	
							+root.GetAttribute("orefno")+"','"	
							+root.GetAttribute("createby")+"','"	
							+root.GetAttribute("createby")+"')";
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						// Runs after the insert on the same command, so the check can see the
						// header row just written inside the open transaction.
						noFlow=!DataTools.IsNoByFlow("CM_CM_AFFAIR",DBStr,"danno='"+Danno+"'","acmaffairh",cmd);

						break;

					case "2"://update
						strSql= "update acmaffairh set danno='"+root.GetAttribute("danno")+"',"
							+"dodt='"+TypeCheck.SubString(root.GetAttribute("dodt"),0,10)+"',"
							+"doby='"+root.GetAttribute("doby")+"',"
							+"lasteditby='"+root.GetAttribute("lasteditby")+"',"
							+"remark=N'"+root.GetAttribute("remark")+"',"
							+"lasteditdt=getdate()"
							+" where danno='"+Danno+"'";
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();

						break;

					// Delete mode removes the header, its lines and its acmaffairhist rows,
					// commits, runs the flow step and returns straight away. Any line rows in the
					// XML are ignored in this mode.
					case "3"://delete
						cmd.CommandText="delete acmaffairh where danno='"+Danno+"'";
						cmd.ExecuteNonQuery();

						cmd.CommandText="delete acmaffairi where Danno='"+Danno+"'";
						cmd.ExecuteNonQuery();

						cmd.CommandText="delete acmaffairhist where danno='"+Danno+"'";
						cmd.ExecuteNonQuery();

						// The commit comes before VasyDoFlow is created, so the flow step runs on
						// its own and not inside this transaction.
						SqlHelper.SqlCommit(cmd);

						VasyDoFlow dfDelete= new VasyDoFlow("CM_CM_AFFAIR",DBStr,"acmaffairh","danno",Danno,"m",editmode);
						dfDelete.DoWithFlow();

						return "ok"+Danno;
				}

				System.Xml.XmlNodeList nl;
				int i;
				System.Xml.XmlElement child; 

//表身
				nl = dom.SelectNodes("//z:row//z:row",nsmgr);
				for (i=0; i<nl.Count; i++)
				{ 
					child=(System.Xml.XmlElement)nl[i];

					switch(child.GetAttribute("editmode"))
					{
						case "1"://new
							strSql="insert acmaffairi(danno,cmno,busino,sortno,predate,remark,"
								+"orefno,oseqno,result,difflag,pcost,createby,lasteditby)"
								+"values('"+Danno+"',N'"
								+child.GetAttribute("cmno")+"',N'"	
								+child.GetAttribute("busino")+"',"
								+NumberLiteral(child.GetAttribute("sortno"))+",'"
								+TypeCheck.SubString(child.GetAttribute("predate"),0,10)+"',N'"
								+child.GetAttribute("remark")+"',N'"	
								+child.GetAttribute("orefno")+"',N'"
								+child.GetAttribute("oseqno")+"','"
								+child.GetAttribute("result")+"','"
								+child.GetAttribute("difflag")+"',"
								+NumberLiteral(child.GetAttribute("pcost"))+",'"
								+child.GetAttribute("createby")+"','"
								+child.GetAttribute("lasteditby")+"')";
							cmd.CommandText=strSql;
							cmd.ExecuteNonQuery();
							break;

						case "2"://update
							// Updates and deletes find a line by its seqno, not by danno, and an
							// update also writes the current document number back onto the line.
							strSql =  "update acmaffairi set danno='"+Danno+"',"
								+"cmno=N'"+child.GetAttribute("cmno")+"',"
								+"busino=N'"+child.GetAttribute("busino")+"',"
								+"sortno="+NumberLiteral(child.GetAttribute("sortno"))+","
								+"predate='"+TypeCheck.SubString(child.GetAttribute("predate"),0,10)+"',"
								+"remark=N'"+child.GetAttribute("remark")+"',"
								+"result=N'"+child.GetAttribute("result")+"',"
								+"difflag=N'"+child.GetAttribute("difflag")+"',"
								+"pcost="+NumberLiteral(child.GetAttribute("pcost"))+","
								+"lasteditby=N'"+child.GetAttribute("lasteditby")+"'"
								+" where seqno='"+child.GetAttribute("seqno")+"'";
							cmd.CommandText=strSql;
							cmd.ExecuteNonQuery();
							break;

						case "3"://delete
							cmd.CommandText="delete acmaffairi where seqno='"+child.GetAttribute("seqno")+"'";
							cmd.ExecuteNonQuery();

							break;
					}
				}

				// When the flow check returned false (noFlow false), the header is marked dook=1
				// inside the same transaction as the rest of the save.
				if(!noFlow)
				{
					cmd.CommandText="update acmaffairh set dook=1 where danno='"+Danno+"'";
					cmd.ExecuteNonQuery();
				}
				SqlHelper.SqlCommit(cmd);	

				// The flow step runs only after a successful commit, for insert and update alike,
				// with the editmode taken from the header.
				VasyDoFlow df= new VasyDoFlow("CM_CM_AFFAIR",DBStr,"acmaffairh","danno",Danno,"m",editmode);
				df.DoWithFlow();
			
				return "ok"+Danno;
			}
			catch(Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return e.Message;
			}
		}

    /// <summary>
    /// Creates one affair document per distinct pers_no among the rows that AcmcmBom_sp returns in
    /// mode "1", saving each through SaveItem. Returns the empty string on success, or a numeric
    /// error code string from the catch block.
    /// </summary>
    public static string ToAffair(string danno, string cmno, string DBStr)
    {
      System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domT = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domC = new System.Xml.XmlDocument();

      System.Xml.XmlElement root;
      System.Xml.XmlElement rowT;
      System.Xml.XmlElement root1;
      System.Xml.XmlElement ele1;

      System.Xml.XmlNodeList nl, nl1;
      string strWhere;
      int i;

      DateTime NowDate = System.DateTime.Today;

      SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
//操作------------------------------------------

      try
      {
        //明细
        System.Xml.XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);
        root = (System.Xml.XmlElement)dom.SelectSingleNode("//SEARCH");

        // The stored procedure receives danno, cmno and mode "1", and its rows become the source
        // document dom, which the grouping loop reads and marks.
        DataSet ds = SqlHelper.ExecuteDataset(DBStr, "AcmcmBom_sp", danno, cmno, "1");
        dom = ConvertXml.ConvertXmlDocument(ds);

        nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);

        //表头
        ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from acmaffairh where danno='aaaafgjdfjdfjasg'");
        // domT is a rowset document shaped like acmaffairh, and each new affair is built in a
        // fresh clone of it.
        domT = ConvertXml.ConvertXmlDocument(ds);


        rowT = (System.Xml.XmlElement)domT.SelectSingleNode("//xml");

        nl = dom.SelectNodes("//rs:data/z:row", nsmgr);

        System.Xml.XmlNamespaceManager nsmgr1 = ConvertXml.getNamespaceManager_rsz(domC.NameTable);

        // Each pass takes the first remaining row as the group's header, gathers all rows with the
        // same pers_no and chkd='1' as its lines, and sets chkd to "2" on those source rows. The
        // reselection at the end of the loop then skips them. Every pass after the first marks at
        // least the row it began with, so the row count shrinks each time.
        while (nl.Count > 0)
        {
          //移除明细数据 domC
          domC = (System.Xml.XmlDocument)domT.Clone();
          root1 = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data", nsmgr);
          root = (System.Xml.XmlElement)nl[0];
          // A shallow clone keeps the attributes but none of the children, and it becomes the only
          // header z:row in the cloned rs:data.
          rowT = (System.Xml.XmlElement)root.CloneNode(false);
          System.Xml.XmlNode importNode = domC.ImportNode(rowT, true);
          root1.AppendChild(importNode);

          strWhere = "";
          rowT = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data/z:row", nsmgr);
          // Rows are grouped on pers_no. For example, three checked rows with pers_no A, B and A
          // produce two documents: one with two lines and one with one line.
          strWhere = "@pers_no='" + root.GetAttribute("pers_no") + "'";


          if (strWhere == "") strWhere = "@chkd='1'";
          else strWhere = strWhere + " and @chkd='1'";


          nsmgr = ConvertXml.getNamespaceManager_rsz(domC.NameTable);
          strWhere = "//rs:data/z:row[" + strWhere + "]";
          nl1 = dom.SelectNodes(strWhere, nsmgr);

          for (i = 0; i < nl1.Count; i++)
          {
            root1 = (System.Xml.XmlElement)nl1[i];
            ele1 = (System.Xml.XmlElement)root1.CloneNode(false);

            // Line numbers restart at 1 for each group, and remark is cleared. SaveItem later
            // passes sortno through NumberLiteral.
            ele1.SetAttribute("sortno", Convert.ToString(i + 1));
            ele1.SetAttribute("remark", "");

            root1.SetAttribute("chkd", "2");

            ele1.SetAttribute("orefno", ele1.GetAttribute("danno"));
            ele1.SetAttribute("oseqno", ele1.GetAttribute("oseqno"));
            
            // Lines are appended as children of the header row, which is the nested z:row layout
            // that SaveItem reads as line rows.
            importNode = domC.ImportNode(ele1, true);
            rowT.AppendChild(importNode);
          }

          // The header keeps the source number in orefno and gets an empty danno, so SaveItem
          // draws a new number. The date is written in the current culture's short date format.
          rowT.SetAttribute("orefno", rowT.GetAttribute("danno"));
          rowT.SetAttribute("danno", "");
          rowT.SetAttribute("dodt", NowDate.ToShortDateString());
          rowT.SetAttribute("doby", rowT.GetAttribute("pers_no"));
          rowT.SetAttribute("remark", "");


          // A reply without the "ok" prefix becomes an exception, which ends the loop and goes to
          // the error-code mapping in the catch block.
          string saved = SaveItem(domC.InnerXml, DBStr);
          if (!saved.StartsWith("ok")) throw new Exception(saved);

          nl = dom.SelectNodes("//rs:data/z:row[@chkd='1']", nsmgr);
        }

        // After all groups are saved, the flow step runs once for the source document number, with
        // editmode "1".
        VasyDoFlow df = new VasyDoFlow("CM_CM_AFFAIR", DBStr, "acmaffairh", "danno", danno, "m", "1");
        df.DoWithFlow();
        cmd.Connection.Close();
        return "";
      }
      catch (Exception e)
      {
        SqlHelper.SqlRollback(cmd);
        // Maps the exception message to a code. The default is "10"; "datetime" gives "20",
        // "column name" gives "30" and "float" gives "40". The search starts at index 5, and later
        // checks override earlier ones, so a message that contains both "datetime" and "float"
        // returns "40".
        string errorText = "10";
        if (e.Message.IndexOf("datetime", 5) > 0) errorText = "20";
        if (e.Message.IndexOf("column name", 5) > 0) errorText = "30";
        if (e.Message.IndexOf("float", 5) > 0) errorText = "40";
        return errorText;
      }

    }

    /// <summary>
    /// Builds apupur documents from the rows of AcmcmBom_sp in mode "2", one for each distinct
    /// curcode, userno and vendno combination, and saves each through VApupur.SaveItem. Returns the
    /// empty string, or a numeric error code as in ToAffair.
    /// </summary>
    public static string ToPU(string danno, string cmno, string DBStr)
    {
      System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domT = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domC = new System.Xml.XmlDocument();

      System.Xml.XmlElement root;
      System.Xml.XmlElement rowT;
      System.Xml.XmlElement root1;
      System.Xml.XmlElement ele1;

      System.Xml.XmlNodeList nl, nl1;
      string strWhere;
      int i;

      DateTime NowDate = System.DateTime.Today;

      SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
//操作------------------------------------------

      try
      {
        //明细
        System.Xml.XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);
        root = (System.Xml.XmlElement)dom.SelectSingleNode("//SEARCH");

        // Mode "2" selects the rows for this conversion, and the header template comes from
        // apupurh.
        DataSet ds = SqlHelper.ExecuteDataset(DBStr, "AcmcmBom_sp", danno, cmno, "2");
				dom = ConvertXml.ConvertXmlDocument(ds);

        nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);

        //表头
        ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from apupurh where puno='aaaafgjdfjdfjasg'");
        domT = ConvertXml.ConvertXmlDocument(ds);


        rowT = (System.Xml.XmlElement)domT.SelectSingleNode("//xml");

        nl = dom.SelectNodes("//rs:data/z:row", nsmgr);

        System.Xml.XmlNamespaceManager nsmgr1 = ConvertXml.getNamespaceManager_rsz(domC.NameTable);

        while (nl.Count > 0)
        {
          //移除明细数据 domC
          domC = (System.Xml.XmlDocument)domT.Clone();
          root1 = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data", nsmgr);
          root = (System.Xml.XmlElement)nl[0];
          rowT = (System.Xml.XmlElement)root.CloneNode(false);
          System.Xml.XmlNode importNode = domC.ImportNode(rowT, true);
          root1.AppendChild(importNode);


          strWhere = "";

          rowT = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data/z:row", nsmgr);

          // The group key has three parts, and all of them must match, along with chkd='1', for a
          // row to join the group.
          strWhere = "@curcode='" + root.GetAttribute("curcode") + "'";
          strWhere = strWhere + " and @userno='" + root.GetAttribute("userno") + "'";
          strWhere = strWhere + " and @vendno='" + root.GetAttribute("vendno") + "'";

          if (strWhere == "") strWhere = "@chkd='1'";
          else strWhere = strWhere + " and @chkd='1'";

          nsmgr = ConvertXml.getNamespaceManager_rsz(domC.NameTable);
          strWhere = "//rs:data/z:row[" + strWhere + "]";
          nl1 = dom.SelectNodes(strWhere, nsmgr);

          double psum = 0.0;
          // dayDate starts at 1900-01-01 and rises to the latest end date among the group's lines.
          DateTime dayDate = new DateTime(1900, 1, 1);

          for (i = 0; i < nl1.Count; i++)
          {
            root1 = (System.Xml.XmlElement)nl1[i];
            ele1 = (System.Xml.XmlElement)root1.CloneNode(false);

            ele1.SetAttribute("sortno", Convert.ToString(i + 1));

            ele1.SetAttribute("remark", "");

            root1.SetAttribute("chkd", "2");

            ele1.SetAttribute("orefno", ele1.GetAttribute("danno"));
            // oseqno takes the source row's seqno, and orefno takes its danno, so each line points
            // back to the row it came from.
            ele1.SetAttribute("oseqno", ele1.GetAttribute("seqno"));
            ele1.SetAttribute("duedate", ele1.GetAttribute("duedate"));

            // psum adds up the line amounts, for example 10.5 + 4.5 = 15. The header's psum, ptot,
            // osum and otot all receive this total, with both tax fields set to 0.
            psum += TypeCheck.ToDouble(ele1.GetAttribute("psum"));

            importNode = domC.ImportNode(ele1, true);
            rowT.AppendChild(importNode);

            // A line's end date is yydt plus dayqty minus one day, so a line that starts on day D
            // with dayqty 3 ends on D+2, and one with dayqty 1 ends on D. A yydt or dayqty that
            // fails to convert throws and stops the whole conversion.
            if (Convert.ToDateTime(ele1.GetAttribute("yydt")).AddDays(Convert.ToInt32(ele1.GetAttribute("dayqty")) - 1) > dayDate)
              dayDate = Convert.ToDateTime(ele1.GetAttribute("yydt")).AddDays(Convert.ToInt32(ele1.GetAttribute("dayqty")) - 1);
          }

          rowT.SetAttribute("tranfrom", rowT.GetAttribute("danno"));
          rowT.SetAttribute("puno", "");
          rowT.SetAttribute("dodt", NowDate.ToShortDateString());
          // The header due date is the latest line end date, and both it and dodt are formatted
          // with the current culture's short date format.
          rowT.SetAttribute("duedt", dayDate.ToShortDateString());
          rowT.SetAttribute("doby", rowT.GetAttribute("userno"));
          rowT.SetAttribute("curcode", rowT.GetAttribute("curcode"));
          // The header's excrate field is filled from the source row's exrate attribute.
          rowT.SetAttribute("excrate", rowT.GetAttribute("exrate"));
          rowT.SetAttribute("vendno", rowT.GetAttribute("vendno"));
          rowT.SetAttribute("psum", psum.ToString());
          rowT.SetAttribute("ptax", "0");
          rowT.SetAttribute("ptot", psum.ToString());
          rowT.SetAttribute("osum", psum.ToString());
          rowT.SetAttribute("otax", "0");
          rowT.SetAttribute("otot", psum.ToString());
          rowT.SetAttribute("pufrom", "1");
          rowT.SetAttribute("remarks", "");
          // VApupur.SaveItem receives the XmlDocument itself, not its XML text as SaveItem does
          // here.
          string saved = VApupur.SaveItem(domC, DBStr);
          if (!saved.StartsWith("ok")) throw new Exception(saved);

          nl = dom.SelectNodes("//rs:data/z:row[@chkd='1']", nsmgr);
        }
        cmd.Connection.Close();
        return "";
      }
      catch (Exception e)
      {
        SqlHelper.SqlRollback(cmd);
        string errorText = "10";
        if (e.Message.IndexOf("datetime", 5) > 0) errorText = "20";
        if (e.Message.IndexOf("column name", 5) > 0) errorText = "30";
        if (e.Message.IndexOf("float", 5) > 0) errorText = "40";
        return errorText;
      }

    }


    /// <summary>
    /// Builds apdprod documents from the rows of AcmcmBom_sp in mode "3", grouped on curcode,
    /// userno and vendno, and saves each through VApdprod.SaveItem. Returns the empty string, or a
    /// numeric error code as in ToAffair.
    /// </summary>
    public static string ToPD(string danno, string cmno, string DBStr)
    {
      System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domT = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domC = new System.Xml.XmlDocument();

      System.Xml.XmlElement root;
      System.Xml.XmlElement rowT;
      System.Xml.XmlElement root1;
      System.Xml.XmlElement ele1;

      System.Xml.XmlNodeList nl, nl1;
      string strWhere;
      int i;

      DateTime NowDate = System.DateTime.Today;

      SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
//操作------------------------------------------

      try
      {
        //明细
        System.Xml.XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);
        root = (System.Xml.XmlElement)dom.SelectSingleNode("//SEARCH");

        DataSet ds = SqlHelper.ExecuteDataset(DBStr, "AcmcmBom_sp", danno, cmno, "3");
				dom = ConvertXml.ConvertXmlDocument(ds);

        nsmgr = ConvertXml.getNamespaceManager_rsz(dom.NameTable);

        //表头
        ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from apdprodh where pdno='aaaafgjdfjdfjasg'");
        domT = ConvertXml.ConvertXmlDocument(ds);

        rowT = (System.Xml.XmlElement)domT.SelectSingleNode("//xml");

        nl = dom.SelectNodes("//rs:data/z:row", nsmgr);

        System.Xml.XmlNamespaceManager nsmgr1 = ConvertXml.getNamespaceManager_rsz(domC.NameTable);

        while (nl.Count > 0)
        {
          //移除明细数据 domC
          domC = (System.Xml.XmlDocument)domT.Clone();
          root1 = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data", nsmgr);
          root = (System.Xml.XmlElement)nl[0];
          rowT = (System.Xml.XmlElement)root.CloneNode(false);
          System.Xml.XmlNode importNode = domC.ImportNode(rowT, true);
          root1.AppendChild(importNode);


          strWhere = "";

          rowT = (System.Xml.XmlElement)domC.SelectSingleNode("//rs:data/z:row", nsmgr);

          // The key values are trimmed before they go into the XPath filter, but the filter
          // compares them with the rows' attribute values exactly as stored.
          strWhere = "@curcode='" + root.GetAttribute("curcode").Trim() + "'";
          strWhere = strWhere + " and @userno='" + root.GetAttribute("userno").Trim() + "'";
          strWhere = strWhere + " and @vendno='" + root.GetAttribute("vendno").Trim() + "'";
          if (strWhere == "") strWhere = "@chkd='1'";
          else strWhere = strWhere + " and @chkd='1'";


          nsmgr = ConvertXml.getNamespaceManager_rsz(domC.NameTable);
          strWhere = "//rs:data/z:row[" + strWhere + "]";
          nl1 = dom.SelectNodes(strWhere, nsmgr);

          double psum = 0.0;

          for (i = 0; i < nl1.Count; i++)
          {
            root1 = (System.Xml.XmlElement)nl1[i];
            ele1 = (System.Xml.XmlElement)root1.CloneNode(false);


            ele1.SetAttribute("sortno", Convert.ToString(i + 1));
            ele1.SetAttribute("remark", "");

            root1.SetAttribute("chkd", "2");

            ele1.SetAttribute("orefno", ele1.GetAttribute("danno"));
            ele1.SetAttribute("oseqno", ele1.GetAttribute("seqno"));
            // sdate is cut to its first 10 characters, which drops any time part after the date
            // text.
            ele1.SetAttribute("sdate", TypeCheck.SubString(ele1.GetAttribute("sdate"), 0, 10));

            importNode = domC.ImportNode(ele1, true);
            psum += TypeCheck.ToDouble(ele1.GetAttribute("psum"));
            rowT.AppendChild(importNode);
          }


          rowT.SetAttribute("tranfrom", rowT.GetAttribute("danno"));
          rowT.SetAttribute("pdno", "");
          rowT.SetAttribute("dodt", NowDate.ToShortDateString());
          rowT.SetAttribute("doby", rowT.GetAttribute("userno"));
          rowT.SetAttribute("curcode", rowT.GetAttribute("curcode"));
          rowT.SetAttribute("excrate", rowT.GetAttribute("exrate"));
          rowT.SetAttribute("vendno", rowT.GetAttribute("vendno"));
          rowT.SetAttribute("psum", psum.ToString());
          rowT.SetAttribute("ptax", "0");
          rowT.SetAttribute("ptot", psum.ToString());
          rowT.SetAttribute("osum", psum.ToString());
          rowT.SetAttribute("otax", "0");
          rowT.SetAttribute("otot", psum.ToString());
          // Unlike ToPU, the header sets otaxchg to "1" and has no due date or pufrom.
          rowT.SetAttribute("otaxchg", "1");
          rowT.SetAttribute("remarks", "");

          // VApdprod.SaveItem takes the connection string first and the XML text second, the
          // reverse of the other save calls here.
          string saved = VApdprod.SaveItem(DBStr, domC.InnerXml);
          if (!saved.StartsWith("ok")) throw new Exception(saved);

          nl = dom.SelectNodes("//rs:data/z:row[@chkd='1']", nsmgr);
        }
        cmd.Connection.Close();
        return "";
      }
      catch (Exception e)
      {
        SqlHelper.SqlRollback(cmd);
        string errorText = "10";
        if (e.Message.IndexOf("datetime", 5) > 0) errorText = "20";
        if (e.Message.IndexOf("column name", 5) > 0) errorText = "30";
        if (e.Message.IndexOf("float", 5) > 0) errorText = "40";
        return errorText;
      }

    }

    /// <summary>
    /// Copies the rows of acmcmbomtobat_v for danno with dantype=0 into new apdreqmath headers and
    /// apdreqmati lines, numbering each header from the reqmat_no sequence for pDate. pstyle "0"
    /// makes one header with reqtype "0". Any other pstyle makes up to two headers: reqtype "2" for
    /// routetype '$' or '#', and reqtype "1" for an empty routetype. Returns the empty string, or a
    /// numeric error code as in ToAffair.
    /// </summary>
    public static string ToBAT(string danno, string cmno,string pDate,string pstyle,
	    string DBStr)
    {
      System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domT = new System.Xml.XmlDocument();
      System.Xml.XmlDocument domC = new System.Xml.XmlDocument();

      string strSql;

      bool noFlow = false;

      string reqtype="0"; 			

      SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
//操作------------------------------------------

      try
      {
        // danno and the date text are quote-doubled because they go into SQL literals. The
        // original pDate is still the value converted for the sequence call.
        danno = (danno ?? "").Replace("'", "''");
        string dodt = (pDate ?? "").Replace("'", "''");

        VasySeqNo sn=new VasySeqNo();
        sn.setDBStr=DBStr;


        if (pstyle == "0")
        {
          // The link key is the view's seqno wrapped in braces, the same form the inserts below
          // write to oseqno and odreqseqno. The three EXISTS tests are separate here, so each can
          // be met by a different view row.
          cmd.CommandText="if exists (select *  from  acmcmbomtobat_v where not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') and  dantype=0 and danno='"+danno+"')"+
            "and exists (select *  from  acmcmbomtobat_v where not exists(select * from apdprodi where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') and  dantype=0 and danno='"+danno+"')"+
            "and exists (select *  from  acmcmbomtobat_v where not exists(select * from apupuri where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') and  dantype=0 and danno='"+danno+"')"+
            "select 'true' else select 'false'";
          if (cmd.ExecuteScalar().ToString() == "true")
          {
            // The number is drawn only after the check returns "true", so no number is used when
            // there is nothing to copy.
            string nDate = sn.NextSeqno("reqmat_no", Convert.ToDateTime(pDate), cmd);

            // The header is written with an empty doby, dodt taken from the caller's date text,
            // and SYSTEMTRAN as creator and last editor.
            cmd.CommandText = "insert into apdreqmath (reqmat_no,doby,dodt,createby,lasteditby,reqtype) "
                          + "values (N'" + nDate + "'"
                          + ",N'',N'"+dodt+"'"
                          + ",'SYSTEMTRAN'"
                          + ",'SYSTEMTRAN'"
                          + ",N'" + reqtype + "')";

            cmd.ExecuteNonQuery();

            noFlow = !DataTools.IsNoByFlow("PD_ST_REQMAT", DBStr,
                      "reqmat_no='" + nDate + "'", "apdreqmath", cmd);

            // Only view rows whose key is not yet in apdreqmati are copied. duedt is yydt + dayqty
            // - 1, and sdate is yydt in style 121 cut to 10 characters, which keeps just the
            // yyyy-mm-dd part.
            cmd.CommandText = "insert apdreqmati (reqmat_no,partno,partdesc,ppartno,batno,reqqty,oprice,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,duedt,odno,oseqno,routetype,remark,createby,createdt,lasteditby,lasteditdt,puprice,tranfrom"
              + ",sdate,tranref,dayqty,persum,fysum,devsum,othsum,odreqseqno,ifapsset,sizes)"
              + "select '" + nDate + "'"
              + ",cpartno,partdesc,''"
              + ",partno"
              + ",qty,price,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,yydt+dayqty-1,danno"
              + ",'{'+convert(varchar(38),seqno)+'}',routetype,remark,createby,createdt,lasteditby"
              + ",getdate(),puprice,'acmcmdoi',Convert(varchar(10),yydt,121),''"
              + ",dayqty,persum,fysum,devsum,othsum,'{'+convert(varchar(38),seqno)+'}',ifapsset,sizes from "
              + " acmcmbomtobat_v where not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') and  dantype=0 and danno='" + danno + "'";
            cmd.ExecuteNonQuery();
          }
        }
        else
        {
          // In this branch one view row must be absent from apdreqmati, apdprodi and apupuri all
          // together, and it must have routetype '$' or '#'.
          cmd.CommandText="if exists (select *  from  acmcmbomtobat_v where (not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " +
            "and not exists(select * from apdprodi where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " +
            "and not exists(select * from apupuri where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}')) and  dantype=0 and (routetype='$' or routetype='#')" +
            " and danno='"+danno+"')"+
            "select 'true' else select 'false'";

          if (cmd.ExecuteScalar().ToString() == "true")
          {
            string nDate = sn.NextSeqno("reqmat_no", Convert.ToDateTime(pDate), cmd);

            // Rows routed '$' or '#' go under a header with reqtype '2'.
            cmd.CommandText = "insert into apdreqmath (reqmat_no,doby,dodt,createby,lasteditby,reqtype) "
                          + "values (N'" + nDate + "'"
                          + ",N'',N'"+dodt+"'"
                          + ",'SYSTEMTRAN'"
                          + ",'SYSTEMTRAN'"+",'2')";

            cmd.ExecuteNonQuery();

            noFlow = !DataTools.IsNoByFlow("PD_ST_REQMAT", DBStr,
                      "reqmat_no='" + nDate + "'", "apdreqmath", cmd);

            cmd.CommandText = "insert apdreqmati (reqmat_no,partno,partdesc,ppartno,batno,reqqty,oprice,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,duedt,odno,oseqno,routetype,remark,createby,createdt,lasteditby,lasteditdt,puprice,tranfrom"
              + ",sdate,tranref,dayqty,persum,fysum,devsum,othsum,odreqseqno,ifapsset,sizes)"
              + "select '" + nDate + "'"
              + ",cpartno,partdesc,''"
              + ",partno"
              + ",qty,price,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,yydt+dayqty-1,danno"
              + ",'{'+convert(varchar(38),seqno)+'}',routetype,remark,createby,createdt,lasteditby"
              + ",getdate(),puprice,'acmcmdoi',Convert(varchar(10),yydt,121),''"
              + ",dayqty,persum,fysum,devsum,othsum,'{'+convert(varchar(38),seqno)+'}',ifapsset,sizes from "
              + " acmcmbomtobat_v where not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " +
              "and (routetype='$' or routetype='#') and  dantype=0 and danno='" + danno + "'";
            cmd.ExecuteNonQuery();
          }          
          
          // A second, independent check handles rows with an empty routetype under their own
          // header, so a single call can create two headers.
          cmd.CommandText = "if exists (select *  from  acmcmbomtobat_v where (not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " +
            "and not exists(select * from apdprodi where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " +
            "and not exists(select * from apupuri where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}')) and  dantype=0 and routetype=''" +
            " and danno='" + danno + "')" +
            "select 'true' else select 'false'";
          if (cmd.ExecuteScalar().ToString() == "true")
          {
            string nDate = sn.NextSeqno("reqmat_no", Convert.ToDateTime(pDate), cmd);

            // Rows with an empty routetype go under a header with reqtype '1'.
            cmd.CommandText = "insert into apdreqmath (reqmat_no,doby,dodt,createby,lasteditby,reqtype) "
                          + "values (N'" + nDate + "'"
                          + ",N'',N'"+dodt+"'"
                          + ",'SYSTEMTRAN'"
                          + ",'SYSTEMTRAN'"+",'1')";

             cmd.ExecuteNonQuery();

            noFlow = !DataTools.IsNoByFlow("PD_ST_REQMAT", DBStr,
                      "reqmat_no='" + nDate + "'", "apdreqmath", cmd);

            cmd.CommandText = "insert apdreqmati (reqmat_no,partno,partdesc,ppartno,batno,reqqty,oprice,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,duedt,odno,oseqno,routetype,remark,createby,createdt,lasteditby,lasteditdt,puprice,tranfrom"
              + ",sdate,tranref,dayqty,persum,fysum,devsum,othsum,odreqseqno,ifapsset,sizes)"
              + "select '" + nDate + "'"
              + ",cpartno,partdesc,''"
              + ",partno"
              + ",qty,price,curcode,exrate,unit,unitrate"
              + ",shiptono,vendno,yydt+dayqty-1,danno"
              + ",'{'+convert(varchar(38),seqno)+'}',routetype,remark,createby,createdt,lasteditby"
              + ",getdate(),puprice,'acmcmdoi',Convert(varchar(10),yydt,121),''"
              + ",dayqty,persum,fysum,devsum,othsum,'{'+convert(varchar(38),seqno)+'}',ifapsset,sizes from "
              + " acmcmbomtobat_v where not exists(select * from apdreqmati where oseqno='{'+convert(varchar(38),acmcmbomtobat_v.seqno)+'}') " 
              + "and routetype='' and  dantype=0 and danno='" + danno + "'";
            cmd.ExecuteNonQuery();
          }


      }

        cmd.Connection.Close();
        return "";
      }
      catch (Exception e)
      {
        SqlHelper.SqlRollback(cmd);
        string errorText = "10";
        if (e.Message.IndexOf("datetime", 5) > 0) errorText = "20";
        if (e.Message.IndexOf("column name", 5) > 0) errorText = "30";
        if (e.Message.IndexOf("float", 5) > 0) errorText = "40";
        return errorText;
      }

    }
    #endregion
	}
}
