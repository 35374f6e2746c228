/*
 * Numeric codes for event types, resource types and operations. Each member has an explicit value,
 * so the numbers do not depend on member order.
 */
namespace SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts
{
    public enum EventTypeEnum
    {
        SubscriptionManagement = 10,
        SubscriptionQuotaAddOn = 20
    }

    public enum ResourceTypeEnum
    {
        Subscription = 100,
        AddOn = 200,
        CspSubscription = 300,
        SubscriptionConnection = 400
    }

    public enum OperationType
    {
        Create = 10,
        Update = 15,
        ShortSuspend = 200,
        LongSuspend = 300,
        Resume = 400,
        Delete = 500,
        Custom = 1000
    }
}
