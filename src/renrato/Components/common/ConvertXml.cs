/*
 * Builds persisted-rowset XML: an xml root holding rs:data, in which each DataRow becomes a z:row
 * element with one attribute per column. AddChildNodes nests the detail rows inside the first
 * header row. getNamespaceManager_rsz binds the same two prefixes, so readers such as VApdprod can
 * select "//rs:data/z:row".
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>
	/// Builds the persisted-rowset documents the pages exchange: xml/rs:data/z:row, detail rows nested in the header row.
	/// </summary>
	public class ConvertXml
	{
		private const string RsUri="urn:schemas-microsoft-com:rowset";
		private const string ZUri="#RowsetSchema";

		public static XmlNamespaceManager getNamespaceManager_rsz(XmlNameTable nameTable)
		{
			XmlNamespaceManager nsmgr=new XmlNamespaceManager(nameTable);
			nsmgr.AddNamespace("rs",RsUri);
			nsmgr.AddNamespace("z",ZUri);
			return nsmgr;
		}

		public static XmlDocument ConvertXmlDocument(DataSet ds)
		{
			XmlDocument dom=NewDocument();
			// Only the first table of the DataSet is read.
			AddRows(dom,dom.DocumentElement.FirstChild,ds.Tables[0]);
			return dom;
		}

		public static XmlDocument AddChildNodes(DataSet header,DataSet detail)
		{
			XmlDocument dom=ConvertXmlDocument(header);
			// Only the first header row receives the detail rows; when the header table is empty,
			// the detail rows are dropped.
			XmlNode row=dom.DocumentElement.FirstChild.FirstChild;
			if (row!=null)
				AddRows(dom,row,detail.Tables[0]);
			return dom;
		}

		public static string AddChildNodes2(DataSet header,DataSet detail)
		{
			return AddChildNodes(header,detail).InnerXml;
		}

		private static XmlDocument NewDocument()
		{
			XmlDocument dom=new XmlDocument();
			dom.LoadXml("<xml xmlns:rs=\""+RsUri+"\" xmlns:z=\""+ZUri+"\"><rs:data/></xml>");
			return dom;
		}

		private static void AddRows(XmlDocument dom,XmlNode parent,DataTable table)
		{
			foreach (DataRow dr in table.Rows)
			{
				XmlElement row=dom.CreateElement("z","row",ZUri);
				foreach (DataColumn col in table.Columns)
					row.SetAttribute(col.ColumnName,Text(dr[col]));
				parent.AppendChild(row);
			}
		}

		private static string Text(object value)
		{
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss");
			if (value is Guid)
				return ((Guid)value).ToString("B");
			// DBNull gives "", so a null column becomes an empty attribute. Invariant culture
			// writes 1234.5 as "1234.5" whatever the server locale.
			return Convert.ToString(value,CultureInfo.InvariantCulture);
		}
	}
}
