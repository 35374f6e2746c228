/*
 * Maps each stored setting group name to the settings in that group.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Generic;

namespace SelbeLix.Billing.AppSettings.Utilities
{
    internal class AppSettingsGrouped : Dictionary<string, List<IAppSettingData>>
    {
    }
}
