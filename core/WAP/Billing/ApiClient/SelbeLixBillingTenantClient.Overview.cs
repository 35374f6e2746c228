/*
 * Wraps the tenant Overview controller of the billing service: usage summaries, daily and monthly
 * resource breakdowns, CSV exports, cost by provider or tag, VM summaries, billing cycles and
 * Azure Stack quota data. Every method builds a relative path with CreateTenantOverviewUri, adds a
 * query through CreateRequestUri, sends a GET or a POST with a JSON body on the shared httpClient,
 * checks the reply with EnsureSucessStatusCode and then deserializes the body into the declared
 * type. The only state used is the httpClient and Urls set up by the constructor, so the calls
 * have no required order. The "ForSubscriptions" variants that take subscriptionIdsJson parse that
 * text into a list on the client and post it as the body.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.WAP.Billing.Common;
using Newtonsoft.Json;
using System.Web;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using CostBurnData = SelbeLix.WAP.Billing.Common.DataContracts.CostBurnData;

namespace SelbeLix.WAP.Billing.ApiClient
{
    using AzureStack = SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
    using CostBurnData = SelbeLix.WAP.Billing.Common.DataContracts.CostBurnData;

    public partial class SelbeLixBillingTenantClient
    {
        #region Overview


        /// <summary>
        /// userId is URL-encoded into the query.
        /// </summary>
        public async Task<BillingUsageSummaryListOut> ListOverviewAsync(string subscriptionId, string userId)
        {
            // The path comes from Urls.TenantControllerUrlFormat. CreateRequestUri resolves it
            // against BaseEndpoint using standard relative-URI rules, so the trailing slash on the
            // base and the start of the format decide which base segments are kept.
            string uriString = CreateTenantOverviewUri(subscriptionId, "ListOverview");
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}");

            // ResponseContentRead buffers the whole body before the task completes.
            // EnsureSucessStatusCode can then read the error text, and ReadAsAsync reads from
            // memory.
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            // Any status outside 2xx throws HttpException with code 500, so the read below runs
            // only for successful replies.
            EnsureSucessStatusCode(response);

            // ReadAsAsync picks a formatter from the response content type. A JSON reply is
            // deserialized straight into BillingUsageSummaryListOut.
            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }
        /// <summary>
        /// This is the same summary as ListOverviewAsync, but limited by the posted id list and the
        /// showOnlyForSubscriptions flag.
        /// </summary>
        public async Task<BillingUsageSummaryListOut> ListOverviewForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "ListOverviewForSubscriptions");
            // showOnlyForSubscriptions is formatted as "True" or "False"; the id list goes in the
            // body.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&showOnlyForSubscriptions={showOnlyForSubscriptions}");

            // The AbsoluteUri string passes the escaped URL built by UriBuilder to the string
            // overload. The list is serialized as a JSON array body.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }

        /// <summary>
        /// CostBurnData resolves through the using alias to the DataContracts.CostBurnData
        /// namespace, so CostBurnReportOut is the type from that namespace.
        /// </summary>
        public async Task<CostBurnData.CostBurnReportOut> GenerateCostBurnRateForSubscriptionAsync(string subscriptionId, string userId)
        {
            // This is a plain GET with only userId in the query. The report is built on the
            // server.
            string uriString = CreateTenantOverviewUri(subscriptionId, "GenerateCostBurnRateForSubscription");
            // The query is built by concatenation; userId is URL-encoded.
            var uri = CreateRequestUri(uriString, "userId=" + HttpUtility.UrlEncode(userId));

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CostBurnData.CostBurnReportOut>();
        }

        /// <summary>
        /// Returns the usage history of one subscription, chosen by requestedSubscriptionId rather
        /// than by the path subscription.
        /// </summary>
        public async Task<IEnumerable<BillingSubscriptionUsageSummary>> GetBillingHistoryAsync(string subscriptionId, string requestedSubscriptionId)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "BillingHistory");
            // requestedSubscriptionId selects the history to return. The path subscription only
            // scopes the call.
            var uri = CreateRequestUri(uriString, "requestedSubscriptionId=" + requestedSubscriptionId);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The reply is read as a List and returned as IEnumerable, so callers get a list that
            // is already materialized.
            return await response.Content.ReadAsAsync<List<BillingSubscriptionUsageSummary>>();
        }

        /// <summary>
        /// Daily breakdown for requestedSubscriptionId over the from and to range. Every parameter
        /// goes in the query and no body is sent.
        /// </summary>
        public async Task<IEnumerable<BillingResourceDailySummary>> GetBillingResourceDailySummary(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null)
        {
            // Dates are sent as yyyy-MM-dd, so any time of day is dropped. A value at 23:30 and
            // one at 00:00 on the same day give the same query. A null currency symbol becomes an
            // empty value.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}";
            // EscapeUriString escapes characters such as spaces. It leaves '&' and '=' alone, so
            // the separators survive, but a '&' inside a value still splits the parameter.
            queryString = Uri.EscapeUriString(queryString);

            // The query has already been escaped at this point. CreateRequestUri only assigns it
            // to UriBuilder.Query, which adds the leading '?'.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetBillingResourceDailySummary"), queryString);

            // The string form of the built URI is sent. The result is the same URL the Uri
            // overload would request.
            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // Each element is one BillingResourceDailySummary. The returned list is in the order
            // the server sent it.
            return await response.Content.ReadAsAsync<List<BillingResourceDailySummary>>();
        }

        /// <summary>
        /// The subscription ids arrive as JSON text rather than as a list. Callers must pass a JSON
        /// array of strings such as ["a","b"].
        /// </summary>
        public async Task<IEnumerable<BillingResourceDailySummary>> GetBillingResourceDailySummaryForSubscriptions(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string subscriptionIdsJson, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // Same query shape as GetBillingResourceDailySummary, plus showOnlyForSubscriptions.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}"
                              + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}"; ;
            // The whole query is escaped in one call after concatenation, so the values are never
            // encoded one by one.
            queryString = Uri.EscapeUriString(queryString);

            // Only the action name differs from the plain daily summary path. The id list travels
            // separately in the body.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetBillingResourceDailySummaryForSubscriptions"), queryString);

            // The ids arrive as JSON text and are parsed here. The text "null" yields a null list,
            // which is sent as a JSON null body. Malformed JSON throws before any request is made.
            var subscriptionIdList = JsonConvert.DeserializeObject<List<string>>(subscriptionIdsJson);
            // POST is used so the id list can travel in the body while the filters stay in the
            // query.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingResourceDailySummary>>();
        }

        /// <summary>
        /// Returns per-resource totals for the range. It is a GET with no body, so
        /// showOnlyForSubscriptions has no id list to apply to.
        /// </summary>
        public async Task<IEnumerable<ResourceInstanceOut>> GetResourceSummary(string subscriptionId, string requestedSubscriptionId,
           DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // The query shape is shared with the CSV download methods below, so keep their
            // parameter names in step.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}"
                              + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}"; ;
            // Like the other range calls, this escapes the concatenated query as one string after
            // building it.
            queryString = Uri.EscapeUriString(queryString);

            // CreateTenantOverviewUri and CreateRequestUri are nested here. The result is the same
            // as building the path first and then passing it in.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetResourceSummary"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The reply deserializes into ResourceInstanceOut items, not into the daily summary
            // type.
            return await response.Content.ReadAsAsync<List<ResourceInstanceOut>>();
        }

        /// <summary>
        /// Exports resource usage for the range. The server builds the CSV and returns it wrapped
        /// in CsvDataOut.
        /// </summary>
        public async Task<CsvDataOut> DownloadResourceUsageAsCsv(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // Same parameters as GetResourceSummary. The CSV comes back inside a CsvDataOut
            // object.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}"
                              + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}"; ;
            // EscapeUriString leaves ':' and '/' unescaped. Values containing them reach the
            // server as written.
            queryString = Uri.EscapeUriString(queryString);

            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "DownloadResourceUsageAsCsv"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        /// <summary>
        /// This is the per-user daily CSV export. It is a GET and sends no subscription id list.
        /// </summary>
        public async Task<CsvDataOut> DownloadDailyUsageForUser(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // The query is built exactly as in DownloadResourceUsageAsCsv. Only the action
            // differs.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}"
                              + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}"; ;
            queryString = Uri.EscapeUriString(queryString);

            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "DownloadDailyUsageForUser"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        /// <summary>
        /// This daily CSV export is limited to the subscriptions in subscriptionIdsJson, which must
        /// be valid JSON text.
        /// </summary>
        public async Task<CsvDataOut> DownloadDailyUsageForSubscriptions(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string subscriptionIdsJson, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // The query parameters match DownloadDailyUsageForUser, so both exports take the same
            // filters.
            var queryString = "requestedSubscriptionId=" + requestedSubscriptionId +
                              "&from=" + from.ToString("yyyy-MM-dd") + "&to=" + to.ToString("yyyy-MM-dd") +
                              $"&isUserUsage={isUserUsage}" + $"&currencySymbol={currencySymbol}" + $"&userId={userId}"
                              + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}";
            // The query contains no JSON. The subscription ids are handled separately below.
            queryString = Uri.EscapeUriString(queryString);

            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "DownloadDailyUsageForSubscriptions"), queryString);

            // As in the daily summary call, the JSON id text is parsed on the client and posted as
            // the body.
            var subscriptionIdList = JsonConvert.DeserializeObject<List<string>>(subscriptionIdsJson);
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        /// <summary>
        /// Dates are sent at day precision. The monthly grouping is done on the server, and the
        /// reply uses the same BillingResourceDailySummary type as the daily call.
        /// </summary>
        public async Task<IEnumerable<BillingResourceDailySummary>> GetBillingResourceMonthlySummary(string subscriptionId, string requestedSubscriptionId,
         DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null)
        {
            // The monthly summary still takes full from and to dates; each is cut to yyyy-MM-dd.
            var queryString = $"requestedSubscriptionId={requestedSubscriptionId}&from={from.ToString("yyyy-MM-dd")}&to={to.ToString("yyyy-MM-dd")}&isUserUsage={isUserUsage}&currencySymbol={currencySymbol}&userId={userId}";
            // This query is one interpolated string, unlike the concatenated daily version. The
            // parameters and their order are the same.
            queryString = Uri.EscapeUriString(queryString);

            // The monthly path differs only in its action name. The base, controller and
            // subscription come from CreateTenantOverviewUri.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetBillingResourceMonthlySummary"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingResourceDailySummary>>();
        }

        /// <summary>
        /// The single DateTime month is the only filter. Only its date part is formatted into the
        /// query.
        /// </summary>
        public async Task<List<ProviderBillableCost>> GetCostByProvider(string subscriptionId, DateTime month)
        {
            // Only the date part is sent. Whether the server uses the whole month depends on the
            // server; this code just formats the given day.
            string queryString = $"month={month.ToString("yyyy-MM-dd")}";
            // "month=" followed by a yyyy-MM-dd date contains no characters that need escaping, so
            // this call does not change the text.
            queryString = Uri.EscapeUriString(queryString);

            // The query carries only month. The scope comes from the subscription in the path.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetCostByProvider"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ProviderBillableCost>>();
        }
        /// <summary>
        /// This is the same request shape as GetCostByProvider, with only a different action and
        /// reply type.
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, decimal>>> GetCostByTag(string subscriptionId, DateTime month)
        {
            // As in GetCostByProvider, any time of day in month is dropped.
            string queryString = $"month={month.ToString("yyyy-MM-dd")}";
            queryString = Uri.EscapeUriString(queryString);

            // This is a GET with the month as the only filter, so the reply covers the path
            // subscription.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetCostByTag"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The result maps a string to a further map of string to decimal amounts.
            return await response.Content.ReadAsAsync<Dictionary<string, Dictionary<string, decimal>>>();
        }

        /// <summary>
        /// Monthly summary limited to the posted ids. Like the other ForSubscriptions calls, it
        /// sends showOnlyForSubscriptions in the query.
        /// </summary>
        public async Task<IEnumerable<BillingResourceDailySummary>> GetBillingResourceMonthlySummaryForSubscriptions(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string subscriptionIdsJson, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // The query is split across two interpolated strings. The second part starts with
            // '&to=', so the two join into a valid query.
            var queryString = $"requestedSubscriptionId={requestedSubscriptionId}&from={from.ToString("yyyy-MM-dd")}" +
                              $"&to={to.ToString("yyyy-MM-dd")}&isUserUsage={isUserUsage}&currencySymbol={currencySymbol}&userId={userId}&showOnlyForSubscriptions={showOnlyForSubscriptions}";
            queryString = Uri.EscapeUriString(queryString);

            // Only the action segment distinguishes this from the plain monthly summary path.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetBillingResourceMonthlySummaryForSubscriptions"), queryString);

            // The id list is parsed from JSON and posted as the body, as in the other
            // ForSubscriptions calls.
            var subscriptionIdList = JsonConvert.DeserializeObject<List<string>>(subscriptionIdsJson);
            // The parsed id list is posted as the JSON body, while every filter stays in the
            // query.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingResourceDailySummary>>();
        }

        /// <summary>
        /// This is the per-user monthly CSV export. It is a GET with the full filter set in the
        /// query and no body.
        /// </summary>
        public async Task<CsvDataOut> DownloadMonthlySummaryForUser(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            // The parameter order and names match the monthly summary calls, so the server applies
            // the same filters.
            var queryString = $"requestedSubscriptionId={requestedSubscriptionId}&from={from.ToString("yyyy-MM-dd")}&to={to.ToString("yyyy-MM-dd")}&isUserUsage={isUserUsage}"
                               + $"&currencySymbol={currencySymbol}&userId={userId}" + $"&showOnlyForSubscriptions={showOnlyForSubscriptions}";
            // This escapes the finished query once, as in the other range calls.
            queryString = Uri.EscapeUriString(queryString);

            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "DownloadMonthlySummaryForUser"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        /// <summary>
        /// This monthly CSV export is limited to subscriptionIdsJson. It has the same query shape
        /// as GetBillingResourceMonthlySummaryForSubscriptions.
        /// </summary>
        public async Task<CsvDataOut> DownloadMonthlyUsageForSubscriptions(string subscriptionId, string requestedSubscriptionId,
            DateTime from, DateTime to, bool isUserUsage, string userId, string subscriptionIdsJson, string currencySymbol = null, bool showOnlyForSubscriptions = false)
        {
            var queryString = $"requestedSubscriptionId={requestedSubscriptionId}&from={from.ToString("yyyy-MM-dd")}" +
                              $"&to={to.ToString("yyyy-MM-dd")}&isUserUsage={isUserUsage}&currencySymbol={currencySymbol}&userId={userId}&showOnlyForSubscriptions={showOnlyForSubscriptions}";
            queryString = Uri.EscapeUriString(queryString);

            // The action is "DownloadMonthlySummaryForSubscriptions" while the method name says
            // Usage. The server route is the string shown here.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "DownloadMonthlySummaryForSubscriptions"), queryString);

            // There is no empty check here, so an empty or null string fails in Json.NET before
            // the POST.
            var subscriptionIdList = JsonConvert.DeserializeObject<List<string>>(subscriptionIdsJson);
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        /// <summary>
        /// This is the only call that takes both subscriptionIdsJson and an optional list. The JSON
        /// text is optional here, unlike in the other ForSubscriptions calls.
        /// </summary>
        public async Task<List<VMSummaryOut>> GetVMSummary(string subscriptionId, string userId, DateTime month, string subscriptionIdsJson, List<string> subscriptionIdList = null)
        {
            // uriQueryString holds the relative controller path. The query is built separately
            // below.
            string uriQueryString = CreateTenantOverviewUri(subscriptionId, "GetVMSummary");
            // isAdmin is always false from this tenant client. The subscription id is also
            // repeated in the query.
            string queryString = $"subscriptionId={subscriptionId}&userId={HttpUtility.UrlEncode(userId)}&month={month.ToString("yyyy-MM-dd")}&isAdmin=false";
            // The month is cut to yyyy-MM-dd, as in the cost calls. userId is URL-encoded, while
            // the subscription id is inserted as given.
            var uri = CreateRequestUri(uriQueryString, queryString);

            // A non-empty JSON string takes priority and replaces any list passed in. When it is
            // null or empty, the supplied list, which may be null, is posted instead.
            if (!subscriptionIdsJson.IsNullOrEmpty())
            {
                subscriptionIdList = JsonConvert.DeserializeObject<List<string>>(subscriptionIdsJson);
            }

            // If both inputs are null or empty, the list posted is the null default.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            // The reply is read as List of VMSummaryOut. The order is as the server returned it.
            return await response.Content.ReadAsAsync<List<VMSummaryOut>>();
        }

        /// <summary>
        /// Returns the column names for CSV exports. The subscription id is the only input.
        /// </summary>
        public async Task<List<string>> GetCsvColumnOrder(string subscriptionId)
        {
            // The subscription id is escaped as part of the query and also placed in the path.
            string queryString = Uri.EscapeUriString("subscriptionId=" + subscriptionId);

            // The same subscription id scopes the path and is repeated as the only query
            // parameter.
            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetCsvColumnOrder"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }

        /// <summary>
        /// This uses the same request shape as GetCsvColumnOrder and returns the default CSV
        /// settings object.
        /// </summary>
        public async Task<DefaultCsvSettingsOut> GetDefaultCsvSettings(string subscriptionId)
        {
            // Escaping covers only characters EscapeUriString treats as unsafe. A subscription id
            // containing '&' would still split the query.
            string queryString = Uri.EscapeUriString("subscriptionId=" + subscriptionId);

            var uri = CreateRequestUri(CreateTenantOverviewUri(subscriptionId, "GetDefaultCsvSettings"), queryString);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DefaultCsvSettingsOut>();
        }

        /// <summary>
        /// Column order for the VM summary export. No subscription query parameter is sent, unlike
        /// GetCsvColumnOrder.
        /// </summary>
        public async Task<List<string>> GetCsvColumnOrderForVMSummary(string subscriptionId)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetCsvColumnOrderForVMSummary");
            // An empty query string gives a URL with no query part.
            var uri = CreateRequestUri(uriString, "");

            // The Uri object is passed here rather than AbsoluteUri. The request goes to the same
            // URL.
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }

        /// <summary>
        /// The whole metric request object is posted as JSON. No query parameters are added.
        /// </summary>
        public async Task<List<ResourceMetricResponse>> GetResourceUsageMetricsAsync(string subscriptionId, MeteredResourceMetricRequest input)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetResourceUsageMetrics");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            // Each requested metric comes back as a ResourceMetricResponse in the returned list.
            return await response.Content.ReadAsAsync<List<ResourceMetricResponse>>();
        }

        /// <summary>
        /// emailId is URL-encoded with HttpUtility. For example, "a+b@x" becomes "a%2bb%40x", so
        /// '+' is not read back as a space.
        /// </summary>
        public async Task<TenantBillingProviderInfo> GetBillingProviderInfoAsync(string subscriptionId, string emailId)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetBillingProviderInfo");
            var uri = CreateRequestUri(uriString, $"emailId={HttpUtility.UrlEncode(emailId)}");

            // This is a GET with the encoded emailId as the only query value.
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantBillingProviderInfo>();
        }

        /// <summary>
        /// The billing cycle parameters come from BillingCyclePeriodInput instead of from separate
        /// date arguments.
        /// </summary>
        public async Task<BillingUsageSummaryListOut> ListBillingHistoryAsync(string subscriptionId, string userId, BillingCyclePeriodInput billingCycle)
        {
            // AsQueryString supplies the billing cycle parameters. They are appended after userId
            // with '&'.
            var queryString = billingCycle.AsQueryString();

            string uriString = CreateTenantOverviewUri(subscriptionId, "ListBillingHistory");
            // The '&' is always inserted. If AsQueryString returns an empty string, the URL ends
            // with a trailing '&'.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&{queryString}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }
        /// <summary>
        /// This combines the billing-cycle query with a posted id list. Three sources of filters
        /// feed one request.
        /// </summary>
        public async Task<BillingUsageSummaryListOut> ListBillingHistoryForSubscriptionsAsync(
            string subscriptionId, string userId,
            BillingCyclePeriodInput billingCycle,
            List<string> subscriptionIdList,
            bool showOnlyForSubscriptions = false)
        {
            // The cycle parameters are produced before the path is built. Their text is appended
            // unchanged.
            var queryString = billingCycle.AsQueryString();

            string uriString = CreateTenantOverviewUri(subscriptionId, "ListBillingHistoryForSubscriptions");
            // The cycle parameters come last, after showOnlyForSubscriptions.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&showOnlyForSubscriptions={showOnlyForSubscriptions}&{queryString}");

            // The id list goes in the body, so the query holds only userId, the flag and the cycle
            // parameters.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }

        /// <summary>
        /// Lists the billing cycle periods available to the user. Callers can feed one back as a
        /// BillingCyclePeriodInput to ListBillingHistoryAsync.
        /// </summary>
        public async Task<IEnumerable<BillingCyclePeriod>> GetBillingCyclesAsync(string subscriptionId, string userId)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetBillingCycles");
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The periods are read into a List and returned as IEnumerable.
            return await response.Content.ReadAsAsync<List<BillingCyclePeriod>>();
        }
        /// <summary>
        /// The subscription ids go in the body. The flag and userId go in the query.
        /// </summary>
        public async Task<IEnumerable<BillingCyclePeriod>> GetBillingCyclesForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            // The query matches the other ForSubscriptions list calls. The id list follows in the
            // body.
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetBillingCyclesForSubscriptions");
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&showOnlyForSubscriptions={showOnlyForSubscriptions}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingCyclePeriod>>();
        }

        /// <summary>
        /// Returns the filter choices used by the Azure Stack quota views for the posted
        /// subscriptions.
        /// </summary>
        public async Task<TenantAzureStackQuotaFilterOut> GetTenantFiltersForAzureStackQuota(string subscriptionId, List<string> subscriptionIdList)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetTenantFiltersForAzureStackQuota");
            var uri = CreateRequestUri(uriString);

            // Only the subscription id list is sent; there are no query parameters.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantAzureStackQuotaFilterOut>();
        }

        /// <summary>
        /// The quota export takes one input object as the JSON body. The namespace is fully
        /// qualified even though an AzureStack alias is declared above.
        /// </summary>
        public async Task<CsvDataOut> DownloadAzureStackQuotaMonthlySummaryForSubscriptions(string subscriptionId, Common.DataContracts.AzureStack.AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "DownloadAzureStackQuotaMonthlySummaryForSubscriptions");
            var uri = CreateRequestUri(uriString);

            // No query is added. Every filter for the export travels inside
            // azureStackQuotaOverviewIn.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaOverviewIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CsvDataOut>();
        }
        /// <summary>
        /// This takes the same input type as the CSV export but returns a list of
        /// AzureStackQuotaOverviewOut rows instead of CSV text.
        /// </summary>
        public async Task<List<Common.DataContracts.AzureStack.AzureStackQuotaOverviewOut>> GetAzureStackQuotaOverviewForSubscriptions(string subscriptionId, Common.DataContracts.AzureStack.AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetAzureStackQuotaOverviewForSubscriptions");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaOverviewIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<Common.DataContracts.AzureStack.AzureStackQuotaOverviewOut>>();
        }

        /// <summary>
        /// The trend for one subscription is requested with its own AzureStackQuotaTrendIn body.
        /// </summary>
        public async Task<List<Common.DataContracts.AzureStack.AzureStackQuotaTrendOut>> GetAzureStackQuotaTrendForSubscription(string subscriptionId, Common.DataContracts.AzureStack.AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            string uriString = CreateTenantOverviewUri(subscriptionId, "GetAzureStackQuotaTrendForSubscription");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaTrendIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<Common.DataContracts.AzureStack.AzureStackQuotaTrendOut>>();
        }

        /// <summary>
        /// Every overview call goes through the TenantOverviewPath controller.
        /// </summary>
        private string CreateTenantOverviewUri(string subscriptionId, string action)
        {
            // Urls is set by the constructor in use. The basic-auth constructor builds it with
            // true and the others with false, so the resulting path shape depends on how the
            // client was created.
            return CreateTenantUri(subscriptionId, Urls.TenantOverviewPath, action);
        }
        #endregion
    }
}
