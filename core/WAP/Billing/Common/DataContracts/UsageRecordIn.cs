/*
 * One usage record. The In-only region holds the fields a caller sends. The Out-only region holds
 * the ID, times, processed flag and JSON forms of the dictionaries when read back.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class UsageRecordIn
    {
        #region In-only

        public string UsageSourceString { get; set; }
        public long EventId { get; set; }
        public string ExternalRecordId { get; set; }
        public string ResourceId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }
        public string SubscriptionId { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public IDictionary<string, string> Resources { get; set; }

        #endregion In-only



        #region Out-only
        public long Id { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime ProcessedTime { get; set; }

        public bool IsProcessed { get; set; }

        /// <summary>
        /// These strings sit next to the dictionaries, and this class does not keep the two in
        /// sync.
        /// </summary>
        public string PropertiesJson { get; set; }
        public string ResourcesJson { get; set; }
        #endregion Out-only


        public UsageRecordIn()
        {
        }

        /// <summary>
        /// Stores the given dictionaries by reference and leaves every other field at its default.
        /// </summary>
        public UsageRecordIn(Dictionary<string, string> properties, Dictionary<string, string> resources)
        {
            this.Properties = properties;
            this.Resources = resources;
        }
    }
}
