/*
 * Admin-side HTTP client calls against the vConnect service. Each request method builds its
 * address from the AdminApiUrlConstants held in apiUrlConstants through CreateRequestUri. It sends
 * the call on the shared httpClient, passes the response to EnsureSucessStatusCode, and only then
 * deserializes the body into the declared result type. Every constructor must fill apiUrlConstants
 * before any request method runs, because every URI starts from ApiUrlConstants. The
 * user-name/password constructor builds its own HttpClient through the GetHttpClient override,
 * which reads the credential fields that constructor stores first.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContracts;
using Microsoft.WindowsAzure.Management.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading.Tasks;
namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        #region VM
        /// <summary>
        /// Posts the input as JSON and reads a CustomCommandResultOut. The format call passes no
        /// arguments, so the URL constant is used as it stands, and an empty query string is
        /// passed.
        /// </summary>
        public async Task<CustomCommandResultOut> MigrateVmBetweenSubscriptions(MigrateVmInput input)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlMigrateVmBetweenSubscriptions), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CustomCommandResultOut>();
        }

        /// <summary>
        /// Returns the response body deserialized as a string. The same POST-then-read-string shape
        /// is repeated by the next three methods, each with its own URL constant.
        /// </summary>
        public async Task<string> DownloadRDP(DownloadRDPInput rdpDetails)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlDownloadVMRDP), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> DownloadConsoleConnect(VMOperationInput rdpDetails)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlDownloadConsoleConnect), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> GetAwsWindowsVMPassword(AwsVMOperationInput input)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlGetAwsWindowsVMPassword), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> DownloadAwsKeyPair(AwsVMOperationInput input)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlDownloadAwsKeyPair), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Same POST pattern as above, but the body is deserialized into a byte array rather than a
        /// string.
        /// </summary>
        public async Task<byte[]> GetScreenShot(ScreenshotInput rdpDetails)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlVMScreenshot), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<byte[]>();
        }
        /// <summary>
        /// Returns the parameter definition for one custom command. string.Format renders the bool
        /// as "True" or "False": commandId 7 with isForUserInput true gives
        /// "commandId=7&amp;isForUserInput=True".
        /// </summary>
        public async Task<ParamDef> GetVMCustomCommandParameters(int commandId, bool isForUserInput)
        {
            var queryString = string.Format("commandId={0}&isForUserInput={1}", commandId, isForUserInput);
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlGetVMCustomCommandParams), queryString);
            // ResponseContentRead makes GetAsync finish only after the whole body is buffered, so
            // the later ReadAsAsync works on data already in memory.
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ParamDef>();
        }

        /// <summary>
        /// Posts the command input and returns the command result. Unlike
        /// GetVMCustomCommandParameters, nothing is sent in the query string.
        /// </summary>
        public async Task<CustomCommandResultOut> ExecuteVMCustomCommand(VMCustomCommandInput input)
        {
            var uri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlExecuteCustomCommand), "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<CustomCommandResultOut>();
        }

        #endregion

        #region Dashboard
        /// <summary>
        /// groupName defaults to null, and string.Format renders null as an empty string, so a call
        /// with no argument still sends "groupName=".
        /// </summary>
        public async Task<List<ComputeInstanceOut>> GetComputeInstances(string groupName = null)
        {
            var queryString = string.Format("groupName={0}", groupName);
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "GetComputeInstances", queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ComputeInstanceOut>>();
        }

        /// <summary>
        /// Builds the same request as GetComputeInstances but against the "ListComputeInstances"
        /// action, and groupName has no default here.
        /// </summary>
        public async Task<List<ComputeInstanceOut>> ListComputeInstances(string groupName)
        {
            var queryString = string.Format("groupName={0}", groupName);
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "ListComputeInstances", queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ComputeInstanceOut>>();
        }

        public async Task<ComputeInstanceOut> GetComputeInstance(int id)
        {
            // The id goes in the query string, for example id 42 gives "id=42".
            var queryString = string.Format("id={0}", id);
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "GetComputeInstance", queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ComputeInstanceOut>();
        }

        /// <summary>
        /// Uses the single-argument CreateRequestUri, so no query string is passed. The instance
        /// travels only in the JSON body, and the reply is read as a string.
        /// </summary>
        public async Task<string> AddOrUpdateComputeInstance(ComputeInstanceInput computeInstance)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "AddOrUpdateComputeInstance");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), computeInstance);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<string> DeleteComputeInstance(int id)
        {
            var queryString = string.Format("id={0}", id);
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "DeleteComputeInstance", queryString);
            // Sends an HTTP DELETE to the absolute URI with the id in the query string, then reads
            // the reply as a string.
            var response = await httpClient.DeleteAsync(uri.AbsoluteUri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Posts the tag info to the dashboard "AddVMConfigTag" action and returns the string
        /// reply.
        /// </summary>
        public async Task<string> AddVMConfigTag(VMTagInfo input)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "AddVMConfigTag");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }
        #endregion

        #region WindowsServerConnection
        /// <summary>
        /// The connection calls share one base constant and differ only by the suffix ("/Get",
        /// "/Add", "/Update", "/Delete") and the HTTP verb.
        /// </summary>
        public async Task<List<WindowsServerConnectionOut>> GetWindowsServerConnections()
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWindowsServerConnections + "/Get");
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WindowsServerConnectionOut>>();
        }

        /// <summary>
        /// Returns no data. The task completes once the status check passes, and the response body
        /// is never read.
        /// </summary>
        public async Task AddWindowsServerConnectionsAsync(WindowsServerConnection connection)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWindowsServerConnections + "/Add");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same as the add call but sent as a PUT to "/Update".
        /// </summary>
        public async Task UpdateWindowsServerConnectionsAsync(WindowsServerConnection connection)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWindowsServerConnections + "/Update");
            var response = await httpClient.PutAsJsonAsync(uri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteWindowsServerConnectionsAsync(int connectionId)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWindowsServerConnections + "/Delete");
            // The id is posted as the JSON body rather than as a query string. For example,
            // connectionId 5 is sent as the body 5.
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), connectionId);
            EnsureSucessStatusCode(response);
        }
        #endregion WindowsServerConnection

        /// <summary>
        /// Exposes the constants object that every request method uses to build its URI. Every
        /// constructor assigns it.
        /// </summary>
        public AdminApiUrlConstants ApiUrlConstants
        {
            get { return apiUrlConstants; }
        }

        /// <summary>
        /// The service-registered constructors all build their URL constants from
        /// "services/selbelix-vconnect". The constants must be created after RegisteredPath is set,
        /// because they capture it.
        /// </summary>
        public SelbeLixAdminClient(Uri baseEndpoint, MessageHandlerFactoryDelegate handlerDelegate)
            : base(baseEndpoint, handlerDelegate)
        {
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;
            apiUrlConstants = new AdminApiUrlConstants(RegisteredPath);
        }

        /// <summary>
        /// Same service-path setup as the delegate-based constructor. The base is built from a
        /// single message handler instead.
        /// </summary>
        public SelbeLixAdminClient(Uri baseEndpoint, MessageProcessingHandler handler) : base(baseEndpoint, handler)
        {
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;
            apiUrlConstants = new AdminApiUrlConstants(RegisteredPath);
        }

        /// <summary>
        /// Bearer-token variant. The optional timeout is handed to the base constructor together
        /// with the token.
        /// </summary>
        public SelbeLixAdminClient(Uri baseEndpoint, string bearerToken, TimeSpan? timeout = null)
            : base(baseEndpoint, bearerToken, timeout)
        {
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;
            apiUrlConstants = new AdminApiUrlConstants(RegisteredPath);
        }

        /// <summary>
        /// Chains with a null adminUserName, so GetHttpClient later adds no x-vconnect-username
        /// header.
        /// </summary>
        public SelbeLixAdminClient(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
            :this(baseEndpoint, userName, password, null, timeout)
        {
        }

        /// <summary>
        /// This constructor does not chain to a base constructor. It sets the base endpoint and
        /// builds the HttpClient itself. The service path is "/admin" rather than
        /// "services/selbelix-vconnect", so every URL constant resolves under that root.
        /// </summary>
        public SelbeLixAdminClient(Uri baseEndpoint, string userName, string password, string adminUserName, TimeSpan? timeout = null)
        {
            RegisteredServiceName = string.Empty;
            RegisteredPath = "/admin";
            apiUrlConstants = new AdminApiUrlConstants(RegisteredPath);
            // The credential fields are stored before GetHttpClient is called below, because that
            // override reads all four of them.
            _userName = userName;
            _password = password;
            _timeout = timeout;
            _adminUserName = adminUserName;

            // The null check comes after the fields are stored but before BaseEndpoint is assigned
            // or a client is built.
            if (baseEndpoint == null) { throw new ArgumentNullException("baseEndpoint"); }

            BaseEndpoint = baseEndpoint;

            // Built last so that the override sees the credentials and timeout already set.
            httpClient = GetHttpClient();
        }

        /// <summary>
        /// Builds a Basic-auth client when both user name and password are non-empty. Otherwise the
        /// base class decides how the client is built.
        /// </summary>
        protected override HttpClient GetHttpClient()
        {
            if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password))
            {
                // Joins the credentials with a colon before encoding. For example, user "a" and
                // password "b" give "a:b", whose ASCII bytes encode in Base64 to "YTpi".
                var bearerToken = string.Format("{0}:{1}", _userName, _password);
                var authHeader = Convert.ToBase64String(Encoding.ASCII.GetBytes(bearerToken));

                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authHeader);

                // The extra header is added only when an admin user name was supplied. Every
                // request sent on this client then carries it.
                if (!string.IsNullOrEmpty(_adminUserName))
                {
                    client.DefaultRequestHeaders.Add("x-vconnect-username", _adminUserName);
                }

                // Without a timeout, HttpClient keeps its own default timeout.
                if (_timeout.HasValue)
                {
                    client.Timeout = _timeout.Value;
                }
                return client;
            }

            // Reached when either credential is null or empty.
            return base.GetHttpClient();
        }

        #region Subscription
        /// <summary>
        /// The subscription id is put in the path. A null subscription throws
        /// NullReferenceException while the URI is being built, before any request is sent.
        /// </summary>
        public async Task CreateSubscriptionAsync(Subscription subscription)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + "/" + subscription.SubscriptionId);
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), subscription);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Posts the whole SubscriptionInput to "/AddSubscription" under UrlSubscriptionsBase,
        /// which is a different base from the overload above. Reading
        /// subscriptionInput.Subscription throws NullReferenceException on a null input, before any
        /// request.
        /// </summary>
        public async Task CreateSubscriptionAsync(SubscriptionInput subscriptionInput)
        {
            var subscription = subscriptionInput.Subscription;
            var uri = CreateRequestUri(ApiUrlConstants.UrlSubscriptionsBase + "/AddSubscription");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), subscriptionInput);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends the operation name as "operationName=..." and returns the list of strings from the
        /// body.
        /// </summary>
        public async Task<List<string>> ListSubscriptionsWithTenantPermissionAsync(string operationName)
        {
            var queryString = string.Format("operationName={0}", operationName);
            var uri = CreateRequestUri(ApiUrlConstants.UrlSubscriptionsBase + "/ListSubscriptionsWithTenantPermission", queryString);
            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        /// <summary>
        /// GET with the id in the path, deserialized into a Subscription.
        /// </summary>
        public async Task<Subscription> GetSubscriptionAsync(string subscriptionId)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + "/" + subscriptionId);

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<Subscription>();
        }

        /// <summary>
        /// PUT of the whole subscription to the address with the id in the path.
        /// </summary>
        public async Task UpdateSubscriptionAsync(Subscription subscription)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + "/" + subscription.SubscriptionId);

            var response = await httpClient.PutAsJsonAsync(uri.ToString(), subscription);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends exactly the same PUT as UpdateSubscriptionAsync. Nothing in this method tells a
        /// create apart from an update.
        /// </summary>
        public async Task CreateOrUpdateSubscriptionAsync(Subscription subscription)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + "/" + subscription.SubscriptionId);

            var response = await httpClient.PutAsJsonAsync(uri.ToString(), subscription);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteSubscriptionAsync(string subscriptionId)
        {
            // Unlike the get and update calls, the id goes in the query string under a "/Delete"
            // path, for example "subscriptionId=abc".
            var queryString = string.Format("subscriptionId={0}", subscriptionId);
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + "/Delete", queryString);
            var response = await httpClient.DeleteAsync(uri.AbsoluteUri);
            EnsureSucessStatusCode(response);
        }
        #endregion

        public async Task<UsageSummaryOut> GetUsageSummaryAsync(string subscriptionId)
        {
            // The id is placed between the base and "/UsageSummary", for example
            // "/abc/UsageSummary". GetAsync without an option buffers the full body by default.
            var uri = CreateRequestUri(ApiUrlConstants.UrlWapSubscriptionsBase + string.Format("/{0}/UsageSummary", subscriptionId));
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UsageSummaryOut>();
        }

        #region Infra

        public async Task<List<DataStoreSummaryInfoOut>> GetDataStoresAsync(int connectionId, Query gridOptions = null)
        {
            // Without gridOptions, the format still emits the separator, so connectionId 3 gives
            // "connectionId=3&". With gridOptions, its AsQueryString text follows the "&".
            var queryString = string.Format("connectionId={0}&{1}", connectionId, gridOptions != null ? gridOptions.AsQueryString : string.Empty);
            var uri = CreateRequestUri(ApiUrlConstants.UrlDataStores + "/Get", queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<DataStoreSummaryInfoOut>>();
        }
        /// <summary>
        /// Takes no parameters and sends no query string. It returns the list of strings from the
        /// body.
        /// </summary>
        public async Task<List<string>> GetVMCustomPropertiesAsync()
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlGetVMCustomProperties);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        /// <summary>
        /// The connection id is sent as "connectionId=...". The networks come back as a list in the
        /// body.
        /// </summary>
        public async Task<List<VSphereNetworkInfo>> GetVSphereNetworksAsync(int connectionId)
        {
            var queryString = string.Format("connectionId={0}", connectionId);
            var uri = CreateRequestUri(ApiUrlConstants.UrlVSphereNetworks, queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<VSphereNetworkInfo>>();
        }

        /// <summary>
        /// PUT of the network configuration, and the reply is read as a string.
        /// </summary>
        public async Task<string> ConfigureNetworksAsync(ConnectionNetworksIn input)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlVSphereConfigureConnectionNetworks);
            var response = await httpClient.PutAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Same shape as GetVSphereNetworksAsync, using the DV switch URL constant and result type.
        /// </summary>
        public async Task<List<VSphereDVSwitchInfo>> GetVSphereDVSwitchesAsync(int connectionId)
        {
            var queryString = string.Format("connectionId={0}", connectionId);
            var uri = CreateRequestUri(ApiUrlConstants.UrlVSphereDVSwitches, queryString);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<VSphereDVSwitchInfo>>();
        }

        /// <summary>
        /// PUT of the DV switch configuration. The response body is not read.
        /// </summary>
        public async Task ConfigureDVSwitchesAsync(ConnectionDVSwitchesIn input)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlVSphereConfigureConnectionDVSwitches);
            var response = await httpClient.PutAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        #endregion

        #region Usage
        /// <summary>
        /// The query key for lastId is spelled "lastID". A null lastId is sent empty, so batchSize
        /// 100 gives "batchSize=100&amp;lastID=".
        /// </summary>
        public async Task<UsageRecordList> GetUsageAsync(int batchSize, string lastId)
        {
            var uri = CreateRequestUri(ApiUrlConstants.UrlUsageBase + "/usage", string.Format("batchSize={0}&lastID={1}", batchSize, lastId));
            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UsageRecordList>();
        }
        #endregion
    }

}
