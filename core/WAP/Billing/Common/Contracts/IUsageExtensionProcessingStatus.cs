/*
 * Tracks processing of one extension's usage for a user and subscription at a given Time, with
 * processed and error flags and a retry count. IUsageRepository adds these in bulk and reads them
 * through an expression filter.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUsageExtensionProcessingStatus
    {
        System.Int64 Id { get; set; }

        System.String ExtensionId { get; set; }

        System.String UserId { get; set; }

        System.String SubscriptionId { get; set; }

        System.DateTime Time { get; set; }

        System.DateTime CreatedTime { get; set; }

        System.DateTime UpdatedTime { get; set; }

        System.Boolean IsProcessed { get; set; }

        System.Boolean IsError { get; set; }

        System.Int32 RetryCount { get; set; }
    }
}
