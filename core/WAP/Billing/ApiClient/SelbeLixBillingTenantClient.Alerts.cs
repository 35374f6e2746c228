/*
 * Wraps the billing service's tenant notification and feature endpoints as typed HTTP calls. Every
 * notification method passes the subscription id and an action name to CreateNotificationsUri,
 * which fills the shared tenant URL format with the "Notifications" controller. CreateRequestUri
 * then joins that path to the base endpoint and adds any query text. Each call sends one GET, POST
 * or DELETE on the shared httpClient and passes the response to EnsureSucessStatusCode before
 * reading the body. That way a failed call throws HttpException before any deserialization is
 * tried. The feature lookup follows the same path but blocks on the tasks instead of awaiting
 * them.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Portal Tenant APIs
    /// </summary>
    public partial class SelbeLixBillingTenantClient
    {
        /// <summary>
        /// Controller segment that CreateNotificationsUri puts into every notification URL, so
        /// changing it moves all notification calls at once.
        /// </summary>
        public const string TenantNotificationsBasePath = "Notifications";


        #region Notifications

        /// <summary>
        /// Fetches one user's rules with a GET. The JSON array is read into a List, and that List
        /// is returned as IEnumerable.
        /// </summary>
        public async Task<IEnumerable<NotificationRuleOut>> ListNotificationRulesAsync(string subscriptionId, string userId)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ListRules");
            // userId is URL-encoded into the query.
            string queryString = string.Format("userId={0}", System.Web.HttpUtility.UrlEncode(userId));
            var uri = CreateRequestUri(uriString, queryString);

            // ResponseContentRead makes the await finish only after the whole body is buffered, so
            // the later ReadAsAsync does not wait on the network.
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<NotificationRuleOut>>();
        }
        /// <summary>
        /// Fetches the rule definitions for the subscription. Only the path identifies the request;
        /// no query string is sent.
        /// </summary>
        public async Task<IEnumerable<NotificationRuleDefinitionOut>> GetNotificationRuleDefinitionsAsync(string subscriptionId)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "GetRuleDefinitions");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<NotificationRuleDefinitionOut>>();
        }
        /// <summary>
        /// userId goes in the query, and the subscription ids form the JSON body. An empty list is
        /// still posted, as [].
        /// </summary>
        public async Task<IEnumerable<NotificationRuleOut>> ListNotificationRulesForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIdList)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ListRulesForSubscriptions");
            var uri = CreateRequestUri(uriString, $"userId={System.Web.HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<IEnumerable<NotificationRuleOut>>();
        }
        /// <summary>
        /// Sends the rule as the JSON body and returns nothing. Success shows only as the absence
        /// of an exception from EnsureSucessStatusCode.
        /// </summary>
        public async Task AddNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "AddRule");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same request shape as AddNotificationRuleAsync. Only the action name "UpdateRule"
        /// differs.
        /// </summary>
        public async Task UpdateNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "UpdateRule");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Uses HTTP DELETE with the id in the query. For example, id 42 gives "id=42".
        /// DeleteNotificationAsync instead POSTs its id as the body.
        /// </summary>
        public async Task DeleteNotificationRuleAsync(string subscriptionId, long id)
        {
            string queryString = string.Format("id={0}", id);
            string uriString = CreateNotificationsUri(subscriptionId, "DeleteRule");
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.DeleteAsync(uri.AbsoluteUri);
            EnsureSucessStatusCode(response);
        }

        public async Task ClearAllAlertRulesAsync(string subscriptionId)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ClearAllAlertRules");
            var uri = CreateRequestUri(uriString);

            // The subscription id is already in the path and is also posted as a JSON string body,
            // so the body is the quoted id.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionId);
            EnsureSucessStatusCode(response);
        }

        public async Task ClearAllNotificationsAsync(string subscriptionId)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ClearAllNotifications");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionId);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteNotificationAsync(string subscriptionId, long id)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "DeleteNotification");
            var uri = CreateRequestUri(uriString);

            // The whole JSON body is the bare number, for example 7. No wrapping object is sent.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, id);
            EnsureSucessStatusCode(response);
        }

        public async Task DismissNotificationAsync(string subscriptionId, long id)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "DismissNotification");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// userId may be null. HttpUtility.UrlEncode(null) returns null, which string.Format writes
        /// as empty, so the query becomes "userId=".
        /// </summary>
        public async Task<IEnumerable<NotificationEvent>> ListNotificationsOutboxAsync(string subscriptionId, string userId = null)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ListOutbox");
            string queryString = string.Format("userId={0}", System.Web.HttpUtility.UrlEncode(userId));
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<NotificationEvent>>();
        }

        public async Task<IEnumerable<NotificationEvent>> ListNotificationsForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIdList)
        {
            string uriString = CreateNotificationsUri(subscriptionId, "ListNotificationsForSubscriptions");
            var uri = CreateRequestUri(uriString, $"userId={System.Web.HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<IEnumerable<NotificationEvent>>();
        }

        /// <summary>
        /// Single place that binds the notifications controller to CreateTenantUri. Every
        /// notification method depends on it.
        /// </summary>
        private string CreateNotificationsUri(string subscriptionId, string action)
        {
            return CreateTenantUri(subscriptionId, TenantNotificationsBasePath, action);
        }

        #endregion

        #region Features
        /// <summary>
        /// Contains no await. It runs the blocking GetEnabledFeatures on the caller's thread and
        /// returns a task that is already complete; any exception is stored in that task.
        /// </summary>
        public async Task<Common.License.ProductFeatures> GetEnabledFeaturesForTenant(string subscriptionId, string userId)
        {
            return GetEnabledFeatures(subscriptionId, userId);
        }

        /// <summary>
        /// Blocking variant of the feature lookup. The request goes to the "Main" controller, not
        /// to "Notifications".
        /// </summary>
        public Common.License.ProductFeatures GetEnabledFeatures(string subscriptionId, string userId)
        {

            string uriString = CreateTenantUri(subscriptionId, "Main", "GetEnabledFeatures");
            var uri = CreateRequestUri(uriString, "userId=" + System.Web.HttpUtility.UrlEncode(userId));

            var task = httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            // Wait blocks the calling thread. If the HTTP call fails, the exception arrives
            // wrapped in an AggregateException, while a non-success status still throws
            // HttpException from EnsureSucessStatusCode.
            task.Wait();
            var response = task.Result;
            EnsureSucessStatusCode(response);
            var productFeatures = response.Content.ReadAsAsync<Common.License.ProductFeatures>();
            // Deserialization is also awaited by blocking, so a malformed body surfaces wrapped in
            // an AggregateException.
            productFeatures.Wait();
            return productFeatures.Result;
        }
        #endregion
    }
}
