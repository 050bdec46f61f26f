/*
 * Reads an appSettings value by key; a missing key gives null.
 */
using System.Configuration;

namespace renrato.Components.common
{
	public class ERPConfig
	{
		public static string GetString(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}
	}
}
