/*
 * Holds one output row for the usage CSV: plain string and time columns plus Properties and
 * Resources dictionaries, exposed as JSON strings with commas replaced by semicolons so each
 * dictionary fits in one comma-separated column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using Newtonsoft.Json;

namespace SelbeLix.Billing.Tool
{
    class RawUsageRecordsOut
    {
        public string UsageSourceString { get; set; }
        public string SubscriptionId { get; set; }
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }

        public IDictionary<string, string> Properties { get; set; }
        string _propertiesJson { get; set; }
        /// <summary>
        /// Recomputed on every read, so {"a":"1","b":"2"} is returned as {"a":"1";"b":"2"}; null
        /// when Properties is null.
        /// </summary>
        public string PropertiesJson
        {
            get
            {
                if (Properties != null)
                {
                    _propertiesJson = JsonConvert.SerializeObject(Properties);
                    return _propertiesJson.Replace(',', ';');
                }
                else return null;
            }
        }
        public IDictionary<string, string> Resources { get; set; }
        private string _resourcesJson { get; set; }
        public string ResourcesJson
        {
            get
            {
                if (Resources != null)
                {
                    _resourcesJson = JsonConvert.SerializeObject(Resources);
                    return _resourcesJson.Replace(',', ';');
                }
                else return null;
            }
        }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public RawUsageRecordsOut()
        {
            // Uses SqlDateTime.MinValue, the earliest value SqlDateTime can hold, instead of
            // DateTime.MinValue.
            StartTime = SqlDateTime.MinValue.Value;
            EndTime = SqlDateTime.MinValue.Value;
        }
        /// <summary>
        /// Other fields come from DataMapper.Map; Resources and Properties are then assigned
        /// directly from data.
        /// </summary>
        public RawUsageRecordsOut(IUsageRecord data)
        {
            DataMapper.Map(data, this);
            Resources = data.Resources;
            Properties = data.Properties;
        }
    }
}
