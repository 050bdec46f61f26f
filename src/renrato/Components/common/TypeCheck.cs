using System;
using System.Globalization;

namespace renrato.Components.common
{
	public class TypeCheck
	{
		public static string SubString(string s,int start,int len)
		{
			if (s==null || start>=s.Length)
				return "";
			return s.Substring(start,Math.Min(len,s.Length-start));
		}

		/// <summary>
		/// A seqno in its braced form, or "" when the text is no GUID.
		/// </summary>
		public static string ChkSeqno(string seqno)
		{
			Guid g;
			return Guid.TryParse(seqno,out g) ? g.ToString("B") : "";
		}

		public static double ToDouble(string s)
		{
			double d;
			return double.TryParse(s,NumberStyles.Float,CultureInfo.InvariantCulture,out d) ? d : 0;
		}
	}
}
