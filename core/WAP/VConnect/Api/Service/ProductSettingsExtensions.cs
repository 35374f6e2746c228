/*
 * Reads a boolean from a list of product settings by exact, case-sensitive name, returning the
 * caller's default when no setting has that name and otherwise parsing its text.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	public static class ProductSettingsExtensions
	{
		public static bool GetBoolSetting(this List<ProductSetting> productSettings, string settingName, bool defaultValue = false)
		{
			var setting = productSettings.FirstOrDefault(p => p.Name == settingName);

			if (setting==null)
			{
				return defaultValue;
			}

			return GetBoolSettingValue(setting.Value);
		}

		/// <summary>
		/// bool.Parse accepts "True" or "false" in any letter case and throws on other text or
		/// null.
		/// </summary>
		private static bool GetBoolSettingValue(string value)
		{
			return bool.Parse(value);
		}
	}
}
