/*
 * Describes a subscription record: its id, email, provider name, extra details as a JSON string,
 * and its created, updated and deleted times, of which the last two are nullable. The data form
 * adds an int Id.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region IAzurePackSubscriptionInfo
    public interface IAzurePackSubscriptionInfo
    {
        string SubscriptionId { get; set; }

        string EmailId { get; set; }

        string ProviderName { get; set; }

        string AdditionalInfoJson { get; set; }

        DateTime CreatedTime { get; set; }

        DateTime? UpdatedTime { get; set; }

        DateTime? DeletedTime { get; set; }
    }

    public interface IAzurePackSubscriptionData : IAzurePackSubscriptionInfo
    {
        int Id { get; set; }
    }
    #endregion
}
