using System;
using System.Globalization;
using SelbeLix.Billing.AppSettings.Utilities;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Base of the settings groups. The reader constructor fills every public read-write property
    /// from the reader, under the category and key of its AppSettingKey attribute; without them
    /// the category is the group name (the class name without "Settings") and the key the
    /// property name. A value the reader lacks, or one that does not parse, leaves the default.
    /// </summary>
    public abstract class BillingSettings
    {
        protected BillingSettings()
        {
        }

        /// <summary>
        /// The group's name when it is shown as an admin settings group (ISettingsGroupModel).
        /// </summary>
        public virtual string SettingsGroupName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// isMAS: the group is read for an Azure Stack (MAS) deployment; the lookup is the same.
        /// </summary>
        protected BillingSettings(ISettingsReader sr, bool isMAS)
        {
            var groupName = GetType().Name;
            if (groupName.EndsWith("Settings", StringComparison.Ordinal) && groupName.Length > "Settings".Length)
            {
                groupName = groupName.Substring(0, groupName.Length - "Settings".Length);
            }

            foreach (var property in AppSettingsHelper.GetReadWriteProperties(GetType()))
            {
                var settingKey = AppSettingsHelper.GetAppSettingKey(property, groupName);
                var value = sr.Get(settingKey.Category, settingKey.Key);
                if (value == null)
                {
                    continue;
                }

                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(string))
                {
                    property.SetValue(this, value);
                    continue;
                }
                try
                {
                    property.SetValue(this, type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
                {
                }
            }
        }
    }
}
