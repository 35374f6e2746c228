/*
 * Declares shared billing enums with explicit numeric values, plus two contracts: a log writer
 * whose overloads take a message and trailing arguments, optionally prefixed by a step name, and a
 * generic reader configured from string settings and read in batches.
 */
using System.Collections.Generic;


namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public enum EventTypeEnum
    {
        SubscriptionManagement = 10,

        SubscriptionQuotaAddOn = 20,

    }

    public interface ILogWriter
    {
        void WriteDebug(string message, params object[] args);

        void WriteInfo(string message, params object[] args);

        void WriteError(string message, params object[] args);

        void WriteWarning(string message, params object[] args);

        /// <summary>
        /// A call with two plain string arguments binds to these step overloads rather than to the
        /// message-only ones, since string converts better to string than to object.
        /// </summary>
        void WriteDebug(string step, string message, params object[] args);

        void WriteInfo(string step, string message, params object[] args);

        void WriteError(string step, string message, params object[] args);

        void WriteWarning(string step, string message, params object[] args);
    }

    public interface ISourceReader<T>
    {
        bool Initialize(IDictionary<string, string> settings);

        SourceDataCollection<T> Read(string lastId, int readBatchSize);
    }

    public enum OperationType
    {
        Create = 10,

        Update = 15, 

        ShortSuspend = 200,

        LongSuspend = 300,

        Resume = 400,

        Delete = 500,

        Custom = 1000,
    }

    public enum ResourceTypeEnum
    {
        Subscription = 100,

        AddOn = 200,

        CspSubscription = 300,

        SubscriptionConnection = 400,

        ServiceCatalogOffer = 500,
    }

    /// <summary>
    /// Request type for consumption records
    /// </summary>
    public enum UsageRequestType
    {
        /// <summary>
        /// Written 00, this is just zero, the default value of the type.
        /// </summary>
        None = 00,

        UsageAggregate = 1,

        SubscriberUsageAggregates = 2,

        DelegatedUsageAggregates = 3,

        DelegatedProviderSubscriptions = 4,
    }
}
