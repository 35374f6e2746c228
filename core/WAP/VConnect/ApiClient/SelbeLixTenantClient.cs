/*
 * Wraps the service's tenant REST actions, with one typed async method per action. Each method
 * forms a route from the subscription id and an action name with CreateUri, then adds a query
 * string through the inherited CreateRequestUri. The route format is fixed by the constructor as
 * either the registered service path or the direct "subscriptions/{0}/{1}" shape. Each method then
 * sends GET, POST, PUT or DELETE with any input as a JSON body, calls EnsureSucessStatusCode, and
 * reads any reply, mostly with ReadAsAsync. Most calls share the httpClient field, while the
 * disk-operation and custom-command calls build their own clients through GetHttpClient, which
 * reads the credential fields set by the user name and password constructor. Several listing calls
 * take the user id from HttpContext.Current, so they have to run inside an ASP.NET request.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Text;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using Newtonsoft.Json;
using System;
using System.Web;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.TemplateDetails;
using System.Linq;
using Trisul.Workflows.Contracts.Models.Reporting;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    /// <summary>
    /// A tenant-scoped client for the portal's REST actions. Every call builds its path with
    /// CreateUri(subscriptionId, action) and then CreateRequestUri, and checks the response status
    /// before it reads the body.
    /// </summary>
    public class SelbeLixTenantClient : AbstractSelbeLixClient
    {
        #region Tenant API route
        /// <summary>
        /// This is the route prefix for metrics actions. GetVMUsageMetricsAsync writes the same
        /// prefix directly into its action path.
        /// </summary>
        public const string MetricsRoute = "Metrics/";

        /// <summary>
        /// Holds the format string that CreateUri fills, with {0} for the subscription id and {1}
        /// for the action. Each constructor copies one of the two properties below into it. The
        /// copy is a plain string, so it keeps the RegisteredPath value read at that moment and
        /// does not follow later changes to RegisteredPath. Because the setter is private, the
        /// route shape is fixed once the constructor finishes.
        /// </summary>
        public string TenantControllerUrlFormat { get; private set; }

        /// <summary>
        /// This is the route through the registered service path. For example, with subscription
        /// "sub1" and action "GetDeployments" it gives
        /// "sub1/services/selbelix-vconnect/GetDeployments". It is evaluated on each read, so it
        /// reflects RegisteredPath at that moment.
        /// </summary>
        public string TenantControllerUrlFormat1 { get { return "{0}/" + RegisteredPath + "/{1}"; } }

        /// <summary>
        /// This is the direct route, used only by the user name and password constructor. Example:
        /// "subscriptions/sub1/GetDeployments".
        /// </summary>
        public string TenantControllerUrlFormat2 { get { return "subscriptions/{0}/{1}"; } }

        #endregion

        #region Client Constructors

        /// <summary>
        /// GetHttpClient reads _userName and _password together and builds its own client with a
        /// Basic header only when both are non-empty. Of the constructors shown, only the user name
        /// and password constructor assigns them. Under the others they stay null, and
        /// GetHttpClient returns the base client.
        /// </summary>
        protected string _userName;
        protected string _password;
        /// <summary>
        /// This optional on-behalf-of user is sent as the x-vconnect-username default header when
        /// it is non-empty. The header goes on each client GetHttpClient builds, including the
        /// short-lived ones used by the disk and custom-command calls.
        /// </summary>
        protected string _tenantUserName;

        /// <summary>
        /// The handler-delegate constructor routes through the registered service path
        /// "services/selbelix-vconnect".
        /// </summary>
        public SelbeLixTenantClient(Uri baseEndpoint, MessageHandlerFactoryDelegate handlerDelegate)
            : base(baseEndpoint, handlerDelegate)
        {
            // RegisteredPath is derived from this name, so the two are set in this order.
            RegisteredServiceName = "selbelix-vconnect";
            // With the name above, this gives "services/selbelix-vconnect", the middle segment of
            // every route this client forms in this mode, for example
            // "sub1/services/selbelix-vconnect/GetNetworks".
            RegisteredPath = "services/" + RegisteredServiceName;

            // This must come after RegisteredPath is set, because reading
            // TenantControllerUrlFormat1 captures RegisteredPath as it is at this moment. Swapping
            // the two lines would store a format built from the earlier RegisteredPath value.
            TenantControllerUrlFormat = TenantControllerUrlFormat1;
        }

        /// <summary>
        /// The message-handler constructor uses the same registered service path as the delegate
        /// constructor.
        /// </summary>
        public SelbeLixTenantClient(Uri baseEndpoint, MessageProcessingHandler handler)
            : base(baseEndpoint, handler)
        {
            // This is the same two-step setup as in the delegate constructor: first the service
            // name, then the path built from it.
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;

            // As in the delegate constructor, the format is captured only after RegisteredPath
            // holds the service path.
            TenantControllerUrlFormat = TenantControllerUrlFormat1;
        }

        /// <summary>
        /// The bearer-token constructor uses the registered service path, and timeout is passed
        /// through to the base.
        /// </summary>
        public SelbeLixTenantClient(Uri baseEndpoint, string bearerToken, Nullable<TimeSpan> timeout = null)
            : base(baseEndpoint, bearerToken, timeout)
        {
            // The base constructor handles the token and the timeout, so this body only fixes the
            // routing.
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;

            // This captures the registered-path format, so calls made through this client use the
            // service route and not the direct subscriptions route.
            TenantControllerUrlFormat = TenantControllerUrlFormat1;
        }

        /// <summary>
        /// This constructor is the only one that talks to the portal directly, using Basic
        /// authentication instead of a bearer token or handler. It does not chain to a base
        /// constructor, so every field the base would set has to be assigned here. Fields are
        /// assigned before GetHttpClient is called because the override reads _userName, _password,
        /// _tenantUserName and _timeout. Creating the client first would send requests without
        /// credentials.
        /// </summary>
        public SelbeLixTenantClient(Uri baseEndpoint, string userName, string password, string tenantUserName = null, Nullable<TimeSpan> timeout = null)
        {
            // Only the endpoint is checked. A null or empty userName or password is accepted;
            // GetHttpClient then returns the base client without a Basic header, while the route
            // format stays the direct one.
            if (baseEndpoint == null)
                throw new ArgumentNullException("baseEndpoint");
            BaseEndpoint = baseEndpoint;
            // Both registered names are empty because routes in this mode take the form
            // "subscriptions/{sub}/{action}". That form does not include a registered service
            // path.
            RegisteredServiceName = string.Empty;
            RegisteredPath = string.Empty;

            // This selects the direct route shape. For example, CreateUri("sub1",
            // "GetDeployments") gives "subscriptions/sub1/GetDeployments".
            TenantControllerUrlFormat = TenantControllerUrlFormat2;

            this._timeout = timeout;
            this._userName = userName;
            this._password = password;
            this._tenantUserName = tenantUserName;
            // The client is built once here. Later changes to the credential fields do not affect
            // httpClient, although clients created by the disk and custom-command methods would
            // read the new values.
            httpClient = GetHttpClient();
        }

        /// <summary>
        /// This constructor uses the given HttpClient as the shared client. Its headers and timeout
        /// are whatever the caller configured. A null client is not rejected here.
        /// </summary>
        public SelbeLixTenantClient(Uri baseEndpoint, HttpClient httpClient)
        {
            // Only the endpoint is validated. The routing set below is the registered service
            // path, the same as in the delegate, handler and token constructors.
            if (baseEndpoint == null)
                throw new ArgumentNullException("baseEndpoint");
            

            BaseEndpoint = baseEndpoint;
            RegisteredServiceName = "selbelix-vconnect";
            RegisteredPath = "services/" + RegisteredServiceName;

            TenantControllerUrlFormat = TenantControllerUrlFormat1;

            // With _userName and _password left null, GetHttpClient falls through to
            // base.GetHttpClient. The disk-operation and custom-command calls therefore get their
            // client from the base class instead of reading this field directly. Settings on the
            // supplied client reach the calls that use httpClient.
            this.httpClient = httpClient;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The Basic header is added only when both the user name and the password are non-empty.
        /// If either is missing, the base client is used, so a half-filled pair gets no Basic
        /// header.
        /// </summary>
        protected override HttpClient GetHttpClient()
        {
            if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password))
            {
                // Example: user "a" with password "b" gives "a:b", which is sent as "Basic YTpi".
                // Encoding.ASCII turns any non-ASCII character into '?' before encoding. Such a
                // credential is therefore sent altered.
                var authString = string.Format("{0}:{1}", _userName, _password);
                var encodedAuthString = System.Convert.ToBase64String(Encoding.ASCII.GetBytes(authString));
                
                // A fresh client is built on each call. The constructor stores one as the shared
                // httpClient, and the disk-operation and custom-command methods each take another
                // and dispose it with using, so the headers are set on each new instance.
                var client = new HttpClient();
                // As a default header, the Basic value goes out on every request sent through this
                // client without any per-request code.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedAuthString);
                // The on-behalf-of user header is optional. It is added only when a tenant user
                // name was given.
                if (!string.IsNullOrEmpty(_tenantUserName))
                    client.DefaultRequestHeaders.Add("x-vconnect-username", _tenantUserName);

                // A null timeout leaves HttpClient's own default timeout in place.
                if (_timeout != null)
                    client.Timeout = _timeout.Value;

                return client;
            }

            // This is reached when either credential is null or empty. The override adds no header
            // here, so a set _tenantUserName is not applied on this path.
            return base.GetHttpClient();
        }

        #endregion

        #region Url and request and response creation methods

        /// <summary>
        /// Instantiate url with subscription id and action
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public string CreateUri(string subscriptionId, string action)
        {
            // The invariant culture keeps formatting independent of the thread culture. Both
            // arguments are strings and are inserted as given, so an action with a leading slash
            // keeps that slash in the path.
            return string.Format(CultureInfo.InvariantCulture, this.TenantControllerUrlFormat, subscriptionId, action);
        }

        #endregion

        /// <summary>
        /// Fetches the subscription's enabled feature set. Like most GET calls here, it passes an
        /// empty query and asks for ResponseContentRead. GetAsync then completes only after the
        /// whole body is buffered, so the later read does not go back to the network.
        /// </summary>
        public async Task<ProductFeatures> GetEnabledFeatures(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetEnabledFeatures"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            // The status check runs before any read, so deserialization only happens on a response
            // that has passed EnsureSucessStatusCode.
            EnsureSucessStatusCode(response);

            // ReadAsAsync chooses a media formatter from the response content type and maps the
            // JSON body onto ProductFeatures.
            return await response.Content.ReadAsAsync<ProductFeatures>();
        }

        public async Task<LongRunningJobStatus> GetLongJobStatusAsync(string subscriptionId, string jobId)
        {
            // jobId is inserted as given. A null id still sends the key with an empty value,
            // "jobId=", because string.Format writes null as empty text.
            string queryString = string.Format("jobId={0}", jobId);
            // The action carries a nested segment, so the path ends in ".../LongRunningJob/Status"
            // under the subscription route. CreateUri neither splits nor escapes it.
            var path = CreateUri(subscriptionId, "LongRunningJob/Status");

            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobStatus>();
        }

        /// <summary>
        /// The call takes no parameters beyond the subscription. The reply is a JSON array, read as
        /// a list of strings.
        /// </summary>
        public async Task<List<string>> GetVMCustomPropertiesAsync(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVMCustomProperties"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }
        
        public async Task<List<string>> GetConnectionNetworksAsync(string subscriptionId, int connectionId)
        {
            // connectionId is an int, so it prints as plain digits; for example, 7 gives
            // "connectionId=7". The key is passed as a format argument instead of being written
            // into the pattern, which produces the same text.
            string queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetConnectionNetworks"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<List<string>> GetConnectionDVSwitchesAsync(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            // The enum is formatted by name. For example, a value named Foo gives
            // "connectionType=Foo".
            string queryString = string.Format("{0}={1}&{2}={3}",
                "connectionId", connectionId, "connectionType", connectionType);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetConnectionDVSwitches"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }
        /// <summary>
        /// The query shape is the same as in GetConnectionNetworksAsync. Only the action, which has
        /// no Get prefix, and the element type SpfNetworkInfo differ.
        /// </summary>
        public async Task<List<SpfNetworkInfo>> GetSpfVmCloudConnectionNetworksAsync(string subscriptionId, int connectionId)
        {
            string queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "SpfVmCloudConnectionNetworks"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<SpfNetworkInfo>>();
        }

        /// <summary>
        /// Sends the subnet request as a JSON POST body with no query string and reads back a
        /// single SpfNetworkSubnetOut object.
        /// </summary>
        public async Task<SpfNetworkSubnetOut> SpfVmCloudNetworkSubnetsAsync(string subscriptionId, SpfSubnetRequestIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "SpfVmCloudNetworkSubnets"), "");

            // AbsoluteUri gives PostAsJsonAsync the escaped string form of the address built
            // above.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SpfNetworkSubnetOut>();
        }

        /// <summary>
        /// Posts the script input as JSON to the InvokeParameterDataSourceScript action and maps
        /// the reply onto ParameterRemoteSourceOut.
        /// </summary>
        public async Task<ParameterRemoteSourceOut> InvokeParameterDataSourceScriptAsync(string subscriptionId, ParameterScriptInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "InvokeParameterDataSourceScript"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParameterRemoteSourceOut>();
        }

        /// <summary>
        /// Uses the same input type and request shape as InvokeParameterDataSourceScriptAsync. Only
        /// the action and the ParameterValidationOut result differ.
        /// </summary>
        public async Task<ParameterValidationOut> InvokeParameterValidationScriptAsync(string subscriptionId, ParameterScriptInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "InvokeParameterValidationScript"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParameterValidationOut>();
        }

        #region ARM template

        /// <summary>
        /// The reply is read as a single JSON number and converted to long, with no wrapper object
        /// expected.
        /// </summary>
        public async Task<long> CreateArmTemplate(string subscriptionId, ArmTemplateInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateArmTemplate"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<long>();
        }

        /// <summary>
        /// templateId travels in the query string and the template in the JSON body. Nothing is
        /// read back, so the task completes once the status check has run.
        /// </summary>
        public async Task UpdateArmTemplate(string subscriptionId, long templateId, ArmTemplateInput input)
        {
            string queryString = string.Format("{0}={1}", "templateId", templateId);
           
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateArmTemplate"), queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// This uses the GetAsync overload without a completion option. Its default is
        /// ResponseContentRead, so the call matches the explicit form used elsewhere.
        /// </summary>
        public async Task<List<ArmTemplateBasicInfo>> ListTenantArmTemplates(string subscriptionId)
        {
            string path = CreateUri(subscriptionId, "ListTenantArmTemplates");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ArmTemplateBasicInfo>>();
        }

        /// <summary>
        /// Returns one template. The id goes in the query; for example, 12 gives "templateId=12".
        /// </summary>
        public async Task<ArmTemplateOut> GetTenantArmTemplate(string subscriptionId, long templateId)
        {
            string queryString = string.Format("{0}={1}", "templateId", templateId);
            string path = CreateUri(subscriptionId, "GetTenantArmTemplate");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ArmTemplateOut>();
        }

        /// <summary>
        /// Sends the same query as GetTenantArmTemplate to a different action and reads the reply
        /// as ParametersList.
        /// </summary>
        public async Task<ParametersList> GetArmTemplateParameters(string subscriptionId, long templateId)
        {
            string queryString = string.Format("{0}={1}", "templateId", templateId);
            string path = CreateUri(subscriptionId, "GetArmTemplateParameters");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParametersList>();
        }

        /// <summary>
        /// Both ids go in the query. resourceGroupId is a long and subscriptionConnectionId an int,
        /// and both print as plain digits.
        /// </summary>
        public async Task<ArmTemplateDeploymentCreationOptions> GetArmTemplateDeploymentCreationOptions(string subscriptionId, long resourceGroupId, int subscriptionConnectionId)
        {
            string queryString = string.Format("{0}={1}&{2}={3}",
                "resourceGroupId", resourceGroupId, "subscriptionConnectionId", subscriptionConnectionId);
            string path = CreateUri(subscriptionId, "GetArmTemplateDeploymentCreationOptions");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ArmTemplateDeploymentCreationOptions>();
        }

        /// <summary>
        /// The placement values go in the query and the template parameters go in the JSON body.
        /// For example, connectionId 3, resourceGroupId 10, location "westus" and name "d1" give
        /// "connectionId=3&amp;resourceGroupId=10&amp;azureResourceGroupLocation=westus&amp;deploymentName=d1".
        /// </summary>
        public async Task<DeploymentInfoOut> DeployArmTemplate(string subscriptionId, int connectionId, long resourceGroupId, string azureResourceGroupLocation, string deploymentName, DeployResourceTemplateInput input)
        {
            var queryString = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}",
                "connectionId", connectionId, "resourceGroupId", resourceGroupId, 
                "azureResourceGroupLocation", azureResourceGroupLocation, "deploymentName", deploymentName);

            string path = CreateUri(subscriptionId, "DeployArmTemplate");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentInfoOut>();
        }

        /// <summary>
        /// Posts the clone request and reads the reply as ResourceTemplateParamDef, not as a
        /// template record.
        /// </summary>
        public async Task<ResourceTemplateParamDef> CloneRepositoryArmTemplate(string subscriptionId, CloneRepoArmTemplateInput input)
        {
            string path = CreateUri(subscriptionId, "CloneRepositoryArmTemplate");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ResourceTemplateParamDef>();
        }

        /// <summary>
        /// The same LocalShareTemplateDetails type is both sent and returned.
        /// </summary>
        public async Task<LocalShareTemplateDetails> CloneLocalShareArmTemplate(string subscriptionId, LocalShareTemplateDetails input)
        {
            string path = CreateUri(subscriptionId, "CloneLocalShareArmTemplate");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LocalShareTemplateDetails>();
        }

        public async Task<List<string>> ListRepositoryArmTemplatesCompanies(string subscriptionId, string companyNameContains = null)
        {
            // When the filter is null, the query still carries "companyNameContains=" with an
            // empty value.
            var queryString = string.Format("{0}={1}", "companyNameContains", companyNameContains);
            string path = CreateUri(subscriptionId, "ListRepositoryArmTemplatesCompanies");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<List<StoredTemplateDetails>> ListRepositoryArmTemplates(string subscriptionId, 
            string templateType = null, string subCategory = null, string company = null, string userId = null, string templateNameContains = null, int top = 100)
        {
            // The format places top at {9} and templateNameContains at {11}, matching the argument
            // order. The defaults produce
            // "templateType=&subCategory=&company=&userId=&top=100&templateNameContains=".
            var queryString = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}&{10}={11}",
                "templateType", templateType, "subCategory", subCategory, "company", company, "userId", userId, "top", top, "templateNameContains", templateNameContains);
            string path = CreateUri(subscriptionId, "ListRepositoryArmTemplates");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<StoredTemplateDetails>>();
        }
        /// <summary>
        /// No filters are sent: the query is empty, and the reply is whatever list the server
        /// returns for the subscription.
        /// </summary>
        public async Task<List<LocalShareTemplateDetails>> ListLocalShareArmTemplates(string subscriptionId)
        {
            string path = CreateUri(subscriptionId, "ListLocalShareArmTemplates");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<LocalShareTemplateDetails>>();
        }

        /// <summary>
        /// Sends one query value and reads the reply as a JSON array of AzureLocation.
        /// </summary>
        public async Task<List<AzureLocation>> GetAzureLocations(string subscriptionId, int subscriptionConnectionId)
        {
            var queryString = string.Format("{0}={1}", "subscriptionConnectionId", subscriptionConnectionId);
            string path = CreateUri(subscriptionId, "GetAzureLocations");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureLocation>>();
        }

        public async Task<List<AzureVmImageResource>> ListAzureVmImageResources(string subscriptionId, int subscriptionConnectionId, string location=null, string publisherName=null, string offerName=null, string skuName=null)
        {
            // Null image filters are sent as empty parameters and not left out.
            var queryString = string.Format("{0}={1}&location={2}&publisherName={3}&offerName={4}&skuName={5}",
                "subscriptionConnectionId", subscriptionConnectionId, location, publisherName, offerName, skuName);
            string path = CreateUri(subscriptionId, "ListAzureVmImageResources");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureVmImageResource>>();
        }
        /// <summary>
        /// Unlike ListAzureVmImageResources, this call takes no image filters and reads a single
        /// AzureVMImagesOut object.
        /// </summary>
        public async Task<AzureVMImagesOut> ListAzureVmImage(string subscriptionId, int subscriptionConnectionId)
        {
            var queryString = string.Format("{0}={1}", "subscriptionConnectionId", subscriptionConnectionId);
            string path = CreateUri(subscriptionId, "ListAzureVmImage");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<AzureVMImagesOut>();
        }

        /// <summary>
        /// All seven values are sent in the query. A null string among them still produces its key
        /// with an empty value.
        /// </summary>
        public async Task<AzureVirtualMachineImage> GetAzureVirtualMachineImage(string subscriptionId, int subscriptionConnectionId, string location, string publisherName, string offerName, string skuName, string version)
        {
            var queryString = string.Format("{0}={1}&location={2}&publisherName={3}&offerName={4}&skuName={5}&version={6}",
                "subscriptionConnectionId", subscriptionConnectionId, location, publisherName, offerName, skuName, version);
            string path = CreateUri(subscriptionId, "GetAzureVirtualMachineImage");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<AzureVirtualMachineImage>();
        }

        /// <summary>
        /// name goes in the query, and the ParamVal list is posted as a JSON array body.
        /// </summary>
        public async Task<OperationResultOut> CloneAzureVmImage(string subscriptionId, string name, List<ParamVal> input)
        {
            var queryString = string.Format("{0}={1}",
                "name", name);
            string path = CreateUri(subscriptionId, "CloneAzureVmImage");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Both ids default to 0, and 0 is still sent, so with no id arguments the query is
        /// "resourceGroupId=0&amp;subscriptionConnectionId=0".
        /// </summary>
        public async Task<List<AzureResourceGroup>> GetAzureResourceGroups(string subscriptionId, long resourceGroupId = 0, int subscriptionConnectionId = 0)
        {
            var queryString = string.Format("{0}={1}&{2}={3}",
                "resourceGroupId", resourceGroupId, "subscriptionConnectionId", subscriptionConnectionId);
            string path = CreateUri(subscriptionId, "GetAzureResourceGroups");
            var fullUri = CreateRequestUri(path, queryString);

            // The body is an anonymous object with a single "subscriptionId" property. The ids
            // travel in the query string.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, new { subscriptionId });
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResourceGroup>>();
        }

        public async Task<List<AzureResourceOut>> GetAzureResources(string subscriptionId, string resourceGroup=null, string resourceType=null,  string defaultLocation=null, int? top=null)
        {
            string path = CreateUri(subscriptionId, "GetAzureResources");
            var fullUri = CreateRequestUri(path, "");
            // All filters go in the JSON body, not the query string. Null members are serialized
            // as they are.
            var data = new { subscriptionId, resourceGroup, resourceType,defaultLocation, top };

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, data);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResourceOut>>();
        }

        /// <summary>
        /// Builds the request body from the arguments. When no location is given,
        /// AzureResourceGroupLocation is null in the body.
        /// </summary>
        public async Task<OperationResultOut> CreateAzureResourceGroup(string subscriptionId, int subscriptionConnectionId, long resourceGroupId, string azureResourceGroup, string azureResourceGroupLocation = null)
        {
            string path = CreateUri(subscriptionId, "CreateAzureResourceGroup");
            var fullUri = CreateRequestUri(path, "");

            var input = new CreateAzureResourceGroupInput { SubscriptionConnectionId = subscriptionConnectionId, ResourceGroupId = resourceGroupId, AzureResourceGroup = azureResourceGroup, AzureResourceGroupLocation = azureResourceGroupLocation };
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Uses HTTP DELETE, so every identifier, including the Azure group name, is carried in the
        /// query string. The reply is still read as OperationResultOut.
        /// </summary>
        public async Task<OperationResultOut> DeleteAzureResourceGroup(string subscriptionId, int subscriptionConnectionId, long resourceGroupId, string azureResourceGroup)
        {
            var queryString = string.Format("{0}={1}&{2}={3}&{4}={5}",
               "subscriptionConnectionId", subscriptionConnectionId, "resourceGroupId", resourceGroupId, "azureResourceGroup", azureResourceGroup);

            string path = CreateUri(subscriptionId, "DeleteAzureResourceGroup");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.DeleteAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// The resource object is posted as the JSON body, and the reply is read as
        /// OperationResultOut.
        /// </summary>
        public async Task<OperationResultOut> CreateOrUpdateResources(string subscriptionId, AzureResourceIn resource)
        {
            var queryString = string.Format("{0}={1}",
               "resource", resource);

            string path = CreateUri(subscriptionId, "CreateOrUpdateResources");
            var fullUri = CreateRequestUri(path, queryString);

            
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, resource);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Deletion uses POST with a body, not DELETE, so the resource coordinates are carried as
        /// JSON fields of an AzureResourceOut.
        /// </summary>
        public async Task<OperationResultOut> DeleteAzureResource(string subscriptionId, int subscriptionConnectionId, string resourceGroupName, string resourceName, string resourceType)
        {
            string path = CreateUri(subscriptionId, "DeleteAzureResource");
            // Both SubscriptionId and Subscription_Id are set, so the body carries the
            // subscription under either name.
            var resource = new AzureResourceOut { SubscriptionId=subscriptionId, Subscription_Id=subscriptionId, SubscriptionConnectionId=subscriptionConnectionId, ResourceGroup=resourceGroupName, ResourceType=resourceType, ResourceName=resourceName };
            var fullUri = CreateRequestUri(path, "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, resource);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }
        #endregion ARM template Management

        #region Backup Management

        /// <summary>
        /// This lookup uses POST: the BackupScheduleIn filter is sent as the JSON body, and a list
        /// comes back.
        /// </summary>
        public async Task<List<BackupScheduleOut>> GetBackupSchedulesAsync(string subscriptionId, BackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetBackupSchedules"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BackupScheduleOut>>();
        }

        /// <summary>
        /// Sends a GET with no query and reads the reply as a list of connection summaries.
        /// </summary>
        public async Task<List<BackupConnectionBasicInfo>> GetBackupConnectionsAsync(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetBackupConnections"), "");
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BackupConnectionBasicInfo>>();
        }

        /// <summary>
        /// The reply is read as LongRunningJobInfo, not as a schedule record.
        /// </summary>
        public async Task<LongRunningJobInfo> CreateBackupScheduleAsync(string subscriptionId,  CreateBackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateBackupSchedule"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }

        /// <summary>
        /// Same shape as CreateBackupScheduleAsync, with UpdateBackupScheduleIn as the body.
        /// </summary>
        public async Task<LongRunningJobInfo> UpdateBackupScheduleAsync(string subscriptionId, UpdateBackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateBackupSchedule"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }

        /// <summary>
        /// The options are requested with POST, and the input object is sent as the body.
        /// </summary>
        public async Task<CreateBackupScheduleOptions> GetCreateBackupScheduleOptions(string subscriptionId, GetBackupCreateOptionsInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetCreateBackupScheduleOptions"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateBackupScheduleOptions>();
        }

        /// <summary>
        /// DeleteBackupSchedule, RunBackupSchedule and OperateBackupSchedule share one shape:
        /// BackupScheduleIn is posted as JSON and OperationResultOut is read back. Only the action
        /// differs.
        /// </summary>
        public async Task<OperationResultOut> DeleteBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteBackupSchedule"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Same request shape as DeleteBackupSchedule, sent to RunBackupSchedule.
        /// </summary>
        public async Task<OperationResultOut> RunBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RunBackupSchedule"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Same request shape as DeleteBackupSchedule, sent to OperateBackupSchedule.
        /// </summary>
        public async Task<OperationResultOut> OperateBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "OperateBackupSchedule"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        public async Task<List<BackupRestorePointOut>> GetRestorePointsAsync(string subscriptionId, int connectionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetRestorePoints"), "");
            // The connection id is posted as a bare JSON number, not wrapped in an object.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), connectionId);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BackupRestorePointOut>>();
        }

        /// <summary>
        /// Posts the chosen restore point and reads back LongRunningJobInfo.
        /// </summary>
        public async Task<LongRunningJobInfo> RestoreVMAsync(string subscriptionId, BackupRestorePointIn input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RestoreVM"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }

        public async Task<string> GetSampleWizardDetailsAsync(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetSampleWizardDetails"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The body is returned as raw text, without JSON parsing.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Posts the RestorePointIn body and reads an OperationResultOut.
        /// </summary>
        public async Task<OperationResultOut> DeleteRestorePoint(string subscriptionId, RestorePointIn restorePointIn)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteRestorePoint"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, restorePointIn);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<OperationResultOut>();
        }

        /// <summary>
        /// Sends a GET with no query and reads the reply as a list of
        /// VMCloudBackupConnectionBasicInfo.
        /// </summary>
        public async Task<List<VMCloudBackupConnectionBasicInfo>> GetVMCloudBackupConnections(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVMCloudBackupConnections"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<VMCloudBackupConnectionBasicInfo>>();
        }

        public async Task<List<SubscriptionBackupConnectionInfo>> GetDetailedSubscriptionConnections(string subscriptionId, string vmPlatform, int subscriptionConnectionId)
        {
            // The query key for subscriptionConnectionId is "connectionId", not the parameter's
            // name. vmPlatform comes first, for example "vmPlatform=x&connectionId=5".
            var queryString = string.Format("{0}={1}&{2}={3}", "vmPlatform", vmPlatform, "connectionId", subscriptionConnectionId);
            var path = CreateUri(subscriptionId, "GetDetailedSubscriptionConnections");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<SubscriptionBackupConnectionInfo>>();
        }
          
        #endregion Backup Management
        
        #region VM Deployment Life-cycle Management

        public async Task<List<DeploymentInfoOut>> GetDeploymentsAsync(string subscriptionId)
        {
            // The user id comes from the current ASP.NET request. It is read before the first
            // await. Outside a request, HttpContext.Current is null and this line throws
            // NullReferenceException.
            var userId = HttpContext.Current.User.Identity.Name;
            // The name is joined by concatenation; for example, an identity named "user1" gives
            // "userId=user1".
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeployments"), "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DeploymentInfoOut>>();
        }

        public async Task<List<OperationInfoOut>> GetOperationsAsync(string subscriptionId, long deploymentId)
        {
            // The user id comes from the current ASP.NET request's identity, and the same
            // null-context rule as in GetDeploymentsAsync applies. It is sent together with the
            // deployment id.
            var userId = HttpContext.Current.User.Identity.Name;
            var queryString = string.Format("{0}={1}&{2}={3}",
                "deploymentId", deploymentId, "userId", userId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetOperations"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<OperationInfoOut>>();
        }

        /// <summary>
        /// Nothing is read back, so the task finishing after the status check is the only result.
        /// </summary>
        public async Task RetryDeploymentAsync(string subscriptionId, long id)
        {
            var queryString = string.Format("{0}={1}", "id", id);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RetryDeployment"), queryString);

            // The id is sent both in the query string and as a bare JSON number in the body.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same request shape as RetryDeploymentAsync, sent to PauseDeployment.
        /// </summary>
        public async Task PauseDeploymentAsync(string subscriptionId, long id)
        {
            var queryString = string.Format("{0}={1}", "id", id);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "PauseDeployment"), queryString);

            // The id is sent both in the query string and as a bare JSON number in the body.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same request shape as RetryDeploymentAsync, sent to CancelDeployment.
        /// </summary>
        public async Task CancelDeploymentAsync(string subscriptionId, long id)
        {
            var queryString = string.Format("{0}={1}", "id", id);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CancelDeployment"), queryString);

            // The id is sent both in the query string and as a bare JSON number in the body.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// vmConfigId goes in the query, and the reply is read as a ParamDef parameter definition.
        /// </summary>
        public async Task<ParamDef> GetTenantDeploymentParams(string subscriptionId, long vmConfigId)
        {
            var queryString = string.Format("{0}={1}", "vmConfigId", vmConfigId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetTenantDeploymentParams"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParamDef>();
        }

        /// <summary>
        /// This filtered listing is sent as a POST, with the GetDeploymentInput filter as the body.
        /// </summary>
        public async Task<List<DeploymentInfoOut>> GetDeploymentData(string subscriptionId, GetDeploymentInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentData"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DeploymentInfoOut>>();
        }

        /// <summary>
        /// Sends one id in the query and reads the reply as DeploymentRequestParamsOut.
        /// </summary>
        public async Task<DeploymentRequestParamsOut> GetTenantDeploymentRequestParams(string subscriptionId, long deploymentRequestId)
        {
            var queryString = string.Format("{0}={1}", "deploymentRequestId", deploymentRequestId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetTenantDeploymentRequestParams"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentRequestParamsOut>();
        }
        #endregion VM Deployment Life-cycle Management

        #region Deployment Request Management
        public async Task<List<DeploymentRequestInfoOut>> GetDeploymentRequestsAsync(string subscriptionId)
        {
            // The user id comes from the current ASP.NET request's identity, and the same
            // null-context rule as in GetDeploymentsAsync applies.
            var userId = HttpContext.Current.User.Identity.Name;
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentRequests"), "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DeploymentRequestInfoOut>>();
        }

        /// <summary>
        /// The id is joined by concatenation, and a long prints as plain digits; for example, 15
        /// gives "deploymentRequestId=15".
        /// </summary>
        public async Task<SubmittedRequestFormDetails> GetRequestFormForDeploymentRequestId(string subscriptionId, long deploymentRequestId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetRequestFormForDeploymentRequestId"), "deploymentRequestId=" + deploymentRequestId);
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SubmittedRequestFormDetails>();
        }

        /// <summary>
        /// The method name has no Get prefix, but it calls the GetDeploymentRequestApprovalData
        /// action.
        /// </summary>
        public async Task<List<PromptInfoOut>> DeploymentRequestApprovalData(string subscriptionId, long deploymentRequestId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentRequestApprovalData"), "deploymentRequestId=" + deploymentRequestId);
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<PromptInfoOut>>();
        }

        /// <summary>
        /// Posts the deploy input and reads back the resulting DeploymentInfoOut.
        /// </summary>
        public async Task<DeploymentInfoOut> DeployApprovedDeploymentRequest(string subscriptionId, DeployDeploymentRequestInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeployApprovedDeploymentRequest"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentInfoOut>();
        }

        public async Task DeleteDeploymentRequestAsync(string subscriptionId, long deploymentRequestId)
        {

            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteDeploymentRequest"), "");

            // The request id is posted as a bare JSON number, with nothing in the query string.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
        }

        public async Task ApproveDeploymentRequestAsync(string subscriptionId, long deploymentRequestId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "ApproveDeploymentRequest"), "");

            // The request id is posted as a bare JSON number, with nothing in the query string.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
        }

        public async Task DenyDeploymentRequestAsync(string subscriptionId, long deploymentRequestId)
        {

            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DenyDeploymentRequest"), "");

            // The request id is posted as a bare JSON number, with nothing in the query string.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// The argument order differs from the other methods: deploymentRequestId comes before
        /// subscriptionId. It is also an int here, while the related methods take a long.
        /// </summary>
        public async Task<string> EditDeploymentRequestAsync(int deploymentRequestId, string subscriptionId, CreateDeploymentRequestInput input)
        {
            var queryString = string.Format("{0}={1}", "deploymentRequestId", deploymentRequestId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "EditDeploymentRequest"), queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            
            // The body is read as a JSON string value.
            return await response.Content.ReadAsAsync<String>();
        }

        /// <summary>
        /// Sends a GET with no query and returns the options object for creating a request.
        /// </summary>
        public async Task<DeploymentRequestCreateOptions> GetDeploymentRequestCreateOptions(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentRequestCreateOptions"), "");
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentRequestCreateOptions>();
        }

        /// <summary>
        /// Posts the new request and reads CreateDeploymentRequestResult.
        /// </summary>
        public async Task<CreateDeploymentRequestResult> CreateDeploymentRequestAsync(string subscriptionId, CreateDeploymentRequestInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateDeploymentRequest"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateDeploymentRequestResult>();
        }

        /// <summary>
        /// Uses the same CreateDeploymentRequestInput as CreateDeploymentRequestAsync but posts it
        /// to the cost-estimate action.
        /// </summary>
        public async Task<DeploymentRequestCostEstimateOut> GetDeploymentRequestCostEstimate(string subscriptionId, CreateDeploymentRequestInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentRequestCostEstimate"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentRequestCostEstimateOut>();
        }

        /// <summary>
        /// Sends the same filter body as GetDeploymentData to GetDeploymentRequestData and reads
        /// the reply as request records.
        /// </summary>
        public async Task<List<DeploymentRequestInfoOut>> GetDeploymentRequestData(string subscriptionId, GetDeploymentInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetDeploymentRequestData"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DeploymentRequestInfoOut>>();
        }

        
        #endregion

        #region Deployment Request Prompt Management

        /// <summary>
        /// The action is "DeploymentRequestPrompts", without a Get prefix, and the request id goes
        /// in the query under the key "id".
        /// </summary>
        public async Task<List<PromptInfoOut>> GetDeploymentRequestPromptsAsync(string subscriptionId, long id)
        {
            var queryString = string.Format("{0}={1}", "id", id);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeploymentRequestPrompts"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<PromptInfoOut>>();
        }

        /// <summary>
        /// The prompt response goes in the JSON body, and the reply is the prompt as read back from
        /// the server.
        /// </summary>
        public async Task<PromptInfoOut> UpdatePrompt(string subscriptionId, PromptResponseInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "/UpdatePrompt"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<PromptInfoOut>();
        }

        /// <summary>
        /// Delegates to GetUserPrompts with the pending action. The three paging values pass
        /// through unchanged, nulls included.
        /// </summary>
        public async Task<List<PromptInfoOut>> GetPendingUserPromptsAsync(string subscriptionId, DateTime? fromDateTime, long? startIndex, int? top)
        {
            var userPromptsApi = "/PendingUserPrompts";
            var prompts = await GetUserPrompts(subscriptionId, fromDateTime, startIndex, top, userPromptsApi);
            return prompts;
        }

        /// <summary>
        /// Same as GetPendingUserPromptsAsync except for the completed action.
        /// </summary>
        public async Task<List<PromptInfoOut>> GetCompletedUserPromptsAsync(string subscriptionId, DateTime? fromDateTime, long? startIndex, int? top)
        {
            var userPromptsApi = "/CompletedUserPrompts";
            var prompts = await GetUserPrompts(subscriptionId, fromDateTime, startIndex, top, userPromptsApi);
            return prompts;
        }

        public async Task<List<PromptInfoOut>> GetDeploymentRequestApprovals(string subscriptionId)
        {
            // Approvals are limited to prompts from the last seven days, measured in UTC. Start
            // index and top are left empty, so the server applies its own paging.
            var fromDateTime = DateTime.UtcNow.AddDays(-7);
            var userPromptsApi = "/GetAllUserPrompts";
            var prompts = await GetUserPrompts(subscriptionId, fromDateTime, null, null, userPromptsApi);
            return prompts;
        }

        /// <summary>
        /// No query string is added, and nothing is read back after the status check.
        /// </summary>
        public async Task CancelDeploymentRequestAsync(string subscriptionId, long requestFormId)
        {

            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CancelDeploymentRequest"), "");

            // The request form id is posted as a bare JSON number.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), requestFormId);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Shared by the pending, completed and all-prompts queries, which differ only in the
        /// action path passed in. Null arguments format as empty values. For example, with no start
        /// index or top the query ends "&amp;startIndex=&amp;top=".
        /// </summary>
        private async Task<List<PromptInfoOut>> GetUserPrompts(string subscriptionId, DateTime? fromDateTime, long? startIndex,int? top, string userPromptsApi)
        {
            // string.Format is given the invariant culture, so fromDateTime is written in the same
            // date format as the request form queries, whatever the thread culture is.
            var queryString = string.Format(CultureInfo.InvariantCulture, "{0}={1}&{2}={3}&{4}={5}", "fromDateTime", fromDateTime, "startIndex", startIndex, "top", top);
            // The action string keeps the leading slash each caller gives it and is passed to
            // CreateUri unchanged.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, userPromptsApi), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<PromptInfoOut>>();
        }

        public async Task CloseDeploymentRequestAsync(string subscriptionId, long id)
        {

            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CloseDeploymentRequest"), "");

            // The id is posted as a bare JSON number.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }
        #endregion

        #region Deployment Attachment management

        /// <summary>
        /// The attachment identifiers go in the query string and the file goes as the only
        /// multipart part, named by attachment.Name. A null attachment throws
        /// NullReferenceException before any request is sent.
        /// </summary>
        public async Task<string> UploadAttachmentsAsync(string subscriptionId, DeploymentRequestAttachmentData attachment)
        {
            // Reads three members of attachment to build the query. This is where a null
            // attachment first fails.
            var queryString = string.Format("{0}={1}&{2}={3}&{4}={5}",
                "requestFormId", attachment.RequestFormId,
                "attachmentId", attachment.AttachmentId,
                "isCreateMode", attachment.IsCreateMode);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UploadAttachments"), queryString);

            // Holds a single part. MultipartFormDataContent generates its own boundary.
            var content = new MultipartFormDataContent();
            // The stream is read from its current position when the request is sent, so callers
            // pass it positioned at the start of the data.
            var fileContent = new StreamContent(attachment.StreamContent);
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                FileName = attachment.Name
            };

            // The part is added without a form field name. The Content-Disposition set above
            // carries only the type and the file name.
            content.Add(fileContent);
            // SendAsync is used because the multipart content is built by hand. The route comes
            // from the same CreateUri and CreateRequestUri pair as the other calls.
            var message = new HttpRequestMessage {RequestUri = fullUri, Method = HttpMethod.Post, Content = content};
            HttpResponseMessage response = await httpClient.SendAsync(message);
            EnsureSucessStatusCode(response);

            // The body is read as a JSON string value.
            return await response.Content.ReadAsAsync<String>();
        }

        /// <summary>
        /// ResponseContentRead buffers the whole reply, which is then mapped onto
        /// DeploymentRequestAttachmentDataOut.
        /// </summary>
        public async Task<DeploymentRequestAttachmentDataOut> DownloadAttachment(string subscriptionId, long attachmentId)
        {
            var queryString = string.Format("{0}={1}",
                "attachmentId", attachmentId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DownloadAttachment"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.ToString(), HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentRequestAttachmentDataOut>();
        }
        #endregion

        #region Backup Target Management
        /// <summary>
        /// Lists the subscription's backup targets as DataDomainConnectionOut records.
        /// </summary>
        public async Task<List<DataDomainConnectionOut>> GetBackupTargetsForSubscriptionAsync(string subscriptionId)
        {
            var path = CreateUri(subscriptionId, "GetBackupTargetsForSubscription");
            var fullUri = CreateRequestUri(path, "");
        
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DataDomainConnectionOut>>();
        }

        /// <summary>
        /// The server action is named "AddBackupTarget", not "CreateBackupTarget".
        /// </summary>
        public async Task CreateBackupTargetAsync(string subscriptionId, DataDomainConnectionIn connection)
        {
            var path = CreateUri(subscriptionId, "AddBackupTarget");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, connection);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Uses PUT, while CreateBackupTargetAsync and DeleteBackupTargetAsync use POST.
        /// </summary>
        public async Task UpdateBackupTargetAsync(string subscriptionId, DataDomainConnectionIn connection)
        {
            var path = CreateUri(subscriptionId, "UpdateBackupTarget");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.PutAsJsonAsync(fullUri.AbsoluteUri, connection);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteBackupTargetAsync(string subscriptionId, int connectionId)
        {
            var path = CreateUri(subscriptionId, "DeleteBackupTarget");
            var fullUri = CreateRequestUri(path, "");

            // The connection id is posted as a bare JSON number.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, connectionId);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// connectionId selects the connection, and the reply is read as TenantSubscriptionMTrees.
        /// </summary>
        public async Task<TenantSubscriptionMTrees> GetMTreesForSubscriptionAsync(string subscriptionId, int connectionId)
        {
            string path = CreateUri(subscriptionId, "GetMTreesForSubscription");

            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantSubscriptionMTrees>();
        }

        /// <summary>
        /// CreateMTreeAsync, UpdateMTreeAsync and DeleteMTreeAsync each put connectionId in the
        /// query and the MTree in the body. Create and delete use POST; update uses PUT.
        /// </summary>
        public async Task CreateMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            string path = CreateUri(subscriptionId, "CreateMTree");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Uses PUT, unlike the create and delete MTree calls.
        /// </summary>
        public async Task UpdateMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            string path = CreateUri(subscriptionId, "UpdateMTree");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PutAsJsonAsync(fullUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Deletion posts the full MTree body, so the DELETE verb is not used here.
        /// </summary>
        public async Task DeleteMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            string path = CreateUri(subscriptionId, "DeleteMTree");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Lists the CIFS shares for the connection as CifsShareOut records.
        /// </summary>
        public async Task<List<CifsShareOut>> GetCifsSharesForMTreesAsync(string subscriptionId, int connectionId)
        {
            string path = CreateUri(subscriptionId, "GetCifsSharesForMTrees");

            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CifsShareOut>>();
        }

        /// <summary>
        /// CIFS create uses POST, update uses PUT, and delete uses DELETE with the share id in the
        /// query.
        /// </summary>
        public async Task CreateCifsShareAsync(string subscriptionId, int connectionId, CifsShareIn cifsShareIn)
        {
            string path = CreateUri(subscriptionId, "CreateCifsShare");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), cifsShareIn);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateCifsShareAsync(string subscriptionId, int connectionId, CifsShareUpdateDef cifsShareUpdateDef)
        {
            string path = CreateUri(subscriptionId, "UpdateCifsShare");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PutAsJsonAsync(fullUri.ToString(), cifsShareUpdateDef);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// DELETE carries no body, so both ids go in the query, for example
        /// "connectionId=5&amp;cifsShareId=s1".
        /// </summary>
        public async Task DeleteCifsShareAsync(string subscriptionId, int connectionId, string cifsShareId)
        {
            string path = CreateUri(subscriptionId, "DeleteCifsShare");
            var queryString = string.Format("{0}={1}&{2}={3}", "connectionId", connectionId, "cifsShareId", cifsShareId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.DeleteAsync(fullUri);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same query shape as GetCifsSharesForMTreesAsync, read as NfsExport records.
        /// </summary>
        public async Task<List<NfsExport>> ListNfsExportsAsync(string subscriptionId, int connectionId)
        {
            string path = CreateUri(subscriptionId, "ListNfsExports");

            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<NfsExport>>();
        }
        /// <summary>
        /// Sends a POST with the NfsExportIn body; nothing is read back.
        /// </summary>
        public async Task CreateNfsExportAsync(string subscriptionId, int connectionId, NfsExportIn nfsExportIn)
        {
            string path = CreateUri(subscriptionId, "CreateNfsExport");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), nfsExportIn);
            EnsureSucessStatusCode(response);
        }
        /// <summary>
        /// Sends a PUT with the NfsExportUpdate body; nothing is read back.
        /// </summary>
        public async Task UpdateNfsExportAsync(string subscriptionId, int connectionId, NfsExportUpdate nfsExportUpdate)
        {
            string path = CreateUri(subscriptionId, "UpdateNfsExport");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PutAsJsonAsync(fullUri.ToString(), nfsExportUpdate);
            EnsureSucessStatusCode(response);
        }
        /// <summary>
        /// Unlike DeleteCifsShareAsync, this deletion posts the whole NfsExport body instead of
        /// using DELETE.
        /// </summary>
        public async Task DeleteNfsExportAsync(string subscriptionId, int connectionId, NfsExport nfsExport)
        {
            string path = CreateUri(subscriptionId, "DeleteNfsExport");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), nfsExport);
            EnsureSucessStatusCode(response);
        }
        /// <summary>
        /// Same query shape as the other per-connection listings; the reply is read as StorageUnit
        /// records.
        /// </summary>
        public async Task<List<StorageUnit>> ListDdBoostStorageUnitsAsync(string subscriptionId, int connectionId)
        {
            string path = CreateUri(subscriptionId, "ListDdBoostStorageUnits");

            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<StorageUnit>>();
        }

        /// <summary>
        /// Sends a POST with the StorageUnitIn body.
        /// </summary>
        public async Task CreateDdBoostStorageUnitAsync(string subscriptionId, int connectionId, StorageUnitIn storageUnitIn)
        {
            string path = CreateUri(subscriptionId, "CreateDdBoostStorageUnit");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), storageUnitIn);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends a PUT with the StorageUnitUpdate body.
        /// </summary>
        public async Task UpdateDdBoostStorageUnitAsync(string subscriptionId, int connectionId, StorageUnitUpdate storageUnitUpdate)
        {
            string path = CreateUri(subscriptionId, "UpdateDdBoostStorageUnit");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PutAsJsonAsync(fullUri.ToString(), storageUnitUpdate);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Uses DELETE with both ids in the query, like DeleteCifsShareAsync.
        /// </summary>
        public async Task DeleteDdBoostStorageUnitAsync(string subscriptionId, int connectionId, string storageUnitId)
        {
            string path = CreateUri(subscriptionId, "DeleteDdBoostStorageUnit");
            var queryString = string.Format("{0}={1}&{2}={3}", "connectionId", connectionId, "storageUnitId", storageUnitId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.DeleteAsync(fullUri);
            EnsureSucessStatusCode(response);
        }
        /// <summary>
        /// Reads the user list as plain strings.
        /// </summary>
        public async Task<List<string>> GetDdBoostUsersAsync(string subscriptionId, int connectionId)
        {
            string path = CreateUri(subscriptionId, "GetDdBoostUsers");

            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<string>>();
        }

        /// <summary>
        /// Sends a POST with the DDBoostUser body; no reply body is read.
        /// </summary>
        public async Task CreateDdBoostUserAsync(string subscriptionId, int connectionId, DDBoostUser ddBoostuser)
        {
            string path = CreateUri(subscriptionId, "CreateDdBoostUser");
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), ddBoostuser);
            EnsureSucessStatusCode(response);
        }
        #endregion

        #region IsilonOneFS tenant apis

        public async Task<TenantSubscriptionSharedFolders> GetSharedFoldersForSubscriptionAsync(string subscriptionId, string oneFSPath)
        {
            var path = CreateUri(subscriptionId, "GetSharedFoldersForSubscription");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantSubscriptionSharedFolders>();
        }

        /// <summary>
        /// This lookup uses POST, so the SharedFolderIn description travels as the JSON body.
        /// </summary>
        public async Task<SharedFolderOut> GetSharedFolderAsync(string subscriptionId, SharedFolderIn folderInput)
        {
            var path = CreateUri(subscriptionId, "GetSharedFolder");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, folderInput);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SharedFolderOut>();
        }

        /// <summary>
        /// Posts the folder description and reads back the created folder.
        /// </summary>
        public async Task<SharedFolderOut> CreateSharedFolderAsync(string subscriptionId, SharedFolderIn folderInput)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateSharedFolder"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, folderInput);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SharedFolderOut>();
        }

        /// <summary>
        /// The update uses POST, not PUT, and returns the folder as read back.
        /// </summary>
        public async Task<SharedFolderOut> UpdateSharedFolderAsync(string subscriptionId,SharedFolderIn folderInput)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateSharedFolder"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, folderInput);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SharedFolderOut>();
        }
        public async Task DeleteSharedFolderAsync(string subscriptionId, string sharedFolderName, bool isForceDelete)
        {
            // A bool formats as "True" or "False" in the query string.
            string queryString = string.Format(@"sharedFolderName={0}&isForceDelete={1}", sharedFolderName, isForceDelete);
            var path = CreateUri(subscriptionId, "DeleteSharedFolder");
            var fullUri = CreateRequestUri(path, queryString);

            // Uses DELETE with both values in the query and no body. Nothing is read back.
            HttpResponseMessage response = await httpClient.DeleteAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Check Isilon setting for a tenant subscription
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<IsilonSettingData> GetIsilonConnectionAsync(string subscriptionId)
        {
            // Sends a GET with no query and reads the reply as IsilonSettingData.
            var path = CreateUri(subscriptionId, "GetIsilonConnection");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<IsilonSettingData>();
        }
       
        #endregion

        #region Resource Template

        /// <summary>
        /// Gets create resource template options for a tenant
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <returns>Async task with resource template create options</returns>
        public async Task<ResourceTemplateCreateOptions> GetResourceTemplateCreateOptions(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceTemplateCreateOptions"), "");
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ResourceTemplateCreateOptions>();
        }

        /// <summary>
        /// Sends a GET with no query and reads the reply as ConnectionBasicInfo records.
        /// </summary>
        public async Task<List<ConnectionBasicInfo>> GetConnectionsList(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetConnectionsList"), "");
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ConnectionBasicInfo>>();
        }

        /// <summary>
        /// Creates or edits a resource template based on Resourcetemplate Id
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="input">Resource template</param>
        /// <returns>Async operation result</returns>
        public async Task CreateOrEditResourceTemplate(string subscriptionId, CreateResourceTemplateInput input)
        {
            // No reply is read; the task completes after the status check.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateOrEditResourceTemplate"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Gets resource template deploy options
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="resourceTemplateId">Resourcetemplate Id</param>
        /// <returns>Async task with resource template deploy options</returns>
        public async Task<ResourceTemplateDeployOptions> GetResourceTemplateDeployOptions(string subscriptionId, long? resourceTemplateId = null)
        {
            // With the default null id the query is "resourceTemplateId=", with an empty value. An
            // id such as 12 gives "resourceTemplateId=12".
            var queryString = string.Format("{0}={1}", "resourceTemplateId", resourceTemplateId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceTemplateDeployOptions"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ResourceTemplateDeployOptions>();
        }

        /// <summary>
        /// Posts the deploy input and reads the DeploymentInfoOut that comes back.
        /// </summary>
        public async Task<DeploymentInfoOut> DeployResourceTemplate(string subscriptionId, DeployResourceTemplateInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeployResourceTemplate"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DeploymentInfoOut>();
        }

        /// <summary>
        /// Gets all the resource templates available for the tenant
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<List<ResourceTemplateInfo>> GetResourceTemplates(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceTemplates"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ResourceTemplateInfo>>();
        }

        /// <summary>
        /// Sends one id in the query and reads a single ResourceTemplateInfo.
        /// </summary>
        public async Task<ResourceTemplateInfo> GetResourceTemplateById(string subscriptionId, long resourceTemplateId)
        {
            var queryString = string.Format("{0}={1}", "resourceTemplateId", resourceTemplateId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceTemplateById"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ResourceTemplateInfo>();
        }

        /// <summary>
        /// Returns the same type as GetResourceTemplates, but from the
        /// GetAllResourceTemplatesForTenant action.
        /// </summary>
        public async Task<List<ResourceTemplateInfo>> GetAllResourceTemplatesForTenant(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetAllResourceTemplatesForTenant"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ResourceTemplateInfo>>();
        }

        /// <summary>
        /// Deletes the specified resource template
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="resourceTemplateRef">Resource template reference</param>
        /// <returns>Async task</returns>
        public async Task DeleteResourceTemplateAsync(string subscriptionId, ResourceTemplateRef resourceTemplateRef)
        {
            // Deletion posts the ResourceTemplateRef body and does not use the DELETE verb.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteResourceTemplate"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), resourceTemplateRef);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Clone the resource template
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="input">Resource template clone input</param>
        /// <returns>Async task</returns>
        public async Task CloneResourceTemplateAsync(string subscriptionId, ResourceTemplateCloneInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CloneResourceTemplate"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Import the resource template from repository
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="input">Resource template import data</param>
        /// <returns>Async task</returns>
        public async Task ImportResourceTemplateAsync(string subscriptionId, ResourceTemplateImportData input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "ImportResourceTemplate"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Export resource template to repository
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="resourceTemplateRef">Resourcetemplate reference</param>
        /// <returns>Async task</returns>
        public async Task<ResourceTemplateExportData> ExportResourceTemplateAsync(string subscriptionId, ResourceTemplateRef resourceTemplateRef)
        {
            // Only ResourceTemplateId is sent, as a query value. A null resourceTemplateRef throws
            // NullReferenceException before the request.
            var queryString = string.Format("{0}={1}", "resourceTemplateId", resourceTemplateRef.ResourceTemplateId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "ExportResourceTemplate"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ResourceTemplateExportData>();
        }

        /// <summary>
        /// Gets the parameters specified by the resource template. It also contains the information about containing objects and their dependencies between the parameters. The returned set of parameters are ready for deployment.
        /// </summary>
        /// <param name="subscriptionId">Tenant subscription id</param>
        /// <param name="input">Resource template params input</param>
        /// <returns>Async task with resource template parameter definition</returns>
        public async Task<ParamDef> GetResourceTemplateParams(string subscriptionId, ResourceTemplateParamsInput input)
        {
            // The parameter request is sent as a POST with the input as body, and the reply is
            // read as ParamDef.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceTemplateParams"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParamDef>();
        }
        #endregion

        #region Service Request

        /// <summary>
        /// connectionId goes in the query, and the reply is read as a list of ResourceCommandOut.
        /// </summary>
        public async Task<List<ResourceCommandOut>> GetServiceRequestCommands(string subscriptionId, int connectionId)
        {
            var queryString = string.Format("{0}={1}", "connectionId", connectionId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetServiceRequestCommands"), queryString);
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ResourceCommandOut>>();
        }

        /// <summary>
        /// Posts the new service request and reads CreateServiceRequestResult.
        /// </summary>
        public async Task<CreateServiceRequestResult> CreateServiceRequestAsync(string subscriptionId, ServiceRequestInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateServiceRequest"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateServiceRequestResult>();
        }

        /// <summary>
        /// Reads the same result type as CreateServiceRequestAsync, with the tenant parameters
        /// input as body.
        /// </summary>
        public async Task<CreateServiceRequestResult> UpdateServiceRequestAsync(string subscriptionId, ServiceRequestTenantParamsInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateServiceRequest"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateServiceRequestResult>();
        }

        /// <summary>
        /// Sends one id in the query and reads ServiceRequestTenantParamsOut.
        /// </summary>
        public async Task<ServiceRequestTenantParamsOut> GetServiceRequestParameters(string subscriptionId, long serviceRequestId)
        {
            var queryString = string.Format("{0}={1}", "serviceRequestId", serviceRequestId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetServiceRequestParameters"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ServiceRequestTenantParamsOut>();
        }

        /// <summary>
        /// Sends one command id in the query and reads a single ResourceCommandOut.
        /// </summary>
        public async Task<ResourceCommandOut> GetServiceRequestCommand(string subscriptionId, int commandId)
        {
            var queryString = string.Format("{0}={1}", "commandId", commandId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetServiceRequestCommand"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ResourceCommandOut>();
        }

        /// <summary>
        /// Sends a GET with no query and reads the reply as ServiceRequestsCount.
        /// </summary>
        public async Task<ServiceRequestsCount> GetServiceRequestsCountAsync(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetServiceRequestsCount"), "");
            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ServiceRequestsCount>();
        }

        public async Task<List<DeploymentRequestInfoOut>> GetServiceRequestsAsync(string subscriptionId)
        {
            // The user id comes from the current ASP.NET request's identity, and the same
            // null-context rule as in GetDeploymentsAsync applies.
            var userId = HttpContext.Current.User.Identity.Name;
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetServiceRequests"), "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // Service requests are read as DeploymentRequestInfoOut, the same type
            // GetDeploymentRequestsAsync returns.
            return await response.Content.ReadAsAsync<List<DeploymentRequestInfoOut>>();
        }

        #endregion

        #region User Groups
        public async Task<CreateUserGroupOptions> GetCreateUserGroupOptions(string subscriptionId, List<string> subscriptions)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetCreateUserGroupOptions"), "");
            // The list of subscriptions is posted as a JSON array. The subscriptionId argument
            // only selects the route.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), subscriptions);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateUserGroupOptions>();
        }

        /// <summary>
        /// Unlike the methods that read HttpContext, this one takes the user id as an argument, so
        /// it does not need a current request.
        /// </summary>
        public async Task<List<UserGroupInfo>> GetUserGroups(string subscriptionId, string userId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetUserGroups"), "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<UserGroupInfo>>();
        }

        /// <summary>
        /// CreateUserGroup, UpdateUserGroup and DeleteUserGroup only choose the action, and
        /// UserGroupCrud makes the request.
        /// </summary>
        public async Task CreateUserGroup(string subscriptionId, UserGroupInput input)
        {
            var action = "CreateUserGroup";
            await UserGroupCrud(subscriptionId, input, action);
        }

        public async Task UpdateUserGroup(string subscriptionId, UserGroupInput input)
        {
            var action = "UpdateUserGroup";
            await UserGroupCrud(subscriptionId, input, action);
        }

        public async Task DeleteUserGroup(string subscriptionId, UserGroupInput input)
        {
            var action = "DeleteUserGroup";
            await UserGroupCrud(subscriptionId, input, action);

        }

        /// <summary>
        /// The action string becomes the last route segment, so one body serves all three
        /// user-group operations.
        /// </summary>
        private async Task UserGroupCrud(string subscriptionId, UserGroupInput input, string action)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, action), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // The body is read only to make the call fail when it cannot be parsed. The parsed
            // value is discarded and the catch rethrows unchanged, so any read error still reaches
            // the caller.
            try
            {
                await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        #endregion

        #region Resource Group

        /// <summary>
        /// userId is an argument here and is joined into the query by concatenation.
        /// </summary>
        public async Task<List<ResourceGroupUserRoleInfo>> GetVConnectResourceGroups(string subscriptionId, string userId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVConnectResourceGroups"), "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ResourceGroupUserRoleInfo>>();
        }

        /// <summary>
        /// Create, update and delete pass the same CreateUpdateResourceGroupInput to
        /// ResourceGroupCrud with different actions.
        /// </summary>
        public async Task CreateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            var action = "CreateResourceGroup";
            await ResourceGroupCrud(subscriptionId, input, action);
        }

        public async Task UpdateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            var action = "UpdateResourceGroup";
            await ResourceGroupCrud(subscriptionId, input, action);
        }

        public async Task DeleteResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            var action = "DeleteResourceGroup";
            await ResourceGroupCrud(subscriptionId, input, action);
        }

        /// <summary>
        /// Same request-and-read pattern as UserGroupCrud, with CreateUpdateResourceGroupInput as
        /// the body.
        /// </summary>
        private async Task ResourceGroupCrud(string subscriptionId, CreateUpdateResourceGroupInput input, string action)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, action), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // The body is read and discarded, as in UserGroupCrud. Read errors propagate to the
            // caller.
            try
            {
                await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// resourceGroupId goes in the query, and the reply is read as
        /// UserIdentityResourceGroupRoleInfo records.
        /// </summary>
        public async Task<List<UserIdentityResourceGroupRoleInfo>> GetResourceGroupRoleInfos(string subscriptionId, long resourceGroupId)
        {
            var queryString = string.Format("{0}={1}", "resourceGroupId", resourceGroupId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetResourceGroupRoleInfos"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<UserIdentityResourceGroupRoleInfo>>();
        }

        /// <summary>
        /// The three role operations differ only in the action they pass to ResourceGroupRoleCrud.
        /// </summary>
        public async Task CreateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            var action = "CreateResourceGroupRole";
            await ResourceGroupRoleCrud(subscriptionId, input, action);
        }

        public async Task UpdateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            var action = "UpdateResourceGroupRole";
            await ResourceGroupRoleCrud(subscriptionId, input, action);
        }

        public async Task DeleteResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            var action = "DeleteResourceGroupRole";
            await ResourceGroupRoleCrud(subscriptionId, input, action);
        }

        /// <summary>
        /// Same pattern as UserGroupCrud, with ResourceGroupUserRoleInput as the body.
        /// </summary>
        private async Task ResourceGroupRoleCrud(string subscriptionId, ResourceGroupUserRoleInput input, string action)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, action), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // The body is read and discarded, as in UserGroupCrud. Read errors propagate to the
            // caller.
            try
            {
                await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// Sends a GET with no query and reads the reply as CreateResourceGroupRoleOptions.
        /// </summary>
        public async Task<CreateResourceGroupRoleOptions> GetCreateResourceGroupRoleOptions(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetCreateResourceGroupRoleOptions"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateResourceGroupRoleOptions>();
        }
        #endregion

        #region Virtual Network

        public async Task<VMOperationResultOut> CreateVCenterVirtualNetworkAsync(string subscriptionId, VCenterNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateVCenterNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // The catch only rethrows, so a body that cannot be read as VMOperationResultOut
            // throws to the caller.
            try
            {
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// Same read-and-rethrow shape as CreateVCenterVirtualNetworkAsync, with SpfNetworkInput as
        /// the body.
        /// </summary>
        public async Task<VMOperationResultOut> CreateSpfVirtualNetworkAsync(string subscriptionId, SpfNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateSpfNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            try
            {
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// The same shape again, with AzureNetworkInput posted to CreateAzureNetwork.
        /// </summary>
        public async Task<VMOperationResultOut> CreateAzureVirtualNetworkAsync(string subscriptionId, AzureNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateAzureNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            try
            {
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        public async Task<List<VirtualNetworkOut>> GetVirtualNetworksAsync(string subscriptionId)
        {
            // The server action is "GetNetworks".
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetNetworks"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<VirtualNetworkOut>>();
        }

        /// <summary>
        /// Two overloads reach GetVCenterVirtualNetwork. This one uses GET with the names in the
        /// query; the next one posts a VCenterNetworkInput body.
        /// </summary>
        public async Task<VCenterVirtualNetworkOut> GetVCenterVirtualNetworkAsync(string subscriptionId, string resourceGroupName, string networkName)
        {
            var queryString = string.Format("{0}={1}&{2}={3}", "resourceGroupName", resourceGroupName, "networkName", networkName);
            var path = CreateUri(subscriptionId, "GetVCenterVirtualNetwork");
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VCenterVirtualNetworkOut>();
        }
        /// <summary>
        /// This POST overload calls the same action, with the input object in place of the two
        /// query values.
        /// </summary>
        public async Task<VCenterVirtualNetworkOut> GetVCenterVirtualNetworkAsync(string subscriptionId, VCenterNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVCenterVirtualNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VCenterVirtualNetworkOut>();
        }

        /// <summary>
        /// Posts SpfNetworkInput and reads SpfVirtualNetworkOut.
        /// </summary>
        public async Task<SpfVirtualNetworkOut> GetSpfVirtualNetworkAsync(string subscriptionId, SpfNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetSpfVirtualNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SpfVirtualNetworkOut>();
        }

        /// <summary>
        /// Posts AzureNetworkInput and reads AzureVirtualNetworkOut.
        /// </summary>
        public async Task<AzureVirtualNetworkOut> GetAzureVirtualNetworkAsync(string subscriptionId, AzureNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetAzureVirtualNetwork"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<AzureVirtualNetworkOut>();
        }

        /// <summary>
        /// The update and delete network calls from here on all post their input as JSON and read
        /// no reply.
        /// </summary>
        public async Task UpdateVCenterVirtualNetworkAsync(string subscriptionId, VCenterNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateVCenterNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }
        public async Task UpdateSpfVirtualNetworkAsync(string subscriptionId, SpfNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateSpfNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateAzureVirtualNetworkAsync(string subscriptionId, AzureNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateAzureNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }
        public async Task DeleteVCenterVirtualNetworkAsync(string subscriptionId, VCenterNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteVCenterNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteSpfVirtualNetworkAsync(string subscriptionId, SpfNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteSpfNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteAzureVirtualNetworkAsync(string subscriptionId, AzureNetworkInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteAzureNetwork"), "");

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        #endregion

        #region VM Tenant operations

        /// <summary>
        /// Takes a snapshot of the VM. 
        /// </summary>
        public async Task<VMOperationResultOut> TenantCreateVMSnapshotAsync(string subscriptionId, SnapshotInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateSnapshot"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // The catch only rethrows, so a body that cannot be read as VMOperationResultOut
            // throws to the caller.
            try
            {
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// Returns the VMs Snapshots
        /// </summary>
        public async Task<List<SnapshotInfo>> GetVMSnapshotsAsync(string subscriptionId, int vmConfigDataId)
        {
            // Only VMConfigDataId is set in the request body. The other members keep their
            // defaults.
            var input = new SnapshotInput {VMConfigDataId = vmConfigDataId};
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetSnapshots"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            try
            {
                return await response.Content.ReadAsAsync<List<SnapshotInfo>>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// Reverts a VM to a given snapshot
        /// </summary>
        public async Task<LongRunningJobInfo> RevertVMToSnapshotAsync(string subscriptionId, SnapshotInput input)
        {
            // Posts the SnapshotInput and reads LongRunningJobInfo.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RevertToSnapshot"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }

        /// <summary>
        /// Removes a given snapshot
        /// </summary>
        public async Task<LongRunningJobInfo> RemoveVMSnapshotAsync(string subscriptionId, SnapshotInput input)
        {
            // Same shape as RevertVMToSnapshotAsync, sent to RemoveSnapshot.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RemoveSnapshot"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }

        /// <summary>
        /// Removes all snapshots of a given VM.
        /// </summary>
        public async Task<LongRunningJobInfo> RemoveAllVMSnapshotsAsync(string subscriptionId, VMOperationInput input)
        {
            // Takes VMOperationInput instead of SnapshotInput and reads LongRunningJobInfo.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RemoveAllSnapshots"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<LongRunningJobInfo>();
        }


        /// <summary>
        /// Get VMs for the specified tenant user id.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="userId"></param>
        public async Task<List<VMInfoOut>> GetVirtualMachinesAsync(string subscriptionId, string userId)
        {
            var path = CreateUri(subscriptionId, "GetVirtualMachines");
            // userId is joined by concatenation, for example "userId=user1".
            var fullUri = CreateRequestUri(path, "userId=" + userId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var vms = await response.Content.ReadAsAsync<List<VMInfoOut>>();
            // The server fills Subscription_Id. It is copied into SubscriptionId so callers can
            // read either property. The null-conditional call leaves a null list as null instead
            // of throwing.
            vms?.ForEach(vm=> vm.SubscriptionId=vm.Subscription_Id);
            return vms;
        }

        public async Task<List<VMInfoOut>> GetVirtualMachinesByState(string subscriptionId, string userId, ResourceConfigState state)
        {
            var path = CreateUri(subscriptionId, "VirtualMachines");
            // The enum prints by name, so a member named Foo gives "state=Foo". The action is
            // "VirtualMachines", not "GetVirtualMachines".
            var fullUri = CreateRequestUri(path, "userId=" + userId+"&state="+state);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var vms = await response.Content.ReadAsAsync<List<VMInfoOut>>();
            // The value is copied as in GetVirtualMachinesAsync. A null list is returned as null.
            vms?.ForEach(vm => vm.SubscriptionId = vm.Subscription_Id);
            return vms;
        }

        /// <summary>
        /// Get a VM for the specified tenant.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmConfigId"></param>
        /// <returns></returns>
        public async Task<VMInfoOut> GetVirtualMachineAsync(string subscriptionId, int vmConfigId)
        {
            var path = CreateUri(subscriptionId, "VirtualMachine");
            // The config id is sent under the key "id"; for example, 9 gives "id=9".
            var fullUri = CreateRequestUri(path, "id=" + vmConfigId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var vm = await response.Content.ReadAsAsync<VMInfoOut>();
            // A null body is returned as null. The subscription id is copied only when a VM was
            // read.
            if(vm!=null)
                vm.SubscriptionId = vm.Subscription_Id;

            return vm;
        }

        public async Task<VMInfoOut> GetVirtualMachineAsync(string subscriptionId, string resourceGroup, string vmName)
        {
            var path = CreateUri(subscriptionId, "VirtualMachine");
            // This overload finds the VM by resource group and name on the same VirtualMachine
            // action, for example "resourceGroup=rg1&vmName=vm1".
            var fullUri = CreateRequestUri(path, "resourceGroup="+resourceGroup+"&vmName="+vmName);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var vm = await response.Content.ReadAsAsync<VMInfoOut>();
            // A null body is returned as null. The subscription id is copied only when a VM was
            // read.
            if (vm != null)
                vm.SubscriptionId = vm.Subscription_Id;

            return vm;
        }
        
        public async Task<List<SubscriptionConnectionInfo>> GetSubscriptionConnections(string subscriptionId)
        {
            // The action name ends in "Infos", unlike the method name.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetSubscriptionConnectionInfos"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<SubscriptionConnectionInfo>>();

        }

        /// <summary>
        /// Get a list of Compute instances(Components in a template) for the specified authorized tenant.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<List<ComputeInstanceOut>> GetComputeInstances(string subscriptionId)
        {
            // Sends a GET with no query and reads the reply as ComputeInstanceOut records.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetComputeInstances"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ComputeInstanceOut>>();
        }

        /// <summary>
        /// String Create VM options.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="subscriptionConnectionId"></param>
        /// <returns></returns>
        public async Task<CreateVMOptions> GetCreateVMOptions(string subscriptionId, int subscriptionConnectionId)
        {
            // The id is joined by concatenation; for example, 4 gives
            // "subscriptionConnectionId=4".
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetCreateVMOptions"), "subscriptionConnectionId=" + subscriptionConnectionId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            
            return await response.Content.ReadAsAsync<CreateVMOptions>();
        }

        /// <summary>
        /// String Create VM options.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmTemplateId"></param>
        /// <returns></returns>
        public async Task<CreateVMOptions> GetCreateVMOptionsForVMTemplate(string subscriptionId, int vmTemplateId, string sizeName = null, int? sizeId = null, int? minCpuCores = null, int? minMemoryMb = null, int? maxCpuCores = null, int? maxMemoryMb = null)
        {
            // Null optional arguments become empty values. For example, with only vmTemplateId 5
            // set, the query is
            // "vmTemplateId=5&sizeName=&sizeId=&minCpuCores=&minMemoryMb=&maxCpuCores=&maxMemoryMb=".
            var queryString = $"vmTemplateId={vmTemplateId}&sizeName={sizeName}&sizeId={sizeId}&minCpuCores={minCpuCores}&minMemoryMb={minMemoryMb}&maxCpuCores={maxCpuCores}&maxMemoryMb={maxMemoryMb}";
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetCreateVMOptionsForVMTemplate"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateVMOptions>();
        }

        /// <summary>
        /// Gets Update VM options.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmConfigId"></param>
        /// <returns></returns>
        public async Task<UpdateVMOptions> GetUpdateVMOptions(string subscriptionId, int vmConfigId)
        {
            // The key is spelled "VMConfigId" with capital letters, unlike the other id keys.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetUpdateVMOptions"), "VMConfigId=" + vmConfigId);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<UpdateVMOptions>();
        }

        /// <summary>
        /// Creates specified VM.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<VMConfigOut> CreateVirtualMachineAsync(string subscriptionId, CreateVMConfigInput input)
        {
            // The action is "CreateVMConfig", and the reply is the VMConfigOut of the new
            // configuration.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "CreateVMConfig"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMConfigOut>();
        }

        /// <summary>
        /// Submit a request to update the VM config. The VM will be deleted and recreated with new config and will lose all its contents. 
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<VMConfigOut> UpdateVMConfigAsync(string subscriptionId, UpdateVMConfigInput input)
        {
            // Uses the same body type as UpdateVMConfigRequestAsync; the two differ only in their
            // action.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateVMConfig"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMConfigOut>();
        }

        public async Task<VMConfigOut> UpdateVMConfigRequestAsync(string subscriptionId, UpdateVMConfigInput input)
        {
            // Posts the same UpdateVMConfigInput to UpdateVMConfigRequest.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateVMConfigRequest"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMConfigOut>();
        }

        /// <summary>
        /// Deletes a VM.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmConfigDataId"></param>
        public async Task TenantDeleteVirtualMachineAsync(string subscriptionId, int vmConfigDataId)
        {
            // The subscription id goes both in the route and in the body object.
            var input = new DeleteVMConfigInput {SubscriptionId = subscriptionId, VmConfigDataId = vmConfigDataId};

            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteVMConfig"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Updates the 'Deployment Time' and other identified parameters for a specified VM.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="input"></param>
        public async Task UpdateTenantDeploymentParams(string subscriptionId, VMConfigTenantParamsInput input)
        {
            // Posts the parameter changes and reads no reply.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateTenantDeploymentParams"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }

        public async Task<List<ResourceMetricSet>> GetVMUsageMetricsAsync(string subscriptionId, VMMetricRequest input)
        {
            // input must not be null: its GetQueryString is called before the request, so a null
            // input throws NullReferenceException and nothing is sent.
            var path = CreateUri(subscriptionId, "Metrics/GetVMUsageMetrics");
            // The request object builds its own query string. The path includes the "Metrics/"
            // prefix, the same text as MetricsRoute.
            var queryString = input.GetQueryString();
            var fullUri = CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The list is returned as read, without the SubscriptionId copy done by the VM
            // listings.
            var result = await response.Content.ReadAsAsync<List<ResourceMetricSet>>();
            return result;
        }

        public async Task<VMNameValidationOut> ValidateVMName(ValidateVMNameInput input)
        {
            // The route's subscription comes from input.SubscriptionId. A null input throws before
            // any request.
            var fullUri = CreateRequestUri(CreateUri(input.SubscriptionId, "ValidateVMName"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMNameValidationOut>();
        }

        /// <summary>
        /// Same request shape as CreateVirtualMachineAsync, sent to AddWaitingVMConfig.
        /// </summary>
        public async Task<VMConfigOut> AddWaitingVMConfigAsync(string subscriptionId, CreateVMConfigInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "AddWaitingVMConfig"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMConfigOut>();
        }

        /// <summary>
        /// Posts the DeleteVMConfigInput supplied by the caller and reads no reply.
        /// </summary>
        public async Task DeleteWaitingVMConfigAsync(string subscriptionId, DeleteVMConfigInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DeleteWaitingVMConfig"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }


        public async Task<string> RemoveDuplicateVcenterVmsForSubscription(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "RemoveDuplicateVcenterVmsForSubscription"), "");
            // Uses DELETE with no query and no body, so the route's subscription is the only value
            // sent.
            HttpResponseMessage response = await httpClient.DeleteAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            // ReadAsAsync<string> expects a JSON string, so a plain text body fails to parse.
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Uses the GetAsync overload without a completion option, which defaults to
        /// ResponseContentRead.
        /// </summary>
        public async Task<UserRequestsSummary> GetUserRequestsSummary(string subscriptionId)
        {
            var path = CreateUri(subscriptionId, "GetUserRequestsSummary");
            var fullUri = CreateRequestUri(path, "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri.AbsoluteUri);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<UserRequestsSummary>();
        }


        public async Task<CreateRequestWorkflowResult> CreateRequestWorkflow(string subscriptionId, CreateDeploymentRequestInput request)
        {
            var path = CreateUri(subscriptionId, "CreateRequestWorkflow");
            // The subscription id appears twice, once in the route and once as a query value.
            var fullUri = CreateRequestUri(path, "subscriptionId="+subscriptionId);
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), request);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateRequestWorkflowResult>();
        }
        public async Task<DataTablesQueryResult<RequestFormOut>> GetPendingRequestForms(string subscriptionId, DateTime dateTime, string userIds, DataTablesQuery tableQuery)
        {
            var path = CreateUri(subscriptionId, "PendingRequestForms");
            // The date is written with the invariant culture, in MM/dd/yyyy HH:mm:ss form,
            // whatever the thread culture is. userIds is passed as a single string, unchanged.
            var queryString = string.Format("userIds={0}&fromDateTime={1}", userIds, dateTime.ToString(CultureInfo.InvariantCulture));
            var fullUri = this.CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, tableQuery);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DataTablesQueryResult<RequestFormOut>>();
        }
        public async Task<DataTablesQueryResult<RequestFormOut>> GetCompletedRequestForms(string subscriptionId, DateTime dateTime, string userIds, DataTablesQuery tableQuery)
        {
            var path = CreateUri(subscriptionId, "CompletedRequestForms");
            // The date is written with the invariant culture, as in GetPendingRequestForms.
            var queryString = string.Format("userIds={0}&fromDateTime={1}", userIds, dateTime.ToString(CultureInfo.InvariantCulture));
            var fullUri = this.CreateRequestUri(path, queryString);

            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, tableQuery);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DataTablesQueryResult<RequestFormOut>>();
        }
        /// <summary>
        /// Posts the status input and reads the updated RequestFormOut.
        /// </summary>
        public async Task<RequestFormOut> UpdateRequestForm(string subscriptionId, UpdateRequestFormStatusInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "UpdateRequestForm"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<RequestFormOut>();
        }
        #endregion

        #region Task Log Management

        public async Task<string> TenantDownloadRDP(string subscriptionId, DownloadRDPInput rdpDetails)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DownloadRDP"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);

            // The body is read as a JSON string value.
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Reads the reply as a JSON string, like TenantDownloadRDP.
        /// </summary>
        public async Task<string> TenantDownloadConsoleConnect(string subscriptionId, VMOperationInput rdpDetails)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DownloadConsoleConnect"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Posts AwsVMOperationInput and reads the reply as a JSON string.
        /// </summary>
        public async Task<string> GetAwsWindowsVMPassword(string subscriptionId, AwsVMOperationInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetAwsWindowsVMPassword"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// Uses the same input type as GetAwsWindowsVMPassword, sent to DownloadAwsKeyPair.
        /// </summary>
        public async Task<string> TenantDownloadAwsKeyPair(string subscriptionId, AwsVMOperationInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "DownloadAwsKeyPair"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<byte[]> TenantGetScreenShot(string subscriptionId, ScreenshotInput rdpDetails)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetScreenShot"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), rdpDetails);
            EnsureSucessStatusCode(response);

            // Json.NET reads a byte[] from a base64 JSON string.
            return await response.Content.ReadAsAsync<byte[]>();
        }

        #endregion

        #region VM operations

        /// <summary>
        /// The try block only rethrows, so read errors reach the caller unchanged.
        /// </summary>
        public async Task<VMOperationResultOut> TenantVMPowerOperationAsync(string subscriptionId, VMOperationInput vmOperationInput)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "VMPowerOperation"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), vmOperationInput);
            EnsureSucessStatusCode(response);

            try
            {
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }

        /// <summary>
        /// Reset VM state to NotDeployed
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmConfigDataId"></param>
        /// <returns></returns>
        public async Task TenantResetVirtualMachineStateAsync(string subscriptionId, int vmConfigDataId)
        {
            // This reuses the delete-input shape to carry the subscription and VM config id for
            // the reset action.
            var input = new DeleteVMConfigInput { SubscriptionId = subscriptionId, VmConfigDataId = vmConfigDataId };

            // No reply is read; the task completes after the status check.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "ResetVirtualMachineState"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);
        }
        
        /// <summary>
        /// Get Credentials for Azure,AWS and Vware VMs
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmOperationInput"></param>
        /// <returns></returns>
        public async Task<VMCredentialsOut> TenantGetVMCredsAsync(string subscriptionId, VMOperationInput vmOperationInput)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVMCreds"), "");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(fullUri.ToString(), vmOperationInput);

            EnsureSucessStatusCode(response);
           
            // The catch only rethrows, so a body that cannot be read as VMCredentialsOut throws to
            // the caller.
            try
            {
                return await response.Content.ReadAsAsync<VMCredentialsOut>();
            }
            catch (Exception e)
            {
                //json.net becoming grumpy if empty response body, but retrieving out data not supported for this request
                throw;
            }
        }
        
        public async Task<string> GetVMConsoleConnectUrl(string subscriptionId, int vmConfigId, string ipAddress, string protocol, string userName, string password, string security,string ignoreCert)
        {
            // All connection fields, including userName and password, are sent as query values in
            // the URL; userName and password are URL-encoded, so characters such as '&', '+' or '='
            // in a credential reach the service unchanged.
            var queryString = string.Format("vmConfigId={0}&ipAddress={1}&protocol={2}&userName={3}&password={4}&security={5}&ignoreCert={6}", vmConfigId, ipAddress, protocol, HttpUtility.UrlEncode(userName), HttpUtility.UrlEncode(password), security, ignoreCert);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVMConsoleConnectUrl"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// commandId goes in the query, and the reply is the command's ParamDef.
        /// </summary>
        public async Task<ParamDef> GetVMCustomCommandParameters(string subscriptionId, int commandId)
        {
            var queryString = string.Format("{0}={1}", "commandId", commandId);
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetVMCustomCommandParameters"), queryString);

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParamDef>();
        }

        /// <summary>
        /// This call uses its own short-lived client with a 300 second timeout, so the shared
        /// httpClient and its timeout are left unchanged. GetHttpClient is called again, so the
        /// same Basic credentials apply when they are set.
        /// </summary>
        public async Task<CustomCommandResultOut> ExecuteVMCustomCommand(string subscriptionId, VMCustomCommandInput input)
        {
            // The URI is built before the try, so a failure while forming it is not turned into
            // the timeout result.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "ExecuteVMCustomCommand"), "");

            try
            {
                // The per-call client is disposed when the call ends. The shared client stays
                // open.
                using (var client = GetHttpClient())
                {
                    // The 300 second limit is set before the first request, because HttpClient
                    // rejects a Timeout change after it has started sending.
                    client.Timeout = TimeSpan.FromSeconds(300);
                    // The request goes through the per-call client, not the shared httpClient, so
                    // the 300 second limit applies only to this call.
                    HttpResponseMessage response = await client.PostAsJsonAsync(fullUri.ToString(), input);
                    EnsureSucessStatusCode(response);
                    return await response.Content.ReadAsAsync<CustomCommandResultOut>();
                }
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient reports its own timeout as TaskCanceledException. Here it becomes a
                // result with IsSuccess true and a message saying the work may still finish, so
                // callers get a value instead of an exception. Exceptions of other types are not
                // caught.
                return new CustomCommandResultOut
                {
                    IsSuccess = true,
                    Message = "Background execution took longer than expected. The operation may still complete successfully, please refresh and check after few minutes."
                };

            }
        }

        /// <summary>
        /// This method follows the same pattern as ExecuteVMCustomCommand: a per-call client with a
        /// 300 second limit. A timeout is reported with IsSuccess true and the timeout text in
        /// ErrorMessage and ErrorDetails.
        /// </summary>
        public async Task<OperationResultOut> VCenterVMDiskOperation(string subscriptionId, VCenterVMDiskOperationInput input)
        {
            // As in ExecuteVMCustomCommand, the URI is formed outside the try.
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "VCenterVMDiskOperation"), "");
            try
            {
                using (var client = GetHttpClient())
                {
                    // The 300 second limit is set before sending, because HttpClient does not
                    // allow changing Timeout afterwards.
                    client.Timeout = TimeSpan.FromSeconds(300);
                    HttpResponseMessage response = await client.PostAsJsonAsync(fullUri.ToString(), input);
                    EnsureSucessStatusCode(response);
                    return await response.Content.ReadAsAsync<OperationResultOut>();
                }
            }
            catch (TaskCanceledException ex)
            {
                // ErrorDetails gets the short note and ErrorMessage the longer advice. IsSuccess
                // stays true, so callers do not treat the timeout as a failure.
                return new OperationResultOut
                {
                    IsSuccess = true,
                    ErrorDetails = "Background execution took longer than expected.",
                    ErrorMessage ="Process Timed Out. The operation may still complete successfully, please refresh and check after few minutes."
                };
            }
        }

        /// <summary>
        /// No timeout is set on this per-call client. It keeps whatever GetHttpClient configured:
        /// the constructor timeout in Basic mode, or HttpClient's default otherwise. A timeout is
        /// still reported with IsSuccess true.
        /// </summary>
        public async Task<OperationResultOut> AzureVMDiskOperation(string subscriptionId, AzureVMDiskOperationInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "AzureVMDiskOperation"), "");
            try
            {
                using (var client = GetHttpClient())
                {
                    HttpResponseMessage response = await client.PostAsJsonAsync(fullUri.ToString(), input);
                    EnsureSucessStatusCode(response);
                    return await response.Content.ReadAsAsync<OperationResultOut>();
                }
            }
            catch (TaskCanceledException ex)
            {
                // The timeout result is the same as in VCenterVMDiskOperation.
                return new OperationResultOut
                {
                    IsSuccess = true,
                    ErrorDetails = "Background execution took longer than expected.",
                    ErrorMessage = "Process Timed Out. The operation may still complete successfully, please refresh and check after few minutes."
                };
            }
        }

        /// <summary>
        /// The timeout rules here are the same as in AzureVMDiskOperation. The client's configured
        /// timeout applies, and a cancellation becomes an IsSuccess true result carrying the
        /// timeout message.
        /// </summary>
        public async Task<OperationResultOut> SpfVMDiskOperation(string subscriptionId, SpfVMDiskOperationInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "SpfVMDiskOperation"), "");
            try
            {
                using (var client = GetHttpClient())
                {
                    HttpResponseMessage response = await client.PostAsJsonAsync(fullUri.ToString(), input);
                    EnsureSucessStatusCode(response);
                    return await response.Content.ReadAsAsync<OperationResultOut>();
                }
            }
            catch (TaskCanceledException ex)
            {
                // The timeout result is the same as in AzureVMDiskOperation.
                return new OperationResultOut
                {
                    IsSuccess = true,
                    ErrorDetails = "Background execution took longer than expected.",
                    ErrorMessage = "Process Timed Out. The operation may still complete successfully, please refresh and check after few minutes."
                };
            }
        }

        /// <summary>
        /// The timeout rules here are the same as in AzureVMDiskOperation. The client's configured
        /// timeout applies, and a cancellation becomes an IsSuccess true result carrying the
        /// timeout message.
        /// </summary>
        public async Task<OperationResultOut> AwsVMDiskOperation(string subscriptionId, AwsVMDiskOperationInput input)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "AwsVMDiskOperation"), "");
            try
            {
                using (var client = GetHttpClient())
                {
                    HttpResponseMessage response = await client.PostAsJsonAsync(fullUri.ToString(), input);
                    EnsureSucessStatusCode(response);
                    return await response.Content.ReadAsAsync<OperationResultOut>();
                }
            }
            catch (TaskCanceledException ex)
            {
                // The timeout result is the same as in AzureVMDiskOperation.
                return new OperationResultOut
                {
                    IsSuccess = true,
                    ErrorDetails = "Background execution took longer than expected.",
                    ErrorMessage = "Process Timed Out. The operation may still complete successfully, please refresh and check after few minutes."
                };
            }
        }
        #endregion

        /// <summary>
        /// Sends a GET with no query and reads the reply as SubscriptionQuotaUsage, using the
        /// shared httpClient and not a per-call client.
        /// </summary>
        public async Task<SubscriptionQuotaUsage> GetSubscriptionQuotaUsageAsync(string subscriptionId)
        {
            var fullUri = CreateRequestUri(CreateUri(subscriptionId, "GetSubscriptionQuotaUsage"), "");

            HttpResponseMessage response = await httpClient.GetAsync(fullUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SubscriptionQuotaUsage>();
        }
    }
}
