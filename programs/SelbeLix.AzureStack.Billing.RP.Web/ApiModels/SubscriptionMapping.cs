namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    using System.Collections.Generic;
    using Extension.DataModels;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Microsoft.WindowsAzure.ResourceStack.Common.Json;

    /// <summary>
    /// Stub subscription mappings: the collection is always empty and the lookup always returns
    /// null.
    /// </summary>
    internal static class SubscriptionMapping
    {
        /// <summary>
        /// Generate the get subscription.
        /// </summary>        
        /// <returns>The mapped enitity.</returns>
        public static List<SubscriptionNotificationDefinition> CreateSubscriptionCollection()
        {
            return new List<SubscriptionNotificationDefinition>();
        }

        /// <summary>
        /// Generate look up subscription.
        /// </summary>        
        /// <returns>The mapped enitity.</returns>
        public static SubscriptionNotificationDefinition CreateSubscription()
        {
            return null;
        }

        // This is used to simulate a response since there is nothing to return
        private static List<SubscriptionNotificationDefinition> ReadSubscriptionCollection()
        {
            var subscriptionCollection = new List<SubscriptionNotificationDefinition>();
            var sub = new SubscriptionNotificationDefinition
            {
                State = ResourceProviderSubscriptionState.Registered,
                RegistrationDate = string.Empty,
                Properties = "{}".FromJson<Newtonsoft.Json.Linq.JToken>()
            };
            subscriptionCollection.Add(sub);
            return subscriptionCollection;
        }
    }
}
