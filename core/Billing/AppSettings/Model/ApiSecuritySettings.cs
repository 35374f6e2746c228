/*
 * Settings group for restricting API access to listed IP addresses, with both values stored under
 * the "Core" category instead of the class-name default.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class ApiSecuritySettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "Core", Label = "Is allow only White Listed IPs")]
        public bool IsAllowOnlyWhiteListedIPs
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "White Listed IPs (Comma Separated)", Type = UIFieldTypeEnum.Textbox)]
        public string WhiteListedIPsCSV
        {
            get; set;
        }
    }
}
