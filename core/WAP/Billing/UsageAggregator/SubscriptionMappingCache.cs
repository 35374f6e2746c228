/*
 * Maps external subscription ids to registered subscription ids in one static dictionary shared by
 * every instance. The instance setter therefore replaces the mapping for the whole process, and
 * the static methods read whatever dictionary was assigned last.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.WindowsAzure.Server.AdminManagement;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class SubscriptionMappingCache
    {
        // subscriptionId, registeredSubscriptionId
        private static Dictionary<string, string> _subscriptionMappingCache = new Dictionary<string, string>();

        public Dictionary<string, string> SubscriptionMappingCacheData
        {
            get
            {
                return _subscriptionMappingCache;
            }
            set
            {
                // Assigning null is ignored, and the previous mapping stays in place.
                if (value == null)
                    return;

                _subscriptionMappingCache = value;
            }
        }

        public static List<string> GetExternalSubscriptionIdList()
        {
            return _subscriptionMappingCache.Keys.ToList();
        }


        /// <summary>
        /// An unknown id, or one mapped to null, comes back unchanged. With "a" mapped to "b", "a"
        /// gives "b" and an unknown "c" gives "c".
        /// </summary>
        public static string GetMappedRegisterdSubscriptionId(string externalSubscriptionId)
        {
            if (_subscriptionMappingCache.ContainsKey(externalSubscriptionId)) //Already Exists
            {
                if (_subscriptionMappingCache[externalSubscriptionId] == null)
                {
                    return externalSubscriptionId;
                }
                else
                {
                    return _subscriptionMappingCache[externalSubscriptionId];
                }
            }
            return externalSubscriptionId;
        }
    }
}
