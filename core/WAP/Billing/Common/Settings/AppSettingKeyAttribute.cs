/*
 * Carries the metadata that settings classes attach to their properties: category, key, display
 * label, UI field type, and sensitive and mandatory flags, set through a constructor or as named
 * arguments. Equality and hashing add Category, Key and IsSensitiveData on top of the base
 * attribute comparison, while Label, Type and IsMandatory get no explicit check.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using System;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AppSettingKeyAttribute : Attribute
    {
        public string Category { get; set; }

        public string Key { get; set; }

        public string Label { get; set; }

        public UIFieldTypeEnum Type { get; set; }

        public bool IsSensitiveData { get; set; }

        public bool IsMandatory { get; set;}

        public AppSettingKeyAttribute()
        {

        }

        public AppSettingKeyAttribute(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Both flags default to false, so a call with three arguments gives a non-sensitive,
        /// optional setting.
        /// </summary>
        public AppSettingKeyAttribute (string category, string key, string label, bool isSensitiveData = false, bool isMandatory = false)
        {
            Category = category;
            Key = key;
            Label = label;
            IsSensitiveData = isSensitiveData;
            IsMandatory = isMandatory;
        }

        protected bool Equals(AppSettingKeyAttribute other)
        {
            return base.Equals(other) && string.Equals(Category, other.Category, StringComparison.InvariantCulture) && string.Equals(Key, other.Key, StringComparison.InvariantCulture) && IsSensitiveData == other.IsSensitiveData;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Matching exact runtime types means a derived attribute never equals a plain
            // AppSettingKeyAttribute, even with the same property values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AppSettingKeyAttribute)obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing, and a null Category or Key contributes 0 to the
            // hash.
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (Category != null ? StringComparer.InvariantCulture.GetHashCode(Category) : 0);
                hashCode = (hashCode * 397) ^ (Key != null ? StringComparer.InvariantCulture.GetHashCode(Key) : 0);
                hashCode = (hashCode * 397) ^ IsSensitiveData.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(AppSettingKeyAttribute left, AppSettingKeyAttribute right)
        {
            // object.Equals treats two nulls as equal and a single null as unequal before it calls
            // the override above.
            return Equals(left, right);
        }

        public static bool operator !=(AppSettingKeyAttribute left, AppSettingKeyAttribute right)
        {
            return !Equals(left, right);
        }
    }
}
