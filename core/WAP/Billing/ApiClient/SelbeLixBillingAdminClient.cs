/*
 * Wraps each admin action of the billing service in one async method. The method builds a request
 * URI from RegisteredPath plus a "controller/action" route, sends it with the base class's
 * httpClient, runs EnsureSucessStatusCode on the response and, when a result is expected, reads
 * the body with ReadAsAsync into the declared type. The constructor fixes RegisteredPath and Urls
 * once. It uses "services/" plus the registered service name for the handler and URL-only forms,
 * or "admin" for the user-name/password forms, and every later call inherits that prefix. Scalars
 * travel as query parameters, each converted with the invariant culture and URL-encoded. Complex
 * inputs go as JSON bodies by POST or PUT, and filter models are flattened into query strings by
 * ToQueryString.
 */
using SelbeLix.WAP.Billing.ApiClient.Admin;
using Microsoft.WindowsAzure.Management;
using Microsoft.WindowsAzure.Management.Models;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using Newtonsoft.Json;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Billing.AppSettings.Utilities;
using SelbeLix.Billing.Contracts;
using SelbeLix.Csp.Common.Models;
using SelbeLix.License;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Pricing;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.WAP.Billing.ApiClient.OperationsData;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using DeploymentInfoOut = SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Admin APIs of the billing service: each call reaches the action of the same name on the
    /// billing API's admin routes (admin/{controller}/{action}), through the WAP admin API's
    /// service path when a handler is given, or directly under "admin" with basic credentials.
    /// </summary>
    public partial class SelbeLixBillingAdminClient : SelbeLixBillingTenantClient
    {
        /// <summary>
        /// Static and hidden with new. Code that reaches the client through a
        /// SelbeLixBillingTenantClient reference still binds to the base class's member. The
        /// constructors here feed this value into RegisteredPath and Urls.
        /// </summary>
        public static new string RegisteredServiceName => Constants.RegisteredServiceName;

        /// <summary>
        /// Assigned only in the constructors and hidden with new, so only references typed as this
        /// class see the admin URL set. UpdateCspUsageRecordProcessorSettings is the one call in
        /// this file that takes its route from here instead of from a literal.
        /// </summary>
        public new AdminRequestUrls Urls { get; private set; }

        /// <summary>
        /// Prefix of every route in this class. Because it hides the base property with new,
        /// base-class code that reads RegisteredPath gets the base value, not this one. Calls here
        /// always use this one.
        /// </summary>
        public new string RegisteredPath { get; private set; }

        /// <summary>
        /// Only the URLs: a client that sends nothing, for building addresses.
        /// </summary>
        public SelbeLixBillingAdminClient()
            : base(new Uri("http://localhost/"), (string)null)
        {
            // Builds the same relative prefix as the handler constructor, so addresses taken from
            // Urls match the paths a handler-based client would request.
            RegisteredPath = "services/" + RegisteredServiceName;
            Urls = new AdminRequestUrls(RegisteredServiceName, RegisteredPath);
        }

        /// <summary>
        /// Handler form: the handler is handed to the base class unchanged, and routes are prefixed
        /// with "services/" and the registered service name.
        /// </summary>
        public SelbeLixBillingAdminClient(Uri baseEndpoint, MessageProcessingHandler handler)
            : base(baseEndpoint, handler)
        {
            RegisteredPath = "services/" + RegisteredServiceName;
            Urls = new AdminRequestUrls(RegisteredServiceName, RegisteredPath);
        }

        /// <summary>
        /// Unpacks the credential object into the user-name/password overload. A null creds throws
        /// NullReferenceException while the constructor arguments are evaluated, before any base
        /// constructor runs.
        /// </summary>
        public SelbeLixBillingAdminClient(Uri baseEndpoint, SelbeLixBillingApiAccountCreds creds)
            : this(baseEndpoint, creds.UserName, creds.Password)
        {
        }

        /// <summary>
        /// Credential form: routes sit directly under "admin", and Urls is built with an empty
        /// service name to match that shorter path. The optional timeout is passed to the base
        /// class as given, including null.
        /// </summary>
        public SelbeLixBillingAdminClient(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
            : base(baseEndpoint, userName, password, null, timeout)
        {
            RegisteredPath = "admin";
            Urls = new AdminRequestUrls(string.Empty, RegisteredPath);
        }

        public async Task ActivateOnline(ActivationInfoIn input)
        {
            // Activation info goes as the JSON body. No result is read, so only the status check
            // tells the caller whether activation was accepted.
            var uri = CreateRequestUri(RegisteredPath + "/License/ActivateOnline", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task AddAppSetting(AppSettingInfo input)
        {
            var uri = CreateRequestUri(RegisteredPath + "/settings/AddAppSetting", "");
            // Uses PUT rather than POST, unlike most add calls in this client; the setting is sent
            // whole as JSON.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Add, update and delete of exclusive credits all send the same
            // ExclusiveSubscriptionCreditsIn body by POST; only the action name tells the server
            // which operation to run.
            var uri = CreateRequestUri(RegisteredPath + "/ExclusiveSubscriptionCredits/AddExclusiveSubscriptionCredits", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, creditsIn);
            EnsureSucessStatusCode(response);
        }

        public async Task AddMeteredPricingData(MeteredResourcePricing pricingData)
        {
            // Sends the same MeteredResourcePricing type that UpdateMeteredPricingData sends, so
            // one object can be added and later updated.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/AddMeteredPricingData", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, pricingData);
            EnsureSucessStatusCode(response);
        }

        public async Task<bool> AddNewPropertyForAllAzureStackMeters(int profileId, string key, string value)
        {
            // All three values travel in the query of a GET and are URL-encoded one by one, so a
            // value "a b&c" is sent as "a+b%26c" and cannot break the query apart. A null key or
            // value becomes an empty parameter such as "key=".
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/AddNewPropertyForAllAzureStackMeters", $"profileId={HttpUtility.UrlEncode(Convert.ToString(profileId, CultureInfo.InvariantCulture))}&key={HttpUtility.UrlEncode(Convert.ToString(key, CultureInfo.InvariantCulture))}&value={HttpUtility.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            // The server's answer is read back as a bool and returned unchanged.
            return await response.Content.ReadAsAsync<bool>();
        }

        public async Task AddNotificationRuleAsync(NotificationRuleIn input)
        {
            // The method name and the action differ: the request goes to Notifications/AddRule.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/AddRule", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task AddPricingProfile(PricingProfile pricingData)
        {
            // Posts the profile object whole; ClonePricingProfile and ImportPricingProfileAsync
            // are the other ways a profile is created here.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/AddPricingProfile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, pricingData);
            EnsureSucessStatusCode(response);
        }

        public async Task AddSubscriptionProperties(SubscriptionPropertiesIn input)
        {
            // Although it sets subscription properties, this action lives under the Invoice
            // controller.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/AddSubscriptionProperties", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task AddUserCredits(UserCreditsInfo credit)
        {
            // Shares UserCreditsInfo with UpdateUserCredits; the action name decides between
            // insert and change.
            var uri = CreateRequestUri(RegisteredPath + "/UserCredits/AddUserCredits", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, credit);
            EnsureSucessStatusCode(response);
        }

        public async Task<string> ApproveCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            // Both ids are query parameters of a GET. A null id is sent as an empty value
            // ("subscriptionId="), not left out.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/ApproveCspCustomerSignupRequest", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&customerTenantId={HttpUtility.UrlEncode(Convert.ToString(customerTenantId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            // The server's reply is read through ReadAsAsync as a single string.
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task ApproveInvoice(long invoiceId)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ApproveInvoice", "");
            // The bare id is the whole JSON body, so invoice 42 is posted as the text 42 with an
            // empty query.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
        }

        public async Task ApproveInvoices(long[] invoiceIds)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ApproveInvoices", "");
            // The ids go as one JSON array, so {1, 2, 3} is sent as [1,2,3]. An empty array still
            // makes a request, with body [].
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceIds);
            EnsureSucessStatusCode(response);
        }

        public async Task<string> ApproveSignupRequest(long id)
        {
            // Approval is requested by GET with the long id in the query. The reply is read as a
            // string.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/ApproveSignupRequest", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task ApproveUserInvoice(long invoiceId)
        {
            // Counterpart of ApproveInvoice for user invoices: same bare-id body, separate action.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ApproveUserInvoice", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
        }

        public async Task ApproveUserInvoices(long[] invoiceIds)
        {
            // Counterpart of ApproveInvoices for user invoices; the id array is serialized the
            // same way.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ApproveUserInvoices", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceIds);
            EnsureSucessStatusCode(response);
        }

        public async Task CancelDeploymentAsync(int id)
        {
            // The id rides in the query while the body is an empty object, so the POST carries the
            // JSON text {} instead of no content.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/CancelDeployment", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, new object());
            EnsureSucessStatusCode(response);
        }

        public async Task ClearAllAlertRulesAsync()
        {
            // Clearing is requested by GET with no parameters, and the body of the response is not
            // read.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/ClearAllAlertRules", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
        }

        public async Task ClearAllNotificationsAsync()
        {
            // Same shape as ClearAllAlertRulesAsync but a separate action on the same controller.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/ClearAllNotifications", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
        }

        public async Task<IMeteredResourcePricingData> CloneMeteredPricingData(long id)
        {
            // The copy is read as the concrete MeteredResourcePricingOut, because an interface
            // cannot be a deserialization target. It is then returned through the
            // IMeteredResourcePricingData interface.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/CloneMeteredPricingData", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<MeteredResourcePricingOut>();
        }

        public async Task<PricingProfile> ClonePricingProfile(int id, string newDisplayName)
        {
            // The new display name is URL-encoded, so spaces arrive as "+". The cloned profile
            // comes back in the body.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/ClonePricingProfile", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}&newDisplayName={HttpUtility.UrlEncode(Convert.ToString(newDisplayName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<PricingProfile>();
        }

        public async Task CollectSimpleUsage(string subscriptionId, string provider, string service, DateTime startTime, DateTime endTime, string resourceName, string meterName, decimal meterValue, string resourceId = null)
        {
            // Every value goes in the query with the invariant culture. DateTimes take the
            // invariant general pattern MM/dd/yyyy HH:mm:ss and, once encoded, slashes become %2f,
            // the space becomes "+" and colons become %3a. meterValue 1.5m is sent as "1.5" on any
            // machine, and a null resourceId becomes "resourceId=".
            var uri = CreateRequestUri(RegisteredPath + "/CustomUsageCollector/CollectSimpleUsage", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&provider={HttpUtility.UrlEncode(Convert.ToString(provider, CultureInfo.InvariantCulture))}&service={HttpUtility.UrlEncode(Convert.ToString(service, CultureInfo.InvariantCulture))}&startTime={HttpUtility.UrlEncode(Convert.ToString(startTime, CultureInfo.InvariantCulture))}&endTime={HttpUtility.UrlEncode(Convert.ToString(endTime, CultureInfo.InvariantCulture))}&resourceName={HttpUtility.UrlEncode(Convert.ToString(resourceName, CultureInfo.InvariantCulture))}&meterName={HttpUtility.UrlEncode(Convert.ToString(meterName, CultureInfo.InvariantCulture))}&meterValue={HttpUtility.UrlEncode(Convert.ToString(meterValue, CultureInfo.InvariantCulture))}&resourceId={HttpUtility.UrlEncode(Convert.ToString(resourceId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
        }

        public async Task CollectUsageRecord(UsageRecord record)
        {
            var uri = CreateRequestUri(RegisteredPath + "/CustomUsageCollector/CollectUsageRecord", "");
            // Body form of usage collection: the whole UsageRecord is posted as JSON instead of
            // being spread over query parameters as in CollectSimpleUsage.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, record);
            EnsureSucessStatusCode(response);
        }

        public async Task<TrialLicenseInfoOut> ConfirmEmailForLicense(EmailConfirmationInfoIn input, string userName)
        {
            // Mixes both channels: userName in the query string and the confirmation details as
            // the JSON body.
            var uri = CreateRequestUri(RegisteredPath + "/License/ConfirmEmailForLicense", $"userName={HttpUtility.UrlEncode(Convert.ToString(userName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<TrialLicenseInfoOut>();
        }

        public async Task<string> DeleteCspCustomerProfile(string subscriptionId, string customerTenantId)
        {
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/DeleteCspCustomerProfile", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&customerTenantId={HttpUtility.UrlEncode(Convert.ToString(customerTenantId, CultureInfo.InvariantCulture))}");
            // Uses HTTP DELETE with both ids in the query string, and reads the string reply.
            var response = await httpClient.DeleteAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task DeleteExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Deletion goes by POST with a credits body rather than by HTTP DELETE, because the
            // server needs the whole object.
            var uri = CreateRequestUri(RegisteredPath + "/ExclusiveSubscriptionCredits/DeleteExclusiveSubscriptionCredits", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, creditsIn);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteMeteredPricingData(long id)
        {
            // A real HTTP DELETE with the id in the query; no reply body is read.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/DeleteMeteredPricingData", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.DeleteAsync(uri);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteSubscriptionProperty(SubscriptionPropertiesOut subProps)
        {
            // Posts the whole SubscriptionPropertiesOut to DeleteSubscriptionPropertyById on the
            // ExclusiveSubscriptionCredits controller.
            var uri = CreateRequestUri(RegisteredPath + "/ExclusiveSubscriptionCredits/DeleteSubscriptionPropertyById", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subProps);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteNotificationAsync(long id)
        {
            // The notification id is the bare JSON body, as in ApproveInvoice.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/DeleteNotification", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, id);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteNotificationRuleAsync(long id)
        {
            // Deletes a rule, not a notification: same bare-id body, action DeleteRule.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/DeleteRule", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, id);
            EnsureSucessStatusCode(response);
        }

        public async Task<string> DeletePricingProfile(int id)
        {
            // HTTP DELETE with the id in the query, and a string read back from the reply.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/DeletePricingProfile", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.DeleteAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> DeleteUserProfile(long id)
        {
            // HTTP DELETE keyed by a long id; the reply is read as a string.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/DeleteUserProfile", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.DeleteAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task DismissNotificationAsync(long id)
        {
            // Dismissal posts the bare id as the body, like DeleteNotificationAsync, but hits a
            // separate action.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/DismissNotification", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, id);
            EnsureSucessStatusCode(response);
        }

        public async Task<CsvDataOut> DownloadAddOnMonthlySummaryAsCsv(int year, int month)
        {
            // Year and month are plain integers, so month 3 is sent as "3" without zero padding.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/DownloadAddOnMonthlySummaryAsCsv", $"year={HttpUtility.UrlEncode(Convert.ToString(year, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        public async Task<CsvDataOut> DownloadAzureStackQuotaMonthlySummary(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // Sends the same filter type as GetAzureStackQuotaOverviewForSubscriptions, by POST,
            // but asks for CSV output.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/DownloadAzureStackQuotaMonthlySummary", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaOverviewIn);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        public async Task<CsvDataOut> DownloadDailyUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage = false)
        {
            // Booleans become "True" or "False" through the invariant culture.
            // isOverallDetailedUsage defaults to false and is therefore always sent, as "False"
            // when omitted.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/DownloadDailyUsage", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&year={HttpUtility.UrlEncode(Convert.ToString(year, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}&currencySymbol={HttpUtility.UrlEncode(Convert.ToString(currencySymbol, CultureInfo.InvariantCulture))}&isOverallUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallUsage, CultureInfo.InvariantCulture))}&isOverallDetailedUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallDetailedUsage, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            // The CSV comes back wrapped in CsvDataOut, not as a raw text stream.
            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        public async Task<InvoicePDF> DownloadInvoiceAsync(long invoiceId)
        {
            // The invoice id goes in the query of a GET, and the document is read into InvoicePDF.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/DownloadInvoice", $"invoiceId={HttpUtility.UrlEncode(Convert.ToString(invoiceId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<InvoicePDF>();
        }

        public async Task<CsvDataOut> DownloadMonthUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            // Same parameters as DownloadDailyUsage, but here isOverallDetailedUsage has no
            // default and must be given.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/DownloadMonthUsage", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&year={HttpUtility.UrlEncode(Convert.ToString(year, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}&currencySymbol={HttpUtility.UrlEncode(Convert.ToString(currencySymbol, CultureInfo.InvariantCulture))}&isOverallUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallUsage, CultureInfo.InvariantCulture))}&isOverallDetailedUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallDetailedUsage, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        public async Task<CsvDataOut> DownloadSubscriptionSummaryForMonth(int year, int month)
        {
            // Monthly subscription summary as CSV; year and month are formatted as plain integers.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/DownloadSubscriptionSummaryForMonth", $"year={HttpUtility.UrlEncode(Convert.ToString(year, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CsvDataOut>();
        }

        public async Task<InvoiceUserPDF> DownloadUserInvoiceAsync(long invoiceId)
        {
            // User-invoice counterpart of DownloadInvoiceAsync, read into InvoiceUserPDF.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/DownloadUserInvoice", $"invoiceId={HttpUtility.UrlEncode(Convert.ToString(invoiceId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<InvoiceUserPDF>();
        }

        public async Task<FormulaOut> EvaluateCustomrFormula(string formula)
        {
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/EvaluateCustomFormula", "");
            // Wraps the raw formula text in a FormulaIn before posting. The action is
            // EvaluateCustomFormula, spelled differently from this method.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, new FormulaIn { Formula = formula });
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<FormulaOut>();
        }

        public async Task<FormulaOut> EvaluateUnitMultiplierFormula(string formula)
        {
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/EvaluateUnitMultiplierFormula", "");
            // Same FormulaIn wrapping as the custom-formula call, sent to a separate evaluation
            // action.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, new FormulaIn { Formula = formula });
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<FormulaOut>();
        }

        public async Task<PricingProfileExportOut> ExportPricingProfileAsync(int id)
        {
            // The export is fetched by GET with the profile id and read into
            // PricingProfileExportOut.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/ExportPricingProfile", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<PricingProfileExportOut>();
        }

        public async Task<string> ExtendTrialLicense(ActivationInfoIn input)
        {
            var uri = CreateRequestUri(RegisteredPath + "/License/ExtendTrialLicense", "");
            // Takes the same ActivationInfoIn as ActivateOnline, but reads a string reply.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<ActivationTextOut> GenerateActivationText(ActivationInfoIn input)
        {
            var uri = CreateRequestUri(RegisteredPath + "/License/GenerateActivationText", "");
            // Also takes ActivationInfoIn; here the result is read as ActivationTextOut.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ActivationTextOut>();
        }

        public async Task<List<AddOnSummaryOut>> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            // The whole query comes from ToQueryString, so only billing-cycle properties that are
            // not null are sent, each under its own property name.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetAddOnSummaryForMonth", $"{ToQueryString(billingCycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<AddOnSummaryOut>>();
        }

        public async Task<AdminSettingsGroup> GetAdminSettingsGroup()
        {
            // Fetches the admin settings group with a parameterless GET.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetAdminSettingsGroup", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AdminSettingsGroup>();
        }

        public async Task<ICollection<AgentLogInfo>> GetAgentLogs()
        {
            // Sends the same request as GetAgentLogsAync; both read the Agent/GetAgentLogs route
            // into an ICollection.
            var uri = CreateRequestUri(RegisteredPath + "/Agent/GetAgentLogs", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ICollection<AgentLogInfo>>();
        }

        public async Task<ICollection<AgentLogInfo>> GetAgentLogsAync()
        {
            // Identical request to GetAgentLogs: same route, verb and result type.
            var uri = CreateRequestUri(RegisteredPath + "/Agent/GetAgentLogs", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ICollection<AgentLogInfo>>();
        }

        public async Task<ICollection<AgentInfo>> GetAgents()
        {
            // Lists agents from the same Agent controller that serves the logs.
            var uri = CreateRequestUri(RegisteredPath + "/Agent/GetAgents", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ICollection<AgentInfo>>();
        }

        public async Task<List<BasePricingProfileMappingDataOut>> GetAllActivePricingProfilesWithMapping()
        {
            // Returns BasePricingProfileMappingDataOut like GetAllProfileMappings, but comes from
            // the PricingProfile controller instead of BasePricingProfileMapping.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/GetAllActivePricingProfilesWithMapping", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BasePricingProfileMappingDataOut>>();
        }

        public async Task<List<CspCustomerProfileOut>> GetAllCspCustomerProfiles()
        {
            // Parameterless GET for every CSP customer profile.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/GetAllCspCustomerProfiles", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CspCustomerProfileOut>>();
        }

        public async Task<List<CspCustomerInformationOut>> GetAllCspCustomerSubscriptions()
        {
            // Parameterless GET for CSP customer subscriptions, read into
            // CspCustomerInformationOut.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/GetAllCspCustomerSubscriptions", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CspCustomerInformationOut>>();
        }

        public async Task<List<BasePricingProfileMappingDataOut>> GetAllProfileMappings()
        {
            // The full mapping list from the BasePricingProfileMapping controller.
            var uri = CreateRequestUri(RegisteredPath + "/BasePricingProfileMapping/GetAllProfileMappings", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BasePricingProfileMappingDataOut>>();
        }

        public async Task<List<AzureStackQuotaOverviewOut>> GetAzureStackQuotaOverviewForSubscriptions(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetAzureStackQuotaOverviewForSubscriptions", "");
            // A read that goes by POST, so the filter object travels as the JSON body instead of
            // in the query.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaOverviewIn);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<AzureStackQuotaOverviewOut>>();
        }

        public async Task<List<AzureStackQuotaTrendOut>> GetAzureStackQuotaTrendForSubscription(AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetAzureStackQuotaTrendForSubscription", "");
            // Same POST-for-read pattern as the overview call, with the trend filter as body.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, azureStackQuotaTrendIn);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<AzureStackQuotaTrendOut>>();
        }

        public async Task<List<ResourceCountOut>> GetAzureStackResourceCountForSubscriptions(DateTime? month)
        {
            // The nullable month boxes to null when empty, and Convert.ToString turns that into an
            // empty string. A missing month is therefore sent as "month=".
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetAzureStackResourceCountForSubscriptions", $"month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ResourceCountOut>>();
        }

        public async Task<List<BasePricingProfileDataOut>> GetBaseProfileDataForId(int id)
        {
            // The profile id is a query parameter; the result is a list of base-profile data.
            var uri = CreateRequestUri(RegisteredPath + "/BasePricingProfileMapping/GetBaseProfileDataForId", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BasePricingProfileDataOut>>();
        }

        public async Task<List<int>> GetBaseProfilesForId(int id)
        {
            // Same route family as GetBaseProfileDataForId, but returns only the ids as integers.
            var uri = CreateRequestUri(RegisteredPath + "/BasePricingProfileMapping/GetBaseProfilesForId", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<int>>();
        }

        public async Task<IEnumerable<BillingCyclePeriod>> GetBillingCyclesAsync()
        {
            // Parameterless GET for the billing cycles.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetBillingCycles", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<BillingCyclePeriod>>();
        }

        public async Task<IList<BillingInvoiceOut>> GetBillingInvoicesForMonth(DateTime month)
        {
            // A non-null DateTime, so the full invariant date and time is always sent, even though
            // only the month is meant.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetBillingInvoicesForMonth", $"month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingInvoiceOut>>();
        }

        public async Task<BillingQuotaSettings> GetBillingQuotaSettingsById(int quotaId)
        {
            // Fetched through the BillingQuota controller like the calls in the quota part of this
            // class, keyed by quotaId.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/GetBillingQuotaSettingsById", $"quotaId={HttpUtility.UrlEncode(Convert.ToString(quotaId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<BillingQuotaSettings>();
        }

        public async Task<IEnumerable<BillingResourceDailySummary>> GetBillingResourceDailySummaryForAdmin(string subscriptionId, DateTime from, DateTime to, bool isOverallDetailedUsage, string currencySymbol = null)
        {
            // from and to are formatted as "yyyy-MM-dd", so the time of day is dropped and both
            // ends are whole days. A null currencySymbol is sent as "currencySymbol=".
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetBillingResourceDailySummary", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&from={HttpUtility.UrlEncode(from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))}&to={HttpUtility.UrlEncode(to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))}&isOverallDetailedUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallDetailedUsage, CultureInfo.InvariantCulture))}&currencySymbol={HttpUtility.UrlEncode(Convert.ToString(currencySymbol, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<BillingResourceDailySummary>>();
        }

        public async Task<IList<BillingUserInvoiceOut>> GetBillingUserInvoicesForMonth(DateTime month)
        {
            // User-invoice counterpart of GetBillingInvoicesForMonth, with the same full date-time
            // month parameter.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetBillingUserInvoicesForMonth", $"month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingUserInvoiceOut>>();
        }

        public async Task<Dictionary<long, List<CostEstimateOut>>> GetCostEstimateAsync(List<UsageRecordIn> input)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetCostEstimate", "");
            // Uses PUT with the usage list as the body. The reply is a dictionary keyed by a long,
            // each entry holding that key's cost estimates.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<Dictionary<long, List<CostEstimateOut>>>();
        }

        public async Task<List<string>> GetCspEnabledSubscriptions(List<string> subscriptionIdList)
        {
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/GetCspEnabledSubscriptions", "");
            // Posts the subscription id list as a JSON array to the BillingQuota controller and
            // reads a string list back.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<List<CspOfferOut>> GetCspOfferById(string offerId)
        {
            // offerId is URL-encoded into the query; several offers may come back as a list.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/GetCspOfferById", $"offerId={HttpUtility.UrlEncode(Convert.ToString(offerId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CspOfferOut>>();
        }

        public async Task<IEnumerable<string>> GetCsvColumnOrderForAllInvoices()
        {
            // Column order for invoice CSVs, read as a sequence of strings.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetCsvColumnOrderForAllInvoices", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<string>>();
        }

        public async Task<List<string>> GetCsvColumnOrderForAdmin(bool isOverallUsage)
        {
            // The flag is sent as "True" or "False" and selects between column orders on the
            // server.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetCsvColumnOrder", $"isOverallUsage={HttpUtility.UrlEncode(Convert.ToString(isOverallUsage, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<IEnumerable<string>> GetCsvColumnOrderForVMSummary()
        {
            // Column order for the VM summary CSV.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetCsvColumnOrderForVMSummary", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<string>>();
        }

        public async Task<List<UsageRecord>> GetCustomUsageRecords(string provider, string service, DateTime startTime, DateTime endTime, bool? isProcessedOnly = null)
        {
            // The window ends are formatted with the invariant MM/dd/yyyy HH:mm:ss pattern. A null
            // isProcessedOnly is sent as an empty "isProcessedOnly=", while true is sent as
            // "True".
            var uri = CreateRequestUri(RegisteredPath + "/CustomUsageCollector/GetCustomUsageRecords", $"provider={HttpUtility.UrlEncode(Convert.ToString(provider, CultureInfo.InvariantCulture))}&service={HttpUtility.UrlEncode(Convert.ToString(service, CultureInfo.InvariantCulture))}&startTime={HttpUtility.UrlEncode(Convert.ToString(startTime, CultureInfo.InvariantCulture))}&endTime={HttpUtility.UrlEncode(Convert.ToString(endTime, CultureInfo.InvariantCulture))}&isProcessedOnly={HttpUtility.UrlEncode(Convert.ToString(isProcessedOnly, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<UsageRecord>>();
        }

        public async Task<List<DailyCostSummaryOut>> GetDashboardDailyCostSummary()
        {
            // Parameterless GET for the dashboard's daily cost list.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetDashboardDailyCostSummary", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<DailyCostSummaryOut>>();
        }

        public async Task<DashboardDataOut> GetDashboardData()
        {
            // Dashboard data as a single object.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetDashboardData", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<DashboardDataOut>();
        }

        public async Task<DefaultCsvSettingsOut> GetDefaultCsvSettings()
        {
            // Default CSV settings from the Invoice controller.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetDefaultCsvSettings", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<DefaultCsvSettingsOut>();
        }

        public async Task<IEnumerable<DeploymentInfoOut>> GetDeploymentsAsync()
        {
            // The result type is the DeploymentInfoOut aliased at the top of the file from the
            // VConnect data contracts, not another type of that name.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/GetDeployments", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<DeploymentInfoOut>>();
        }

        public async Task<SettingsUpdateOut> GetDynamicUISettings(string settingsId)
        {
            // The settings id is a query parameter, and the reply is read as SettingsUpdateOut.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetDynamicUISettings", $"settingsId={HttpUtility.UrlEncode(Convert.ToString(settingsId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<SettingsUpdateOut>();
        }

        public async Task<ProductFeatures> GetEnabledFeatures()
        {
            // Returns ProductFeatures like GetProductFeatures, but calls the GetEnabledFeatures
            // action.
            var uri = CreateRequestUri(RegisteredPath + "/License/GetEnabledFeatures", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ProductFeatures>();
        }

        public async Task<AdminAzureStackQuotaFilterOut> GetFiltersForAzureStackQuota()
        {
            // Filter values for the quota views, with no parameters.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetFiltersForAzureStackQuota", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AdminAzureStackQuotaFilterOut>();
        }

        public async Task<BillingInvoiceOut> GetInvoiceById(long invoiceId)
        {
            // Comes from the Payments controller rather than Invoice, and posts the bare invoice
            // id as the JSON body.
            var uri = CreateRequestUri(RegisteredPath + "/Payments/GetInvoiceById", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<BillingInvoiceOut>();
        }

        public async Task<string> GetInvoiceCsvColumnsName()
        {
            // The column names come back as one string, not a list.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetInvoiceCsvColumnsName", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<IEnumerable<InvoiceCyclePeriod>> GetInvoiceCyclesAsync()
        {
            // Invoice cycles, as opposed to the billing cycles from AdminBillingUsage.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetInvoiceCycles", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<InvoiceCyclePeriod>>();
        }

        public async Task<IList<BillingInvoiceOut>> GetInvoices(bool isSendAllInvoices)
        {
            // The flag is sent as "True" or "False" and decides how many invoices the server
            // returns.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetInvoices", $"isSendAllInvoices={HttpUtility.UrlEncode(Convert.ToString(isSendAllInvoices, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingInvoiceOut>>();
        }

        public async Task<IMeteredResourcePricingData> GetMeteredPricingData(long id)
        {
            // Like CloneMeteredPricingData, the body is read as MeteredResourcePricingOut and
            // handed back as the interface.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/GetMeteredPricingData", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<MeteredResourcePricingOut>();
        }

        public async Task<List<string>> GetMeteredResourceNameList(string providerName, string serviceType)
        {
            // Both filters are URL-encoded query values; a null one is sent empty.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetMeteredResourceNameList", $"providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}&serviceType={HttpUtility.UrlEncode(Convert.ToString(serviceType, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<TenantPaymentCreateDefn> GetPaymentDefinition(string userId, long invoiceId, string ipAddress)
        {
            // All three values are query parameters. The long invoice id is formatted with the
            // invariant culture and the IP address is URL-encoded.
            var uri = CreateRequestUri(RegisteredPath + "/Payments/GetTenantPaymentDefinition", $"userId={HttpUtility.UrlEncode(Convert.ToString(userId, CultureInfo.InvariantCulture))}&invoiceId={HttpUtility.UrlEncode(Convert.ToString(invoiceId, CultureInfo.InvariantCulture))}&ipAddress={HttpUtility.UrlEncode(Convert.ToString(ipAddress, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<TenantPaymentCreateDefn>();
        }

        public async Task<List<OperationInfoOut>> GetOperationsAsync(int deploymentId)
        {
            // The deployment id selects whose operations are listed.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/GetOperations", $"deploymentId={HttpUtility.UrlEncode(Convert.ToString(deploymentId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<OperationInfoOut>>();
        }

        public async Task<ProductFeatures> GetProductFeatures()
        {
            // Same result type as GetEnabledFeatures, from a different License action.
            var uri = CreateRequestUri(RegisteredPath + "/License/GetProductFeatures", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ProductFeatures>();
        }

        public async Task<List<string>> GetProviderNameList()
        {
            // Provider names from the Reports controller.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetProviderNameList", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<List<string>> GetProviderNamesAsync()
        {
            // Provider names from the Invoice controller; a separate list from
            // GetProviderNameList.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetProviderNames", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<RPSettings> GetRPDBSettingsAsync()
        {
            // Reads the current RPSettings; UpdateRPDBSettingsAsync writes them.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetRPDBSettings", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RPSettings>();
        }

        public async Task<ResourceSummary> GetResourcesSummary(BillingCyclePeriodInput billingCycle, bool isMonth)
        {
            // The billing-cycle properties are followed by "&isMonth=True" or "&isMonth=False".
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetResourcesSummary", $"{ToQueryString(billingCycle)}&isMonth={HttpUtility.UrlEncode(Convert.ToString(isMonth, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ResourceSummary>();
        }

        public async Task<List<string>> GetServiceTypeList(string providerName)
        {
            // Service types for one provider, named in the query.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetServiceTypeList", $"providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<List<SettingsGroupOut>> GetSettingGroups()
        {
            // All settings groups as a list.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetSettingGroups", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SettingsGroupOut>>();
        }

        public async Task<string> GetSettingsGroupEntity(string groupName)
        {
            // The action is GetSettingGroupEntity, singular, and the entity comes back as a
            // string.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetSettingGroupEntity", $"groupName={HttpUtility.UrlEncode(Convert.ToString(groupName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<SettingsGroupUIDef> GetSettingsGroupUIDefn(string groupName)
        {
            // UI definition for the named group.
            var uri = CreateRequestUri(RegisteredPath + "/settings/GetSettingsGroupUIDefn", $"groupName={HttpUtility.UrlEncode(Convert.ToString(groupName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<SettingsGroupUIDef>();
        }

        public async Task<List<SubscriptionPropertiesOut>> GetSubscriptionPropertiesWithExclusiveCredits(string subscriptionId)
        {
            // Subscription id in the query; returns the properties that carry exclusive credits.
            var uri = CreateRequestUri(RegisteredPath + "/ExclusiveSubscriptionCredits/GetSubscriptionPropertiesWithExclusiveCredits", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SubscriptionPropertiesOut>>();
        }

        public async Task<List<SubscriptionInfo>> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            // Same ToQueryString flattening as the other report calls that take a billing cycle.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetSubscriptionSummaryForMonth", $"{ToQueryString(billingCycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SubscriptionInfo>>();
        }

        public async Task<List<SubscriptionInfo>> GetSubscriptionsDataForCurrentMonth()
        {
            // No parameters: the current month is left to the server.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetSubscriptionsDataForCurrentMonth", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SubscriptionInfo>>();
        }

        public async Task<IEnumerable<TenantBasicProfile>> GetTenantBasicProfiles()
        {
            // Basic tenant profiles as a sequence.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/GetTenantBasicProfiles", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<TenantBasicProfile>>();
        }

        public async Task<TenantExternalInvoiceInfo> GetTenantExternalInvoiceLinkAsync(string emailId, string invoiceId)
        {
            // Both ids are strings and are URL-encoded into the query.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/GetTenantExternalInvoiceLink", $"emailId={HttpUtility.UrlEncode(Convert.ToString(emailId, CultureInfo.InvariantCulture))}&invoiceId={HttpUtility.UrlEncode(Convert.ToString(invoiceId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<TenantExternalInvoiceInfo>();
        }

        public async Task<List<TenantFullProfile>> GetTenantFullProfiles()
        {
            // Full tenant profiles, returned as a List rather than IEnumerable.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/GetTenantFullProfiles", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<TenantFullProfile>>();
        }

        public async Task<IEnumerable<DiskUsageReport>> GetTopDiskUsedVM(BillingCyclePeriodInput billingCycle)
        {
            // Billing-cycle properties become the whole query.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetTopDiskUsedVM", $"{ToQueryString(billingCycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<DiskUsageReport>>();
        }

        public async Task<IEnumerable<NicUsageReport>> GetTopNicUsage(BillingCyclePeriodInput billingCycle)
        {
            // Same flattening as GetTopDiskUsedVM, for the NIC report.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetTopNicUsage", $"{ToQueryString(billingCycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<NicUsageReport>>();
        }

        public async Task<IEnumerable<ResourceTypeReport>> GetTopUsageByResourceType(BillingCyclePeriodInput billingCycle, string providerName, string resourceName, string serviceType)
        {
            // The billing-cycle properties come first, then three named filters; a null filter is
            // sent empty.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetTopUsageByResourceType", $"{ToQueryString(billingCycle)}&providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}&resourceName={HttpUtility.UrlEncode(Convert.ToString(resourceName, CultureInfo.InvariantCulture))}&serviceType={HttpUtility.UrlEncode(Convert.ToString(serviceType, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<ResourceTypeReport>>();
        }

        public async Task<Dictionary<string, decimal>> GetTopUsersByCost(string isoCurrencySymbol, DateTime? month = null)
        {
            // A null month is sent as "month=". The reply maps a string key to a decimal cost.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetTopUsersByCost", $"isoCurrencySymbol={HttpUtility.UrlEncode(Convert.ToString(isoCurrencySymbol, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<Dictionary<string, decimal>>();
        }

        public async Task<List<ResourceCostOut>> GetTotalCostPerResource(string isoCurrencySymbol, bool isFilterByServiceType = false, DateTime? month = null)
        {
            // isFilterByServiceType defaults to false and is always sent; a null month is sent
            // empty.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetTotalCostPerResource", $"isoCurrencySymbol={HttpUtility.UrlEncode(Convert.ToString(isoCurrencySymbol, CultureInfo.InvariantCulture))}&isFilterByServiceType={HttpUtility.UrlEncode(Convert.ToString(isFilterByServiceType, CultureInfo.InvariantCulture))}&month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ResourceCostOut>>();
        }

        public async Task<UsageAggregationStatus> GetUsageAggregationStatus()
        {
            // Current aggregation status, with no parameters.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetUsageAggregationStatus", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UsageAggregationStatus>();
        }

        public async Task<UserProfileSettingsOut> GetUserProfileSettings()
        {
            // Read side of UpdateUserProfileSettings, using the same UserProfileSettingsOut type.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/GetUserProfileSettings", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UserProfileSettingsOut>();
        }

        public async Task<UserResourcesStatistics> GetUsersSummary(BillingCyclePeriodInput billingCycle)
        {
            // Users summary for the billing cycle flattened by ToQueryString.
            var uri = CreateRequestUri(RegisteredPath + "/Reports/GetUsersSummary", $"{ToQueryString(billingCycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UserResourcesStatistics>();
        }

        public async Task<List<VMSummaryOut>> GetVMSummary(string month, string isAdmin)
        {
            // Both values are strings and are passed through as given, so the caller decides how
            // month and isAdmin are spelled.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/GetVMSummary", $"month={HttpUtility.UrlEncode(Convert.ToString(month, CultureInfo.InvariantCulture))}&isAdmin={HttpUtility.UrlEncode(Convert.ToString(isAdmin, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<VMSummaryOut>>();
        }

        public async Task<string> ImportPricingProfileAsync(PricingProfileImportIn input)
        {
            // Posts the import payload and reads a string reply.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/ImportPricingProfile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<BillingUsageSummaryListOut> ListBillingHistoryAsync(BillingCyclePeriodInput cycle)
        {
            // Sends the same request as ListBillingHistoryForAdminAsync: same route, same
            // flattened cycle.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/ListBillingHistory", $"{ToQueryString(cycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }

        public async Task<BillingUsageSummaryListOut> ListBillingHistoryForAdminAsync(BillingCyclePeriodInput cycle)
        {
            // Identical to ListBillingHistoryAsync.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/ListBillingHistory", $"{ToQueryString(cycle)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<BillingUsageSummaryListOut>();
        }

        public async Task<Dictionary<string, List<String>>> ListEligibileUsersForAddingCredits()
        {
            // The reply maps a string key to a list of strings.
            var uri = CreateRequestUri(RegisteredPath + "/UserCredits/ListEligibileUsersForAddingCredits", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<Dictionary<string, List<String>>>();
        }

        public async Task<IEnumerable<IMeteredResourcePricingData>> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType)
        {
            // The profile id and service type go in the query. The concrete result sequence is
            // returned through IEnumerable covariance as the interface type.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/ListFixedFeeAddOnMeterdPricing", $"profileId={HttpUtility.UrlEncode(Convert.ToString(profileId, CultureInfo.InvariantCulture))}&serviceType={HttpUtility.UrlEncode(Convert.ToString(serviceType, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<MeteredResourcePricingOut>>();
        }

        public async Task<IList<BillingInvoiceOut>> ListInvoices(InvoiceFilterInput filter)
        {
            // Sends the same request as ListInvoicesAsync, with the filter flattened by
            // ToQueryString.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ListInvoices", $"{ToQueryString(filter)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingInvoiceOut>>();
        }

        public async Task<IList<BillingInvoiceOut>> ListInvoicesAsync(InvoiceFilterInput filter)
        {
            // Identical to ListInvoices.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ListInvoices", $"{ToQueryString(filter)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingInvoiceOut>>();
        }

        public async Task<QueryResult<IMeteredResourcePricingData>> ListMeteredPricingData(int profileId, string providerName, bool isOnlyEnabled, Query gridOptions)
        {
            // The grid options are flattened last, after the three named parameters, so their
            // property names appear raw in the query next to profileId, providerName and
            // isOnlyEnabled.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/ListMeteredPricingData", $"profileId={HttpUtility.UrlEncode(Convert.ToString(profileId, CultureInfo.InvariantCulture))}&providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}&isOnlyEnabled={HttpUtility.UrlEncode(Convert.ToString(isOnlyEnabled, CultureInfo.InvariantCulture))}&{ToQueryString(gridOptions)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            // Read with the concrete item type, since the interface cannot be deserialized.
            var result = await response.Content.ReadAsAsync<QueryResult<MeteredResourcePricingOut>>();
            // QueryResult is a generic class and so not covariant, which is why the result is
            // rebuilt. ToList copies the items into a list typed by the interface and carries both
            // counts over. A null items list makes ToList throw ArgumentNullException.
            return new QueryResult<IMeteredResourcePricingData> { items = result.items.ToList<IMeteredResourcePricingData>(), totalCount = result.totalCount, filteredTotalCount = result.filteredTotalCount };
        }

        public async Task<IEnumerable<IMeteredResourcePricingData>> ListMeteredPricingDataForService(string providerName, string serviceType)
        {
            // Both filters are query values, and the concrete results are returned as the
            // interface sequence.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/ListMeteredPricingDataForService", $"providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}&serviceType={HttpUtility.UrlEncode(Convert.ToString(serviceType, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<MeteredResourcePricingOut>>();
        }

        public async Task<IEnumerable<IMeteredResourcePricingData>> ListMeteredPricingForResource(string providerName, string serviceType, string meteredResourceName)
        {
            // Adds the resource name to the provider and service filters.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/ListMeteredPricingForResource", $"providerName={HttpUtility.UrlEncode(Convert.ToString(providerName, CultureInfo.InvariantCulture))}&serviceType={HttpUtility.UrlEncode(Convert.ToString(serviceType, CultureInfo.InvariantCulture))}&meteredResourceName={HttpUtility.UrlEncode(Convert.ToString(meteredResourceName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<MeteredResourcePricingOut>>();
        }

        public async Task<IEnumerable<NotificationRuleOut>> ListNotificationRulesAsync()
        {
            // Sends the same request as ListNotificationRulesAync.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/ListRules", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<NotificationRuleOut>>();
        }

        public async Task<IEnumerable<NotificationRuleOut>> ListNotificationRulesAync()
        {
            // Identical to ListNotificationRulesAsync.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/ListRules", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<NotificationRuleOut>>();
        }

        public async Task<IEnumerable<NotificationEvent>> ListNotificationsOutboxAsync()
        {
            // Outbox events read as NotificationEvent.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/ListOutbox", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<NotificationEvent>>();
        }

        public async Task<IEnumerable<PricingProfile>> ListPricingProfile()
        {
            // All pricing profiles as a sequence.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/ListPricingProfile", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<PricingProfile>>();
        }

        public async Task<List<UserCreditsInfo>> ListUserCredits()
        {
            // Credits list from the UserCredits controller.
            var uri = CreateRequestUri(RegisteredPath + "/UserCredits/ListUserCredits", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<UserCreditsInfo>>();
        }

        public async Task<Dictionary<string, List<String>>> ListUserIds()
        {
            // Same dictionary shape as ListEligibileUsersForAddingCredits, from a separate action.
            var uri = CreateRequestUri(RegisteredPath + "/UserCredits/ListUserIds", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<Dictionary<string, List<String>>>();
        }

        public async Task<IList<BillingUserInvoiceOut>> ListUserInvoicesAsync(InvoiceFilterInput filter)
        {
            // User-invoice list, filtered through the same ToQueryString flattening as
            // ListInvoices.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/ListUserInvoices", $"{ToQueryString(filter)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IList<BillingUserInvoiceOut>>();
        }

        public async Task MarkInvoiceAsPaid(long invoiceId)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/MarkInvoiceAsPaid", "");
            // The bare id is posted as the body, as with ApproveInvoice.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
        }

        public async Task MarkUserInvoiceAsPaid(long invoiceId)
        {
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/MarkUserInvoiceAsPaid", "");
            // User-invoice counterpart of MarkInvoiceAsPaid.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
        }

        public async Task PauseDeploymentAsync(int id)
        {
            // Like CancelDeploymentAsync: the id goes in the query and an empty JSON object is the
            // body.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/PauseDeployment", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, new object());
            EnsureSucessStatusCode(response);
        }

        public async Task<InvoicePaymentResultOut> PostPayment(TenantPaymentProfileCreatePostBack input)
        {
            // Posts the payment postback and reads the result object.
            var uri = CreateRequestUri(RegisteredPath + "/Payments/PostPayment", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<InvoicePaymentResultOut>();
        }

        public async Task<string> RejectCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            // Same GET-with-two-ids shape as ApproveCspCustomerSignupRequest, on the reject
            // action.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/RejectCspCustomerSignupRequest", $"subscriptionId={HttpUtility.UrlEncode(Convert.ToString(subscriptionId, CultureInfo.InvariantCulture))}&customerTenantId={HttpUtility.UrlEncode(Convert.ToString(customerTenantId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> RejectSignupRequest(long id)
        {
            // Reject counterpart of ApproveSignupRequest, keyed by a long id.
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/RejectSignupRequest", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            // Takes the same body type as SetBaseProfile; only the action differs.
            var uri = CreateRequestUri(RegisteredPath + "/BasePricingProfileMapping/RemoveBaseProfile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, profileMapIn);
            EnsureSucessStatusCode(response);
        }

        public async Task<string> RequestTrialLicense(TrialLicenseRequestIn input, string userName)
        {
            // userName in the query and the request details as the body; the reply is a string.
            var uri = CreateRequestUri(RegisteredPath + "/License/RequestTrialLicense", $"userName={HttpUtility.UrlEncode(Convert.ToString(userName, CultureInfo.InvariantCulture))}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task RetryDeploymentAsync(long id)
        {
            // Takes a long id where Cancel and Pause take an int, and also posts an empty JSON
            // object.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/RetryDeployment", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, new object());
            EnsureSucessStatusCode(response);
        }

        public async Task RunOperationAsync(RunOperationInput input)
        {
            // The operation to run is fully described by the posted RunOperationInput.
            var uri = CreateRequestUri(RegisteredPath + "/Deployments/RunOperation", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task SaveSettingsGroup(SettingsGroupIn settings)
        {
            var uri = CreateRequestUri(RegisteredPath + "/settings/SaveSettingsGroup", "");
            // Saves the group by PUT with the whole group as the body.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, settings);
            EnsureSucessStatusCode(response);
        }

        public async Task SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            var uri = CreateRequestUri(RegisteredPath + "/BasePricingProfileMapping/SetBaseProfile", "");
            // Mapping counterpart of RemoveBaseProfile.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, profileMapIn);
            EnsureSucessStatusCode(response);
        }

        public async Task<List<BasePricingProfileDataOut>> ShowEligiblePricingProfilesForId(int id)
        {
            // The profile id is a query parameter; the eligible profiles come back as base-profile
            // data.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/ShowEligiblePricingProfilesForId", $"id={HttpUtility.UrlEncode(Convert.ToString(id, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BasePricingProfileDataOut>>();
        }

        public async Task UpdateAzureStackMeters(ImportMeterResourceIn pricingData)
        {
            // Posts the meter import payload.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/UpdateAzureStackMeters", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, pricingData);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateAzureStackUsageCollectorSettings(AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
        {
            // The settings updates in this client go by PUT with the settings object as the body.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateAzureStackUsageCollectorSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, azureStackUsageCollectorSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateCspUsageRecordProcessorSettings(CspUsageRecordSettings cspUsageRecordProcessorSettings)
        {
            // The route is taken from Urls, which the constructor built from the same service name
            // and prefix as RegisteredPath.
            var uri = CreateRequestUri(Urls.UpdateCspUsageRecordProcessorSettingsUrl, "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, cspUsageRecordProcessorSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateCspSettings(CspSettings cspSettings)
        {
            // PUT of the whole settings object.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateCspSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, cspSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task<CspSubscriptionOut> UpdateCspSubscriptionStatus(string customerId, string offerSubscriptionId, string status)
        {
            // All three values are GET query parameters, and the updated subscription is read
            // back.
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/UpdateCspSubscriptionStatus", $"customerId={HttpUtility.UrlEncode(Convert.ToString(customerId, CultureInfo.InvariantCulture))}&offerSubscriptionId={HttpUtility.UrlEncode(Convert.ToString(offerSubscriptionId, CultureInfo.InvariantCulture))}&status={HttpUtility.UrlEncode(Convert.ToString(status, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        public async Task UpdateDomainUserSettings(DomainUserSettings domianUserSettings)
        {
            // PUT of the domain user settings object.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateDomainUserSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, domianUserSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Same body type as AddExclusiveSubscriptionCredits, on the update action.
            var uri = CreateRequestUri(RegisteredPath + "/ExclusiveSubscriptionCredits/UpdateExclusiveSubscriptionCredits", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, creditsIn);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateImportedPricingProfileAsync(PricingProfileImportIn input)
        {
            // Reuses the import input type to update an imported profile.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/UpdateImportedPricingProfile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateInvoice(BillingInvoiceUpdateIn invoiceInfo)
        {
            // The invoice update object is posted whole.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/UpdateInvoice", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceInfo);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateInvoicePdfSettings(InvoicePdfSettings invoicePdfSettings)
        {
            // PUT of the invoice PDF settings.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateInvoicePdfSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, invoicePdfSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateMeteredPricingData(MeteredResourcePricing pricingData)
        {
            // Same type as AddMeteredPricingData.
            var uri = CreateRequestUri(RegisteredPath + "/MeteredPricing/UpdateMeteredPricingData", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, pricingData);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateMiscSettings(MiscSettings miscSettings)
        {
            // PUT of the misc settings object.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateMiscSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, miscSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateNotificationRuleAsync(NotificationRuleIn input)
        {
            // Update counterpart of AddNotificationRuleAsync, on the UpdateRule action.
            var uri = CreateRequestUri(RegisteredPath + "/Notifications/UpdateRule", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateNotificationsSettings(NotificationsSettings notificationsSettings)
        {
            // PUT of the notifications settings.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateNotificationsSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, notificationsSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdatePricingProfile(PricingProfileIn modifiedPricingData)
        {
            // Updates use PricingProfileIn, while AddPricingProfile sends PricingProfile.
            var uri = CreateRequestUri(RegisteredPath + "/PricingProfile/UpdatePricingProfile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, modifiedPricingData);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateProductFeaturesSettings(ProductFeaturesSettings productFeaturesSettings)
        {
            // PUT of the product features settings.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateProductFeaturesSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, productFeaturesSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task<RPSettings> UpdateRPDBSettingsAsync(RPSettings newSettings)
        {
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateRPDBSettings", "");
            // The new settings go by PUT, and the stored settings are read back and returned.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, newSettings);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RPSettings>();
        }

        public async Task<bool> UpdateResourceNameForAzureStackRawUsage(DateTime startTime)
        {
            // startTime is sent in the invariant MM/dd/yyyy HH:mm:ss pattern, and the bool reply
            // is returned.
            var uri = CreateRequestUri(RegisteredPath + "/AdminBillingUsage/UpdateResourceNameForAzureStackRawUsage", $"startTime={HttpUtility.UrlEncode(Convert.ToString(startTime, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<bool>();
        }

        public async Task UpdateStripeSettings(StripeSettings stripeSettings)
        {
            // PUT of the settings object to the settings controller.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpdateStripeSettings", "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, stripeSettings);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateUserCredits(UserCreditsInfo credit)
        {
            // Same UserCreditsInfo body as AddUserCredits, on the update action.
            var uri = CreateRequestUri(RegisteredPath + "/UserCredits/UpdateUserCredits", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, credit);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateUserInvoice(BillingUserInvoiceUpdateIn invoiceInfo)
        {
            // User-invoice counterpart of UpdateInvoice.
            var uri = CreateRequestUri(RegisteredPath + "/Invoice/UpdateUserInvoice", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceInfo);
            EnsureSucessStatusCode(response);
        }

        public async Task<UserProfileSettingsOut> UpdateUserProfileSettings(UserProfileSettingsOut userProfileSettingsIn)
        {
            var uri = CreateRequestUri(RegisteredPath + "/UserProfile/UpdateUserProfileSettings", "");
            // The input is typed as the Out class and sent by PUT; the settings are read back.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, userProfileSettingsIn);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UserProfileSettingsOut>();
        }

        public async Task<UpgradeDBResult> UpgradeRPDBAsync()
        {
            // The upgrade is triggered by GET, and the UpgradeDBResult is read from the reply.
            var uri = CreateRequestUri(RegisteredPath + "/settings/UpgradeRPDB", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UpgradeDBResult>();
        }

        public async Task UploadActivationFile(UploadFileContent fileContent)
        {
            // The uploaded file content is posted as JSON.
            var uri = CreateRequestUri(RegisteredPath + "/License/UploadActivationFile", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, fileContent);
            EnsureSucessStatusCode(response);
        }

        public async Task<IEnumerable<WapSubscription>> ListSubscriptionsAync()
        {
            // Resource-style route with no action segment, built with the one-argument
            // CreateRequestUri. The HTTP verb alone picks list, add or update on "subscriptions".
            var uri = CreateRequestUri(RegisteredPath + "/subscriptions");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<IEnumerable<WapSubscription>>();
        }

        public async Task AddSubscriptionAsync(WapSubscription subscription)
        {
            // POST to the same subscriptions route adds a subscription.
            var uri = CreateRequestUri(RegisteredPath + "/subscriptions");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscription);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateSubscriptionAsync(WapSubscription subscription)
        {
            // PUT to the same route updates a subscription, with the whole object in the body.
            var uri = CreateRequestUri(RegisteredPath + "/subscriptions");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, subscription);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteSubscriptionAsync(string subscriptionId)
        {
            // The id becomes a path segment and is URL-encoded, so a "/" inside it is sent as %2f
            // and cannot add a segment.
            var uri = CreateRequestUri(RegisteredPath + "/subscriptions/" + HttpUtility.UrlEncode(subscriptionId));
            var response = await httpClient.DeleteAsync(uri);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// The public properties of a [FromUri] model as query parameters.
        /// </summary>
        private static string ToQueryString(object model)
        {
            // Reads the model's public properties by reflection. A null model makes
            // model.GetType() throw NullReferenceException.
            var parts = new List<string>();
            foreach (var property in model.GetType().GetProperties())
            {
                var value = property.GetValue(model);
                // Null properties are left out entirely rather than sent empty, unlike the
                // explicit parameters elsewhere in this class.
                if (value != null)
                {
                    // Property names are used as-is and only values are encoded. Values are
                    // formatted with the invariant culture, so a property Month = 3 becomes
                    // "Month=3".
                    parts.Add(property.Name + "=" + HttpUtility.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }
            // Joined with "&". If every property is null, the result is an empty string.
            return string.Join("&", parts);
        }
    }
}
