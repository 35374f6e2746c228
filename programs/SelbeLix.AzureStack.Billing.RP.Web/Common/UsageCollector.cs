namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    using System;
    using System.Data.SqlClient;
    using SelbeLix.AzureStack.Billing.Resources.Service;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using Microsoft.WindowsAzure.ResourceStack.Common.EventSources;
    using SelbeLix.AzureStack.Billing.RP.Web.Repositories;

    /// <summary>
    /// Handles all usage data collection related work
    /// </summary>
    internal sealed class UsageCollector
    {
        /// <summary>
        /// The collection interval time
        /// </summary>
        private TimeSpan collectionIntervalTime;

        /// <summary>
        /// The Eventsource instance to log messages
        /// </summary>
        private ICommonEventSource eventSource;

        /// <summary>
        /// The storage connection string
        /// </summary>
        private string usageTableConnectionString;

        /// <summary>
        /// Connection string for the usage queue, held separately from the table connection string.
        /// </summary>
        private string usageQueueConnectionString;
    }
}
