namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Microsoft.Azure.ResourceProvider.Common.Validators;
    using Microsoft.AzureStack.Metrics;

    /// <summary>
    /// Mapping from ResourceMetricSet to HostingServerMetricValues.
    /// </summary>
    public static class ResourceMetricSetMapping
    {
        /// <summary>
        /// Create Metric Values from a sql datareader.
        /// </summary>
        /// <param name="sqlDataReader">The sql datareader to read metric information from.</param>
        /// <returns>A metric value object</returns>
        public static MetricValue[] CreateHostingServerMetricValues(SqlDataReader sqlDataReader)
        {
            // Each row read becomes one value, in reader order; an empty reader yields an empty
            // array.
            ArgumentValidator.ValidateNotNull("sqlDataReader", sqlDataReader);
            var metricValues = new List<MetricValue>();
            while (sqlDataReader.Read())
            {
                metricValues.Add(GenerateResourceMetricSet(sqlDataReader));
            }

            return metricValues.ToArray();
        }

        // Generate the resource metric set from the sqlDataReader
        private static MetricValue GenerateResourceMetricSet(SqlDataReader sqlDataReader)
        {
            ArgumentValidator.ValidateNotNull("sqlDataReader", sqlDataReader);
            var metricValue = new MetricValue
            {
                TimeStamp = ((System.DateTimeOffset)sqlDataReader["MetricTimeWindow"]).UtcDateTime,
                Count = 1, //Count is always set to 1 to represent the percentage used. the Total is the actual percentage used 
                Total = (long)sqlDataReader["MetricValue"]
            };

            return metricValue;
        }
    }
}
