/*
 * Pairs an external subscription id string with a registered subscription id string under an Int64
 * Id.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionMapperData
    {
        System.Int64 Id { get; set; }

        System.String ExternalSubscriptionId { get; set; }

        System.String RegisteredSubscriptionId { get; set; }
    }
}
