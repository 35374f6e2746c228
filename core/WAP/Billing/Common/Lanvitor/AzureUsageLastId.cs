/*
 * Records a usage-collection position as a continuation token plus a UTC reporting window. ToJson
 * and FromJson round-trip it so it can travel as one string.
 */
using Newtonsoft.Json;
using System;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureUsageLastId
    {
        public string ContinuationToken { get; set; } // next link

        public DateTime ReportedStartTime { get; set; }

        public DateTime ReportedEndTime { get; set; }

        /// <summary>
        /// Left empty so JSON deserialization can create the object and then fill its properties.
        /// </summary>
        public AzureUsageLastId()
        {
        }

        public AzureUsageLastId(int numberOfDaysOfUsage, int numberOfHoursOfUsage = 1)
        {
            // The window starts at UTC midnight N days back and spans the given hours. With 2 days
            // and 1 hour it runs from 00:00 to 01:00 two days before today.
            ReportedStartTime = DateTime.UtcNow.Date.AddDays(-numberOfDaysOfUsage);

            ReportedEndTime = ReportedStartTime.AddHours(numberOfHoursOfUsage);
        }

        /// <summary>
        /// The JSON string with properties of this object.
        /// </summary>
        /// <returns>A JSON object with properties of this object.</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AzureUsageLastId FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AzureUsageLastId>(json);
        }
    }
}
