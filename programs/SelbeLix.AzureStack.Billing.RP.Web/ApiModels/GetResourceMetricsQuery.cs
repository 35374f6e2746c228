namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Runtime.Serialization;
    /// <summary>
    /// Parameters for a query.
    /// </summary>
    internal class GetResourceMetricsQuery
    {
        private static readonly TimeSpan DefaultTimeRange = TimeSpan.FromHours(1);

        /// <summary>
        /// Gets and sets the end time.
        /// </summary>
        [DataMember]
        internal DateTime EndTime { get; set; }

        /// <summary>
        /// Gets and sets the names of the metrics.
        /// </summary>
        [DataMember]
        internal IList<string> Names { get; set; }

        /// <summary>
        /// Gets and sets the start time.
        /// </summary>
        [DataMember]
        internal DateTime StartTime { get; set; }

        /// <summary>
        /// Gets and sets the time grain.
        /// </summary>
        /// <value>
        /// The time grain.
        /// </value>
        [DataMember(IsRequired = true)]
        internal TimeSpan TimeGrain { get; set; }

        /// <summary>
        /// Returns a normalized version of the query object.
        /// </summary>
        /// <returns>A normalized object.</returns>
        internal GetResourceMetricsQuery Normalize()
        {
            // Ensure the times are set.
            if (this.EndTime == DateTime.MinValue)
            {
                // An unset end time, i.e. DateTime.MinValue, defaults to the current UTC time.
                this.EndTime = DateTime.UtcNow;
            }

            // The start time defaults only after the end time is settled, so it becomes one hour
            // before the end time; for example end 12:00 gives start 11:00.
            if (this.StartTime == DateTime.MinValue)
            {
                this.StartTime = this.EndTime - GetResourceMetricsQuery.DefaultTimeRange;
            }

            // This changes the object in place and returns the same instance rather than a copy.
            return this;
        }
    }
}
