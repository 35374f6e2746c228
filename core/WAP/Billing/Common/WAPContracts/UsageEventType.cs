using System.Runtime.Serialization;

namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    /// <summary>
    /// No explicit values, so each member takes its position from 0; inserting or reordering
    /// members changes the numbers of those after it.
    /// </summary>
    public enum UsageEventType
    {
        /// <summary>
        /// Plan properties.
        /// </summary>
        [EnumMember]
        Plan,

        /// <summary>
        /// Subscription properties.
        /// </summary>
        [EnumMember]
        Subscription,

        /// <summary>
        /// Add-on (group) properties.
        /// </summary>
        [EnumMember]
        AddOn,

        /// <summary>
        /// Plan add-on relationship.
        /// </summary>
        [EnumMember]
        PlanAddOn,

        /// <summary>
        /// Subscription add-on relationship.
        /// </summary>
        [EnumMember]
        SubscriptionAddOn,

        /// <summary>
        /// Plan Service.
        /// </summary>
        [EnumMember]
        PlanService,

        /// <summary>
        /// Add-on Service.
        /// </summary>
        [EnumMember]
        AddOnService,
    }
}
