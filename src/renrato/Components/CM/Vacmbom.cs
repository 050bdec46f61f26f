/*
 * Reads and writes rows of the acmcmbom table for one oseqno. GetItem runs two queries, merges
 * their datasets with ConvertXml.AddChildNodes and returns the XML text. SaveItem takes a rowset
 * XML document whose outer z:row carries shared header values and whose nested z:row elements each
 * carry an editmode. It inserts, updates or deletes each nested row inside one transaction command
 * from SqlHelper. While it does so it renames keys behind a "~" marker, clears the marker, then
 * recomputes precost in acmcmdoh before committing.
 */
using System;
using System.Data;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;
using System.Xml;
using renrato.Components.common;

namespace renrato.Components.CM
{
	/// <summary>
	/// Holds only static methods and no fields, so each call works solely through the connection
	/// string passed in as DBStr.
	/// </summary>
	public class Vacmbom
	{
		/// <summary>
		/// Any exception from the queries or the XML merge is swallowed, and the literal string
		/// "error" is returned in place of XML, so callers must test for that value.
		/// </summary>
		public static string GetItem(string Oseqno,string DBStr)
		{
			try
			{
				// The first dataset holds one row per distinct oseqno/danno pair and serves as the
				// parent level of the merged XML.
				DataSet xDS = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select DISTINCT oseqno,danno from acmcmbom where oseqno=@oseqno",new SqlParameter("@oseqno",TypeCheck.ChkSeqno(Oseqno)));
				// CONVERT(int, sortno) orders the rows numerically, so "10" comes after "9". If a
				// sortno is not numeric, SQL Server raises an error, which lands in the catch and
				// returns "error".
				DataSet xDS1 = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select * from acmcmbom_V where oseqno=@oseqno order by CONVERT(int, sortno)",new SqlParameter("@oseqno",TypeCheck.ChkSeqno(Oseqno)));
				XmlDocument lXmlDoc = ConvertXml.AddChildNodes(xDS,xDS1);
				if (xDS != null)xDS.Dispose();
				if (xDS1 != null)xDS1.Dispose();
				return lXmlDoc.InnerXml;
			}
			catch
			{
				
				return "error";
			}

		}
		/// <summary>
		/// Returns "ok" followed by the header danno after a commit. On any failure inside the try
		/// it rolls back and returns the exception message instead. Exceptions from the lines
		/// before the try, including GetTranCommand1, reach the caller uncaught.
		/// </summary>
		public static string  SaveItem(XmlDocument lDom,string DBStr)
		{
            string strSql = "";
			string lDanno = "";
            string lpartno = "";
			int i;
            int ltemlen = 0;
            int lcount;
            string lbomkey = "";
            string lseqno = "";
            // The prefix z is bound to "#RowsetSchema" so that the XPath queries below can match
            // row elements in that namespace.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(lDom.NameTable);
            nsmgr.AddNamespace("z", "#RowsetSchema");
            // SelectSingleNode returns the first z:row in document order, which is the outer
            // header row. If there is none, lrow is null and the first GetAttribute call throws
            // inside the try, causing a rollback.
            XmlElement lrow = (XmlElement)(lDom.SelectSingleNode("//z:row", nsmgr));
            SqlCommand ltran = SqlHelper.GetTranCommand1(DBStr);
			try
			{

                // temlen is the width that every item sortno is zero-padded to. An empty or
                // non-numeric value makes Convert.ToInt16 throw and aborts the whole save.
                ltemlen = Convert.ToInt16(lrow.GetAttribute("temlen"));
                lseqno = TypeCheck.ChkSeqno(lrow.GetAttribute("oseqno"));
                lDanno = lrow.GetAttribute("danno");
                lbomkey = lrow.GetAttribute("lbomkey");
                lpartno = lrow.GetAttribute("partno").Trim();
                // Matches every z:row nested at any depth under another z:row. These are processed
                // in document order, and that order matters for the key renames below.
                XmlNodeList lNodeList = lDom.SelectNodes("//z:row//z:row", nsmgr);
                for (int n = 0; n < lNodeList.Count; n++)
				{
                    XmlElement lRow = (XmlElement)lNodeList[n];
                    string lsortno = lRow.GetAttribute("sortno").ToString();
                    // Left-pads with zeros up to temlen. With temlen 3, "7" becomes "007". A
                    // sortno already at or above temlen stays unchanged.
                    if (lsortno.Trim().Length < ltemlen)
                    {
                        lcount = lsortno.Trim().Length;
                        for (i = 0; i < ltemlen - lcount; i++)
                        {
                            lsortno = "0" + lsortno;
                        }
                    }
                    // lsortno now holds the full key, for example lbomkey "A01" plus "007" gives
                    // "A01-007". This is what goes into bomkey. The plain sortno column still gets
                    // the raw attribute.
                    lsortno = lbomkey + "-" + lsortno;
                    // The rename step runs for editmode "2" and any other non-empty value except
                    // "1" and "3". New rows have no stored key yet, and deleted rows are removed
                    // anyway.
                    if (lRow.GetAttribute("editmode") != "1" && lRow.GetAttribute("editmode") != "3" && lRow.GetAttribute("editmode") != "")
                    {
                        ltran.Parameters.Clear();
                        ltran.CommandText = "select bomkey from acmcmbom where seqno=@seqno";
                        ltran.Parameters.AddWithValue("@seqno", lRow.GetAttribute("seqno"));
                        // The reader shares ltran's connection, so it has to be closed before
                        // ltran executes any other statement.
                        SqlDataReader dtr = ltran.ExecuteReader();
                        // If the seqno has no stored row, nothing is re-keyed.
                        if (dtr.Read())
                        {
                            string lbomkey_old = dtr[0].ToString().Trim();
                            dtr.Close();
                            ltran.Parameters.Clear();
                            // This prefix rewrite applies to every row in the same document whose
                            // key starts with the row's old key, and that includes its
                            // descendants. With old key "A01-002" and new key "A01-005",
                            // "A01-002-001" becomes "~A01-005-001" until the "~" marker is removed
                            // after the loop. Only the first 150 characters
                            // after the old prefix are kept.
                            ltran.CommandText = "UPDATE acmcmbom set bomkey='~'+@bomkey+substring(bomkey," + (lbomkey_old.Length + 1) + ",150)" +
                                "  where left(bomkey," + lbomkey_old.Length + ")=@bomkey_old and danno=@danno";
                            ltran.Parameters.AddWithValue("@bomkey", lsortno);
                            ltran.Parameters.AddWithValue("@bomkey_old", lbomkey_old);
                            ltran.Parameters.AddWithValue("@danno", lDanno);
                            ltran.ExecuteNonQuery();
                        }
                        // Covers the path where Read found no row. On the other path the reader is
                        // already closed, and closing it again does nothing.
                        dtr.Close();
                    }
					// An editmode outside "1" to "3" matches no case, so only the rename above, if
					// any, is applied for that row.
					switch (lRow.GetAttribute("editmode"))
					{
							
						case "1": //新增模式



                                 strSql = "insert acmcmbom(danno,partno,partdesc,sizes,sortno,cpartno,usage,qty,shrate,unit,unitrate,curcode,exrate,routetype,batproddays,leaddays,puprice,price,proddays,dayqty,vendno,shiptono,remark,createby,lasteditby,plugno,persum,fysum,devsum,othsum,difflag,risk,account,yydt,fidt,cost,dantype,userno,oseqno,bomkey)values("
                                 + "@danno,@partno,@partdesc,@sizes"
                                 + ",@sortno,@cpartno"
                                 + ",@usage," + Convert.ToDouble(lRow.GetAttribute("qty"))
                                 + "," + Convert.ToDouble(lRow.GetAttribute("shrate")) + ",@unit," + Convert.ToDouble(lRow.GetAttribute("unitrate"))
                                 + ",@curcode," + Convert.ToDouble(lRow.GetAttribute("exrate")) + ","
                                 + "@routetype," + Convert.ToDouble(lRow.GetAttribute("batproddays")) + ","
                                 + Convert.ToDouble(lRow.GetAttribute("leaddays")) + "," + Convert.ToDouble(lRow.GetAttribute("puprice")) + ","
                                 + Convert.ToDouble(lRow.GetAttribute("price")) + "," + Convert.ToDouble(lRow.GetAttribute("proddays")) + ","
                                 + Convert.ToDouble(lRow.GetAttribute("dayqty"))
                                 + ",@vendno,@shiptono,@remark,"
                                 + "@userno,@userno,"
                                 + "@plugno," + Convert.ToDouble(lRow.GetAttribute("persum"))
                                 + "," + Convert.ToDouble(lRow.GetAttribute("fysum")) + ","
                                 + Convert.ToDouble(lRow.GetAttribute("devsum")) + "," + Convert.ToDouble(lRow.GetAttribute("othsum")) + ","
                                 + Convert.ToDouble(lRow.GetAttribute("difflag")) + ",@risk,@account"
                                 + ",@yydt,@fidt," + Convert.ToDouble(lRow.GetAttribute("cost"))
                                 + ",@dantype,@userno"
                                 + ",@oseqno,@bomkey)";
                                 ltran.Parameters.Clear();
                                 ltran.Parameters.AddWithValue("@danno", lDanno);
                                 ltran.Parameters.AddWithValue("@partno", lpartno);
                                 ltran.Parameters.AddWithValue("@partdesc", lRow.GetAttribute("partdesc"));
                                 ltran.Parameters.AddWithValue("@sizes", lRow.GetAttribute("sizes"));
                                 ltran.Parameters.AddWithValue("@sortno", lRow.GetAttribute("sortno"));
                                 ltran.Parameters.AddWithValue("@cpartno", lRow.GetAttribute("cpartno"));
                                 ltran.Parameters.AddWithValue("@usage", lRow.GetAttribute("usage"));
                                 ltran.Parameters.AddWithValue("@unit", lRow.GetAttribute("unit"));
                                 ltran.Parameters.AddWithValue("@curcode", lRow.GetAttribute("curcode"));
                                 ltran.Parameters.AddWithValue("@routetype", lRow.GetAttribute("routetype"));
                                 ltran.Parameters.AddWithValue("@vendno", lRow.GetAttribute("vendno"));
                                 ltran.Parameters.AddWithValue("@shiptono", lRow.GetAttribute("shiptono"));
                                 ltran.Parameters.AddWithValue("@remark", lRow.GetAttribute("remark"));
                                 ltran.Parameters.AddWithValue("@userno", lRow.GetAttribute("userno"));
                                 ltran.Parameters.AddWithValue("@plugno", lRow.GetAttribute("plugno"));
                                 ltran.Parameters.AddWithValue("@risk", lRow.GetAttribute("risk"));
                                 ltran.Parameters.AddWithValue("@account", lRow.GetAttribute("account"));
                                 ltran.Parameters.AddWithValue("@yydt", lRow.GetAttribute("yydt"));
                                 ltran.Parameters.AddWithValue("@fidt", lRow.GetAttribute("fidt"));
                                 ltran.Parameters.AddWithValue("@dantype", lRow.GetAttribute("dantype"));
                                 ltran.Parameters.AddWithValue("@oseqno", lseqno);
                                 ltran.Parameters.AddWithValue("@bomkey", lsortno);
                                 ltran.CommandText = strSql;
                                 ltran.ExecuteNonQuery();

                                 // After every insert, the acmcmbom and acmcmdoi rows whose seqno
                                 // equals the header oseqno get havebom=1. The one @seqno
                                 // parameter serves both updates because the parameters are not
                                 // cleared between them.
                                 ltran.Parameters.Clear();
                                 ltran.Parameters.AddWithValue("@seqno", lseqno);
                                 ltran.CommandText = "update acmcmbom set havebom=1 where seqno=@seqno";
                                 ltran.ExecuteNonQuery();
                                 ltran.CommandText = "update acmcmdoi set havebom=1 where seqno=@seqno";
                                 ltran.ExecuteNonQuery();

						break;
						
						case "2": //修改模式


                                 // bomkey is not set here, because any key change was already
                                 // applied by the rename step before the switch. lasteditdt comes
                                 // from the server clock via getdate().
                                 strSql = "update acmcmbom set danno=@danno,partdesc=@partdesc,sizes=@sizes"
                                 + ",sortno=@sortno,cpartno=@cpartno"
                                 + ",usage=@usage,qty=" + Convert.ToDouble(lRow.GetAttribute("qty"))
                                 + ",shrate=" + Convert.ToDouble(lRow.GetAttribute("shrate")) + ", unit=@unit"
                                 + ",unitrate=" + Convert.ToDouble(lRow.GetAttribute("unitrate")) + ",curcode=@curcode"
                                 + ",exrate=" + Convert.ToDouble(lRow.GetAttribute("exrate")) + ",routetype=@routetype,batproddays="
                                 + Convert.ToDouble(lRow.GetAttribute("batproddays")) + ",leaddays=" + Convert.ToDouble(lRow.GetAttribute("leaddays")) + ",puprice="
                                 + Convert.ToDouble(lRow.GetAttribute("puprice")) + ",price=" + Convert.ToDouble(lRow.GetAttribute("price")) + ",proddays="
                                 + Convert.ToDouble(lRow.GetAttribute("proddays")) + ",dayqty=" + Convert.ToDouble(lRow.GetAttribute("dayqty"))
                                 + ",vendno=@vendno,shiptono=@shiptono,remark=@remark"
                                 + ",dantype=@dantype,plugno=@plugno,lasteditby="
                                 + "@lasteditby,lasteditdt=getdate(),persum=" + Convert.ToDouble(lRow.GetAttribute("persum"))
                                 + ",fysum=" + Convert.ToDouble(lRow.GetAttribute("fysum")) + ",devsum=" + Convert.ToDouble(lRow.GetAttribute("devsum"))
                                 + ",othsum=" + Convert.ToDouble(lRow.GetAttribute("othsum")) + ",difflag=" + Convert.ToDouble(lRow.GetAttribute("difflag"))
                                 + ",risk=@risk,account=@account,yydt=@yydt,fidt="
                                 + "@fidt,cost=" + Convert.ToDouble(lRow.GetAttribute("cost")) + ",userno=@userno"
                                     + " where seqno=@seqno";
                                 ltran.Parameters.Clear();
                                 ltran.Parameters.AddWithValue("@danno", lDanno);
                                 ltran.Parameters.AddWithValue("@partdesc", lRow.GetAttribute("partdesc"));
                                 ltran.Parameters.AddWithValue("@sizes", lRow.GetAttribute("sizes"));
                                 ltran.Parameters.AddWithValue("@sortno", lRow.GetAttribute("sortno"));
                                 ltran.Parameters.AddWithValue("@cpartno", lRow.GetAttribute("cpartno"));
                                 ltran.Parameters.AddWithValue("@usage", lRow.GetAttribute("usage"));
                                 ltran.Parameters.AddWithValue("@unit", lRow.GetAttribute("unit"));
                                 ltran.Parameters.AddWithValue("@curcode", lRow.GetAttribute("curcode"));
                                 ltran.Parameters.AddWithValue("@routetype", lRow.GetAttribute("routetype"));
                                 ltran.Parameters.AddWithValue("@vendno", lRow.GetAttribute("vendno"));
                                 ltran.Parameters.AddWithValue("@shiptono", lRow.GetAttribute("shiptono"));
                                 ltran.Parameters.AddWithValue("@remark", lRow.GetAttribute("remark"));
                                 ltran.Parameters.AddWithValue("@dantype", lRow.GetAttribute("dantype"));
                                 ltran.Parameters.AddWithValue("@plugno", lRow.GetAttribute("plugno"));
                                 ltran.Parameters.AddWithValue("@lasteditby", lRow.GetAttribute("lasteditby"));
                                 ltran.Parameters.AddWithValue("@risk", lRow.GetAttribute("risk"));
                                 ltran.Parameters.AddWithValue("@account", lRow.GetAttribute("account"));
                                 // yydt and fidt go through TypeCheck.SubString with 0 and 10 in
                                 // this branch only. The insert branch passes them as received.
                                 ltran.Parameters.AddWithValue("@yydt", TypeCheck.SubString(lRow.GetAttribute("yydt"), 0, 10));
                                 ltran.Parameters.AddWithValue("@fidt", TypeCheck.SubString(lRow.GetAttribute("fidt"), 0, 10));
                                 ltran.Parameters.AddWithValue("@userno", lRow.GetAttribute("userno"));
                                 ltran.Parameters.AddWithValue("@seqno", lRow.GetAttribute("seqno"));
                                 ltran.CommandText = strSql;
                                 ltran.ExecuteNonQuery();

						break;
						
						// Deletes the single item by seqno, then checks whether any row with this
						// oseqno remains.
						case "3": //删除模式
                                 ltran.Parameters.Clear();
                                 ltran.Parameters.AddWithValue("@seqno", lRow.GetAttribute("seqno"));
                                 ltran.CommandText = "delete acmcmbom where seqno=@seqno";
                                 ltran.ExecuteNonQuery();
                                 ltran.Parameters.Clear();
                                 ltran.Parameters.AddWithValue("@oseqno", lseqno);
                                 ltran.CommandText = "select danno from acmcmbom where oseqno=@oseqno";
                                 SqlDataReader dtr1 = ltran.ExecuteReader();
                                 // When the last item is gone, the havebom flags set by the insert
                                 // branch are reset to 0 on both tables. The reader is closed
                                 // first so the updates can run.
                                 if (!dtr1.HasRows)
                                 {
                                     dtr1.Close();
                                     ltran.Parameters.Clear();
                                     ltran.Parameters.AddWithValue("@seqno", lseqno);
                                     ltran.CommandText = "update acmcmbom set havebom=0 where seqno=@seqno";
                                     ltran.ExecuteNonQuery();
                                     ltran.CommandText = "update acmcmdoi set havebom=0 where seqno=@seqno";
                                     ltran.ExecuteNonQuery();
                                 }
                                 // Closes the reader on the path where rows remain. On the other
                                 // path it is already closed.
                                 dtr1.Close();
						break;
					}
				}

                ltran.Parameters.Clear();
                // Removes the "~" marker from every key of this danno, so "~A01-005-001" becomes
                // "A01-005-001". While the loop runs, the marker stops a key renamed by one row
                // from matching the left(bomkey, n) test of a later row's old key.
                ltran.CommandText = "UPDATE acmcmbom set bomkey=substring(bomkey,2,len(bomkey)) where left(bomkey,1)='~' and danno=@danno";
                ltran.Parameters.AddWithValue("@danno", lDanno);
                ltran.ExecuteNonQuery();

                // precost becomes the sum of qty*price over rows of this danno from both acmcmbom
                // and acmcmdoi. UNION drops rows whose danno, cpartno, qty and price are all
                // equal, so such duplicates count once. With no matching rows, SUM yields NULL and
                // precost is set to NULL.
                strSql = "update acmcmdoh set precost=(select sum(qty*price)" +
                          "from (select danno,cpartno,qty,price from acmcmbom UNION select danno,cpartno,qty,price from acmcmdoi) a " +
                          " where a.danno=@danno) where acmcmdoh.danno=@danno";
                ltran.Parameters.Clear();
                ltran.Parameters.AddWithValue("@danno", lDanno);
                ltran.CommandText = strSql;
                ltran.ExecuteNonQuery();

				// The commit happens only after the marker cleanup and the precost update, so all
				// renames, item changes and the total become visible together.
				SqlHelper.SqlCommit(ltran);
                return "ok" + lDanno;
			}
			catch(Exception ex)
			{
				// Rolls back every statement of this save, including the key renames. The
				// exception text is returned in place of the "ok" prefix for the caller to show or
				// test.
				SqlHelper.SqlRollback(ltran);
				return ex.Message;
			}

	
		}
	}

}
