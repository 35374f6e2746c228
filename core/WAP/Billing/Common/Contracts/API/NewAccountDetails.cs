namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    using System.Web;

    /// <summary>
    /// additional account detials
    /// </summary>
    public class NewAccountDetails
    {
        /// <summary>
        /// user's email id
        /// </summary>
        public string EmailId { get; set; }

        /// <summary>
        /// provider name for which the account has to be created
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// plan to be applied to the new account
        /// </summary>
        public string PlanName { get; set; }

        /// <summary>
        /// additional info like plan to be applied in json format
        /// </summary>
        public string AdditionalInfoJson { get; set; }

        /// <summary>
        /// associate this user with and existing subscription
        /// typically used with elevation process
        /// </summary>
        public string SubscriptionToAssociate { get; set; }

        /// <summary>
        /// A single string like the other fields. This class sets no separator, so writer and
        /// reader must agree on how multiple addresses are joined.
        /// </summary>
        public string CCEmails { get; set; }
    }
}
