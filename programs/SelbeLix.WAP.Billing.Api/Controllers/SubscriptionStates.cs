using Microsoft.WindowsAzurePack.Samples.DataContracts;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// The subscription states the subscriptions controller compares with a stored subscription's
    /// State (the WAP subscription state as a number).
    /// </summary>
    public enum SubscriptionStates
    {
        Default = SubscriptionState.Registered,
        Delete = SubscriptionState.Deleted
    }
}
