using System;
using System.Collections.Generic;

namespace SelbeLix.Billing.Contracts
{
    //Interface for UsageRecord class. UsageRecord is contract between Azure stack and WAP. If contract changes, then we will need to change 
    //this interface to have new methods \ properties.
    public interface IUsageRecord
    {
        /// <summary>
        /// Auto incrementing ID generated for each record inserted into DB.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Unique ID of the collector which made this entry empty [defaults to Azure Stack] 
        /// </summary>
        string UsageSourceString { get; set; }

        /// <summary>
        /// A >0 positive number indicates that the same data is emailed on a scheduled basis (sync with this instance)
        /// Usually this is a combination of two numbers - SchedulerId + increasing indentity per scheduler instance.
        /// </summary>
        long EventId { get; set; }

        /// <summary>
        /// The tenant for which this particular instance of usage is submitted
        /// </summary>
        string SubscriptionId { get; set; }

        /// <summary>
        /// Resource ID for which this particular instance of usage was measured
        /// </summary>
        string ExternalRecordId { get; set; }

        /// <summary>
        /// Provider name as defined in azurestack provider registrations
        /// </summary>
        string ProviderName { get; set; }

        /// <summary>
        /// Micro service instance which captured the usage ID
        /// </summary>
        string ServiceType { get; set; }

        /// <summary>
        /// Free form string, specifying the instance of micro service which captured the instance of usage.
        /// </summary>
        string ResourceId { get; set; }

        /// <summary>
        /// Dictionary of all the resource metaproperties - this will be used to reconcile our plans since we need to know 
        /// what really happened during the course of the governing period
        /// </summary>
        IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Explicit uncoupled serialized json for Properties. This is the one that's persisted into DB.
        /// </summary>
        string PropertiesJson { get; set; }

        /// <summary>
        /// Dictionary of all the resource metaproperties - this will be used to reconcile our plans since we need to know 
        /// what really happened during the course of the governing period
        /// </summary>
        IDictionary<string, string> Resources { get; set; }

        /// <summary>
        /// Explicit uncoupled serialized json for Resources. This is the one that's persisted into DB.
        /// </summary>
        string ResourcesJson { get; set; }

        /// <summary>
        /// Start of the usage window, paired with EndTime.
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// usage window for which this usage instance is applicable (this is irrespective of create time)
        /// </summary>
        DateTime EndTime { get; set; }

        /// <summary>
        /// Timestamp when the usage instance was created.
        /// </summary>
        DateTime CreatedTime { get; set; }

        /// <summary>
        /// Timestamp when the usage instance was processed [to generate a plan]
        /// </summary>
        DateTime ProcessedTime { get; set; }

        /// <summary>
        /// Flag to indicate if this usage instance was processed [getting charged] or not.
        /// </summary>
        bool IsProcessed { get; set; }
        
        /// <summary>
        /// Concurrency token stored with the row; the record type does not serialize it.
        /// </summary>
        byte[] RowVersion { get; set; }

    }
}
