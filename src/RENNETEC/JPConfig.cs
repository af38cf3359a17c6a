/*
 * Reads and writes appSettings entries in the configuration file of the running executable. Each
 * call reopens that configuration through ConfigurationManager, and the writing methods save it
 * before returning true.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace RENNETEC
{

	public class JPConfig
	{
		public static String fileName = Application.ExecutablePath;

		public static bool AddSetting(String key, String value)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(fileName);
			config.AppSettings.Settings.Add(key, value);
			config.Save();
			return true;
		}


		public static string GetSetting(string key)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(fileName);
			string value = "";
			try
			{
				// For an absent key the indexer returns null, so the Value access throws and the
				// catch turns that into an empty string.
				value = config.AppSettings.Settings[key].Value;
				
			}
			catch
			{
				return "";
			}
			return value;
		}

		public static bool UpdateSetting(string key, string newValue)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(fileName);
			string[] keyArrays = config.AppSettings.Settings.AllKeys;
			bool is_key_exist = false;
			for (int i = 0; i < keyArrays.Length; i++)
			{
				if (keyArrays[i] == key)
				{
					config.AppSettings.Settings[key].Value = newValue;
					is_key_exist = true;
					break;
				}
			}
			if (!is_key_exist)
			{
				config.AppSettings.Settings.Add(key, newValue);

			}
			config.Save();

			return true;
		}
	}
}
