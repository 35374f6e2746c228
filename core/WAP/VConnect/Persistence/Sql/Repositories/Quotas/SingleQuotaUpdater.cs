/*
 * Applies quota settings to matching properties of a subscription object through reflection, one
 * quota per call. Each UpdateSingleQuota call finds the setting by key and parses its text into
 * the target property's type. A caller predicate may then veto the value. Otherwise the call
 * overwrites the property, or for add-on quotas adds the value to what is already there. Calls
 * return the same instance, so several quotas can be chained, and HasChanged records whether any
 * call in the chain wrote a value.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas
{
    /// <summary>
    /// Updates a single property of SubscriptionData, if quota is available.
    /// </summary>
    internal class SingleQuotaUpdater
    {
        /// <summary>
        /// Set to true by any UpdateSingleQuota call that reaches SetValue, and never reset to
        /// false by this class.
        /// </summary>
        public bool HasChanged { get; private set; }

        private readonly ISubscriptionData existingSub;
        private readonly IEnumerable<ServiceQuotaSetting> quotaToUpdate;
        private readonly bool isAddOn;

        public SingleQuotaUpdater(ISubscriptionData existingSub, IEnumerable<ServiceQuotaSetting> quotaToUpdate,
            bool isAddOn, bool hasChanged = false)
        {
            this.existingSub = existingSub;
            this.quotaToUpdate = quotaToUpdate;
            this.isAddOn = isAddOn;
            // Passing an earlier updater's HasChanged here lets a fresh updater carry that change
            // flag forward.
            this.HasChanged = hasChanged;
        }

        public SingleQuotaUpdater UpdateSingleQuota(string quotaName, string classPropertyName,
            Func<object, bool> shouldSaveFn = null)
        {
            // A missing key is not an error: the updater is returned unchanged and HasChanged
            // keeps its value.
            var quotaSetting = quotaToUpdate.FirstOrDefault(qs => qs.Key == quotaName);
            if (quotaSetting == null)
                return this;

            var existingType = existingSub.GetType();
            var subClassProperty = existingType.GetProperty(classPropertyName);
            if (subClassProperty == null)
            {
                // Thrown for an unknown property name even when the quota value is empty, because
                // the lookup runs before parsing.
                throw new ApplicationException(string.Format("Subscription Update Quota: {0} class is missing property '{1}'", existingType.Name, classPropertyName));
            }

            var parsedQuotaValue = TryParse(quotaSetting, subClassProperty.PropertyType);
            // TryParse yields null only for a null or empty value, so an empty setting is skipped.
            // RootFolderPathForVMFolders is the exception: its null is carried on and, outside
            // add-on mode, is written to the property.
            if (parsedQuotaValue == null && quotaName != "RootFolderPathForVMFolders")
            {
                return this;
            }

            // The predicate sees the parsed, typed value, which can be null for
            // RootFolderPathForVMFolders; returning false skips the write and leaves HasChanged as
            // it was.
            if (shouldSaveFn != null && !shouldSaveFn(parsedQuotaValue)) return this;

            object newPropertyValue;

            if (!isAddOn)
            {
                newPropertyValue = parsedQuotaValue;
            }
            else
            {
                // In add-on mode these two keys write back the property's current value, yet
                // HasChanged still becomes true.
                if (quotaName == "RootFolderPathForVMFolders" || quotaName == "VMExpirySettings")
                {
                    newPropertyValue = subClassProperty.GetValue(existingSub); //don't do anything
                }
                else
                {
                    var existingValue = subClassProperty.GetValue(existingSub);
                    // An existing value whose text is "-1" is kept as is. Otherwise, for example,
                    // an int property holding 10 with a setting of "5" becomes 15.
                    if (existingValue.ToString() == "-1")
                    {
                        newPropertyValue = existingValue;
                    }
                    else
                    {
                        newPropertyValue = Add(parsedQuotaValue, existingValue);
                    }
                }
            }

            subClassProperty.SetValue(existingSub, newPropertyValue);
            HasChanged = true;
            return this;
        }

        private static object TryParse(ServiceQuotaSetting quotaSetting, Type quotaType)
        {
            // Null or empty text returns null. Non-empty text that fails to parse throws
            // ArgumentException, and a property type other than string, int, long or float throws
            // ApplicationException.
            if (string.IsNullOrEmpty(quotaSetting.Value))
                return null;

            if (quotaType == typeof(string))
            {
                return quotaSetting.Value;
            }
            else if (quotaType == typeof(int))
            {
                int result;
                if (int.TryParse(quotaSetting.Value, out result))
                {
                    return result;
                }
            }
            else if (quotaType == typeof(long))
            {
                long result;
                if (long.TryParse(quotaSetting.Value, out result))
                {
                    return result;
                }
            }
            else if (quotaType == typeof(float))
            {
                float result;
                if (float.TryParse(quotaSetting.Value, out result))
                {
                    return result;
                }
            }
            else
            {
                throw new ApplicationException(string.Format("Unsupported Property type: {0}. Quota: {1}", quotaType, quotaSetting.Key));
            }

            throw new ArgumentException(string.Format("Invalid {0} value for Quota: {1}", quotaType, quotaSetting.Key), quotaSetting.Key);
        }

        private static object Add(object newValue, object existingValue)
        {
            // The new value was parsed to the property's own type, so the existing value is
            // unboxed with that same type.
            if (newValue is int)
            {
                return (int)newValue + (int)existingValue;
            }
            else if (newValue is long)
            {
                return (long)newValue + (long)existingValue;
            }
            else if (newValue is float)
            {
                return (float)newValue + (float)existingValue;
            }

            throw new ApplicationException("Unsupported Property type: " + newValue.GetType());
        }
    }
}
