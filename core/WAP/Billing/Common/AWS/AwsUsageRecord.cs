/*
 * Keeps a resume point for reading usage rows: AwsUsageRecord stores an AwsUsageLastId and exposes
 * it to its base class as the JSON string LastId, while AwsUsageLastId carries a continuation
 * token and a reported time window.
 */
using SelbeLix.WAP.Billing.Common.Lanvitor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.AWS
{
    public class AwsUsageRecord : SourceDataCollection<Dictionary<Amazon.Athena.Model.Datum, Amazon.Athena.Model.Datum>>
    {

        public AwsUsageLastId AwsLastId { get; set; }

        public override string LastId
        {
            get => AwsLastId?.ToJson();

            // A null value is ignored, so setting LastId to null never clears the cursor; non-null
            // text replaces it with a freshly deserialized instance.
            set
            {
                if (value != null)
                    AwsLastId = AwsUsageLastId.FromJson(value);
            }
        }

        public AwsUsageRecord(int numberOfDaysOfUsage, int numberOfHoursOfUsage = 1) : base() => AwsLastId = new AwsUsageLastId(numberOfDaysOfUsage, numberOfHoursOfUsage);
    }

    public class AwsUsageLastId
    {
        public string ContinuationToken { get; set; }
        public DateTime ReportedStartTime { get; set; }
        public DateTime ReportedEndTime { get; set; }

        public AwsUsageLastId() { }


        /// <summary>
        /// Example: called at 14:30 UTC on day D with 3 days and the default 1 hour, the time is
        /// truncated to D 00:00, ReportedStartTime becomes D-3 00:00 and ReportedEndTime D-3 01:00;
        /// Kind stays Utc.
        /// </summary>
        public AwsUsageLastId(int numberOfDaysOfUsage, int numberOfHoursOfUsage = 1)
        {
            DateTime cur = DateTime.UtcNow;
            cur = cur.Date;
            ReportedStartTime = cur.AddDays(-numberOfDaysOfUsage);
            cur = ReportedStartTime;
            ReportedEndTime = cur.AddHours(numberOfHoursOfUsage);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AwsUsageLastId FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AwsUsageLastId>(json);
        }

    }
}
