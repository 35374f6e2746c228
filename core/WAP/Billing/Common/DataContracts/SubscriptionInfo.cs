/*
 * Describes a subscription for the data-contract serializer and for billing. Members marked
 * DataMember are serialized. The lowercase read-only mirrors expose the same values under
 * camel-case names, and the IgnoreDataMember members hold billing-side data such as the pricing
 * profile and row version. ExtensionData keeps unknown incoming members so that a round trip does
 * not drop them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelbeLix.WAP.Billing.Common.Contracts;
using Microsoft.WindowsAzurePack.Samples.DataContracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class SubscriptionInfo : IExtensibleDataObject, ISubscriptionData
    {
        /// <summary>
        /// Fixed text that is not serialized, since it has no DataMember attribute.
        /// </summary>
        public string Type => "SubscriptionProperties";

        [DataMember] public string SubscriptionId { get; set; }
        /// <summary>
        /// These lowercase getters mirror the DataMember properties; without DataMember they are
        /// left out of serialization.
        /// </summary>
        public string subscriptionId => SubscriptionId;
        [DataMember] public string AdminId { get; set; }
        public string adminId => AdminId;
        [DataMember] public string PlanName { get; set; }
        public string planName => PlanName;
        [DataMember] public string SubscriptionName { get; set; }
        public string subscriptionName => SubscriptionName;
        [DataMember] public string CoAdminIds { get; set; }
        [DataMember] public System.DateTime CreatedTime { get; set; }
        [DataMember] public System.DateTime DeletedTime { get; set; }
        [DataMember] public bool IsCleanupCompletedAfterDelete { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public string LastErrorMessage { get; set; }
        [DataMember] public int LifeCycleState { get; set; }
        [DataMember] public System.DateTime QuotaUpdatedTime { get; set; }
        [DataMember] public int State { get; set; }
        [DataMember] public System.DateTime UpdatedTime { get; set; }


        [DataMember] public int? PricingProfileId { get; set; }
        [DataMember] public string SuspendedBy { get; set; }
        [DataMember] public System.DateTime? SuspendedTime { get; set; }
        [DataMember] public System.DateTime? CommitmentExpiryDate { get; set; }
        [DataMember] public bool ShouldApplyOneTimeFee { get; set; }
        [DataMember] public System.DateTime OneTimeFeeExpiryDate { get; set; }

        /// <summary>
        /// Order 5 places this after all unordered members, which the serializer writes first in
        /// alphabetical order.
        /// </summary>
        [DataMember(Order = 5)] public List<QuotaSetting> QuotaSettings { get; set; }

        #region Extension Share

        /// <summary>
        /// The serializer fills this with unknown incoming members so that they can be written back
        /// out.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        // Additional properties not provided by the API but needed for billing

        [IgnoreDataMember] public System.DateTime? LastProcessedCspLicenseTime { get; set; }
        [IgnoreDataMember] public System.DateTime? LastProcessedResourceUtilizationTime { get; set; }
        [IgnoreDataMember]
        public int? QuotaId { get; set; }


        [IgnoreDataMember]
        public IPricingProfileData PricingProfileData { get; set; }

        [IgnoreDataMember]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Returns whatever was assigned to PricingProfileData, which may be null.
        /// </summary>
        public IPricingProfileData GetPricingProfile()
        {
            return PricingProfileData;
        }

        /// <summary>
        /// Maps the raw State number: 0 is Active, 1 Suspended, 2 Expired, and anything else
        /// Unknown. LifeCycleState is not consulted.
        /// </summary>
        public SubscriptionState GetSubscriptionState()
        {
            switch (State)
            {
                case 0:
                    return SubscriptionState.Active;
                case 1:
                    return SubscriptionState.Suspended;
                case 2:
                    return SubscriptionState.Expired;
                default:
                    return SubscriptionState.Unknown;
            }
        }
    }
}
