/*
 * Wraps the admin HTTP API as async methods on the shared httpClient, covering SPF stamps, Azure
 * connections, networks and dashboard lookups, and vSphere connections, custom commands and
 * networks. Every method follows the same path: format any arguments into a query string, join a
 * route constant and an action segment into a Uri with CreateRequestUri, send one GET, POST or
 * PUT, and pass the response to a status check. Methods that return data then deserialize the body
 * with ReadAsAsync. Reads send their ids in the query string, while writes serialize their
 * argument as a JSON body. The methods store nothing in fields, so one call leaves no state that a
 * later call depends on.
 */
#pragma warning disable 1591 // Missing XML comments

using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        #region SPF

        /// <summary>
        /// Asks for the SPF VM cloud stamps of one connection. For example, connectionId 12 becomes
        /// the query "connectionId=12", which CreateRequestUri joins to the stamps route.
        /// </summary>
        public async Task<List<SpfVmCloudStamp>> GetSpfVmCloudStampsByConnectionIdAsync(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlSpfVmVmmStamps, queryString);

            // ResponseContentRead makes GetAsync finish only after the whole body is buffered, so
            // the later ReadAsAsync reads from memory rather than from the open connection.
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            // The status is checked before the body is touched, and the next step assumes a
            // success payload shaped as a list of stamps.
            EnsureSucessStatusCode(response);

            // ReadAsAsync picks a formatter from the response content type and deserializes the
            // body. A JSON null body yields null rather than an empty list.
            List<SpfVmCloudStamp> responseData = await response.Content.ReadAsAsync<List<SpfVmCloudStamp>>();

            return responseData;
        }

        #endregion SPF

        #region Azure Connections

        /// <summary>
        /// Lists the Azure connections. The action name is added as a path segment ("{route}/Get"),
        /// and the empty string means no query parameters are sent.
        /// </summary>
        public async Task<List<AzureConnectionOut>> GetAzureConnections()
        {
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/Get", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<AzureConnectionOut> responseData = await response.Content.ReadAsAsync<List<AzureConnectionOut>>();

            return responseData;
        }

        /// <summary>
        /// POSTs the whole AzureConnection as a JSON body to "{route}/Add". Nothing is read back,
        /// so the caller learns only what the status check reports.
        /// </summary>
        public async Task AddAzureConnectionsAsync(AzureConnection connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/Add", "");

            // This uses the string overload of PostAsJsonAsync, so the Uri is turned back into
            // text, and the body is written by the JSON media type formatter.
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends the same kind of body as the Add method, but with PUT to "{route}/Update", so the
        /// server tells add and update apart by both verb and path.
        /// </summary>
        public async Task UpdateAzureConnectionsAsync(AzureConnection connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/Update", "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Deletion is a POST rather than an HTTP DELETE, and the body is the bare id serialized as
        /// JSON: connectionId 5 is sent as the text 5.
        /// </summary>
        public async Task DeleteAzureConnectionsAsync(int connectionId)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/Delete", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connectionId);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// POSTs the full connection to "{route}/Sync" and returns once the status is checked,
        /// without reading any result.
        /// </summary>
        public async Task SyncAzureConnectionAsync(AzureConnection connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/Sync", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Reads the custom commands of one Azure connection. It mirrors GetCustomCommands further
        /// down and differs only in using the Azure connections route.
        /// </summary>
        public async Task<List<ResourceCommandOut>> GetAzureCustomCommands(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/GetCustomCommands", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<ResourceCommandOut> responseData = await response.Content.ReadAsAsync<List<ResourceCommandOut>>();

            return responseData;
        }

        /// <summary>
        /// Adds a custom command under the Azure route. The update method below takes the same
        /// ResourceCommandInput type but sends it with PUT instead of POST.
        /// </summary>
        public async Task AddAzureCustomCommandAsync(ResourceCommandInput input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/AddCustomCommand", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);
        }

        public async Task UpdateAzureCustomCommandAsync(ResourceCommandInput input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/UpdateCustomCommand", "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// The ids go as a JSON array in a POST body, so several commands are removed in one
        /// request: ids 3 and 4 are sent as [3,4].
        /// </summary>
        public async Task DeleteAzureCustomCommandAsync(List<int> commandIds)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/DeleteCustomCommand", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), commandIds);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// POSTs the whole list of connections in a single request to the import action, rather
        /// than one request per connection.
        /// </summary>
        public async Task ImportAzureSubscriptionsAsync(List<AzureConnection> pubData)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlAzureConnections}/ImportAzureSubscriptions", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), pubData);

            // This method checks with HttpResponseMessage.EnsureSuccessStatusCode from
            // System.Net.Http, which throws HttpRequestException for any status outside 200–299.
            // Every other method here uses the class's own EnsureSucessStatusCode helper.
            response.EnsureSuccessStatusCode();
        }

        #endregion Azure Connections

        #region Azure Network

        /// <summary>
        /// Lists the networks of one Azure connection from the Azure network route, with the id
        /// sent in the query.
        /// </summary>
        public async Task<List<AzureNetworkInfo>> GetAzureConnectionNetworks(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlAzureConnectionNetworks, queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<AzureNetworkInfo> responseData = await response.Content.ReadAsAsync<List<AzureNetworkInfo>>();

            return responseData;
        }

        /// <summary>
        /// Sends the same request shape and reads the same result type as
        /// GetAzureConnectionNetworks, but against the configured-networks route.
        /// </summary>
        public async Task<List<AzureNetworkInfo>> GetConfiguredAzureConnectionNetworks(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlGetConfiguredAzureConnectionNetworks, queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<AzureNetworkInfo> responseData = await response.Content.ReadAsAsync<List<AzureNetworkInfo>>();

            return responseData;
        }

        /// <summary>
        /// Sends the network selection with PUT and returns the string the server writes in the
        /// response body.
        /// </summary>
        public async Task<string> ConfigureAzureConnectionNetworks(AzureConnection.AzureConnectionNetworksIn input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlConfigureAzureConnectionNetworks, "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // When the response is JSON, ReadAsAsync<string> expects a JSON string literal: a body
            // of "ok" in quotes yields ok without the quotes.
            return await response.Content.ReadAsAsync<string>();
        }

        #endregion Azure Network

        #region Azure Dashboard

        /// <param name="connectionId">service connectionId</param>
        public async Task<List<AzureResourceGroup>> ListAzureResourceGroups(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            // Dashboard routes are built by plain concatenation of UrlDashboardBase and a fixed
            // segment, such as "/AzureResourceGroups".
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureResourceGroups", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResourceGroup>>();
        }

        /// <param name="connectionId">service connectionId</param>
        public async Task<List<AzureLocation>> ListAzureRegions(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            // Same request shape as ListAzureResourceGroups, but against the "/AzureRegions"
            // segment, and the items are read as AzureLocation.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureRegions", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureLocation>>();
        }

        public async Task<List<AzureServerFarm>> GetAzureServerFarms(int connectionId, String resourceGroup)
        {
            // Two parameters are joined with &: connectionId 7 and resourceGroup "rg1" give
            // "connectionId=7&resourceGroup=rg1". The strings are placed exactly as given, and no
            // escaping is applied here.
            string queryString = string.Format("connectionId={0}&resourceGroup={1}", connectionId, resourceGroup);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureServerFarms", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureServerFarm>>();
        }

        public async Task<List<AzureSqlServer>> GetAzureSqlServers(int connectionId, String resourceGroup)
        {
            // Uses the same query keys as the server farm call, so a group name that works there
            // is sent here in the same form.
            string queryString = string.Format("connectionId={0}&resourceGroup={1}", connectionId, resourceGroup);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureSqlServers", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureSqlServer>>();
        }

        public async Task<List<AzureSqlServer>> GetAzureSqlDatabases(int connectionId, String resourceGroup, String serverName)
        {
            // Adds serverName as a third key, narrowing the request to one server within the
            // resource group: "connectionId=7&resourceGroup=rg1&serverName=sql1".
            string queryString = string.Format("connectionId={0}&resourceGroup={1}&serverName={2}", connectionId, resourceGroup, serverName);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureSqlDatabases", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureSqlServer>>();
        }

        public async Task<List<AzureResource>> ListAzureStorageAccounts(int connectionId, String resourceGroup)
        {
            // Lists the storage accounts in one resource group, using the key resourceGroup.
            string queryString = string.Format("connectionId={0}&resourceGroup={1}", connectionId, resourceGroup);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureStorageAccounts", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResource>>();
        }

        public async Task<List<AzureResource>> GetAzureStorageContainers(int connectionId, String resourceGroup, String accountName)
        {
            // The resource group goes under the key resourceGroupName here, not resourceGroup as
            // in ListAzureStorageAccounts, so the key must match this endpoint's parameter name:
            // "connectionId=7&resourceGroupName=rg1&accountName=acct1".
            string queryString = string.Format("connectionId={0}&resourceGroupName={1}&accountName={2}", connectionId, resourceGroup, accountName);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureStorageContainers", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResource>>();
        }

        public async Task<List<AzureNetworkInfo>> GetAzureNetworksByLocation(int connectionId, String location)
        {
            // Filters by location instead of by resource group. The location text is inserted as
            // given, for example "connectionId=7&location=westeurope".
            string queryString = string.Format("connectionId={0}&location={1}", connectionId, location);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureNetworksByLocation", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureNetworkInfo>>();
        }

        public async Task<List<AzureResource>> GetAzureNetworkSecurityGroupsByLocation(int connectionId, string location)
        {
            // Same query as the networks-by-location call, but the results are read as generic
            // AzureResource items rather than AzureNetworkInfo.
            string queryString = string.Format("connectionId={0}&location={1}", connectionId, location);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AzureNetworkSecurityGroupsByLocation", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AzureResource>>();
        }

        public async Task<bool> CheckStorageAccountNameAvailability(int connectionId, string resourceGroup, string storageAccountName)
        {
            // Like the storage container call, this uses resourceGroupName rather than
            // resourceGroup, and adds storageAccountName as the third key.
            string queryString = string.Format("connectionId={0}&resourceGroupName={1}&storageAccountName={2}", connectionId, resourceGroup, storageAccountName);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/CheckStorageAccountNameAvailability", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // A JSON body of true or false is deserialized straight into the returned bool.
            return await response.Content.ReadAsAsync<bool>();
        }

        #endregion Azure Dashboard

        #region Connections

        /// <summary>
        /// vCenter connections live under the generic connections route, unlike Azure connections,
        /// which use their own route constant.
        /// </summary>
        public async Task<List<VSphereConnectionInfoOut>> GetVCenterConnections()
        {
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetVCenterConnections", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<VSphereConnectionInfoOut> responseData = await response.Content.ReadAsAsync<List<VSphereConnectionInfoOut>>();

            return responseData;
        }

        public async Task<List<ConnectionBasicInfo>> GetConnectionList()
        {
            // Takes no parameters and returns the connections as ConnectionBasicInfo items;
            // GetPlatformConnections uses the same shape but reads ConnectionDetailedInfo.
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetConnectionList", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<ConnectionBasicInfo> responseData = await response.Content.ReadAsAsync<List<ConnectionBasicInfo>>();

            return responseData;
        }

        /// <summary>
        /// The networks of one connection come back as plain strings rather than as network info
        /// objects.
        /// </summary>
        public async Task<List<string>> GetConnectionNetworks(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetConnectionNetworks", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<string> responseData = await response.Content.ReadAsAsync<List<string>>();

            return responseData;
        }

        public async Task<List<ConnectionDetailedInfo>> GetPlatformConnections()
        {
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetPlatformConnections", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<ConnectionDetailedInfo> responseData = await response.Content.ReadAsAsync<List<ConnectionDetailedInfo>>();

            return responseData;
        }

        /// <summary>
        /// Uses POST so that the list of subscription ids travels in the body as a JSON array; the
        /// server answers with a list of ints read from the body.
        /// </summary>
        public async Task<List<int>> GetResourceBasedConnectionIds(List<string> subscriptionId)
        {
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetResourceBasedConnectionIds", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), subscriptionId);

            EnsureSucessStatusCode(response);

            var responseData = await response.Content.ReadAsAsync<List<int>>();

            return responseData;
        }

        /// <summary>
        /// Uses the same action names as the Azure methods (Add, Update, Delete, Sync) but under
        /// UrlConnections, so only the route constant decides which kind of connection is affected.
        /// </summary>
        public async Task AddConnectionsAsync(VSphereConnectionInfo connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/Add", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        public async Task UpdateConnectionsAsync(VSphereConnectionInfo connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/Update", "");

            // Sent with PUT, while Add, Delete and Sync in this region all use POST.
            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Delete takes a VSphereConnectionRef rather than a bare id and, like the Azure delete,
        /// sends it by POST as a JSON object.
        /// </summary>
        public async Task DeleteConnectionsAsync(VSphereConnectionRef connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/Delete", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        public async Task SyncConnectionAsync(VSphereConnectionInfo connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/Sync", "");

            // Sends the full VSphereConnectionInfo, as Add does, and reads no result.
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends the whole VSphereConnectionInfo rather than a separate datastore list, and no
        /// result is read back.
        /// </summary>
        public async Task ConfigureDatastores(VSphereConnectionInfo connection)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/ConfigureDatastores", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), connection);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Same request as GetAzureCustomCommands, but against the connections route.
        /// </summary>
        public async Task<List<ResourceCommandOut>> GetCustomCommands(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetCustomCommands", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<ResourceCommandOut> responseData = await response.Content.ReadAsAsync<List<ResourceCommandOut>>();

            return responseData;
        }

        public async Task AddCustomCommandAsync(ResourceCommandInput input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/AddCustomCommand", "");

            // Same body type as AddAzureCustomCommandAsync; only the route differs.
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);
        }

        public async Task UpdateCustomCommandAsync(ResourceCommandInput input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/UpdateCustomCommand", "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// As with the Azure variant, the ids go as one JSON array, such as [3,4], in a POST body.
        /// </summary>
        public async Task DeleteCustomCommandAsync(List<int> commandIds)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/DeleteCustomCommand", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), commandIds);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// POSTs ResourceCommandImportData and returns the string the server writes in the body,
        /// which is read the same way as in ConfigureAzureConnectionNetworks.
        /// </summary>
        public async Task<String> ImportCustomCommandAsync(ResourceCommandImportData input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/ImportCustomCommand", "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<String>();
        }

        /// <summary>
        /// Export is keyed by commandId rather than connectionId: commandId 9 gives "commandId=9".
        /// The body is read as a single ResourceCommandExportData, not a list.
        /// </summary>
        public async Task<ResourceCommandExportData> ExportCustomCommandAsync(int commandId)
        {
            string queryString = string.Format("commandId={0}", commandId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/ExportCustomCommand", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            ResourceCommandExportData responseData = await response.Content.ReadAsAsync<ResourceCommandExportData>();

            return responseData;
        }

        /// <summary>
        /// PUTs a PublishStatusInput to the connections route and reads no result; success is known
        /// only from the status check.
        /// </summary>
        public async Task UpdateCustomCommandPublishedStatusAsync(PublishStatusInput input)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/UpdateCustomCommandPublishedStatus", "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), input);

            EnsureSucessStatusCode(response);
        }

        #endregion Connections

        #region Networks

        /// <summary>
        /// No id is sent, so this request does not limit the result to one connection; each item is
        /// a ConnectionNetworks.
        /// </summary>
        public async Task<List<ConnectionNetworks>> GetAllConnectionNetworks()
        {
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetAllConnectionNetworks", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<ConnectionNetworks> responseData = await response.Content.ReadAsAsync<List<ConnectionNetworks>>();

            return responseData;
        }

        /// <summary>
        /// Sends the id in the query like the Azure configured-networks call, but reads
        /// VSphereNetworkInfo items from the connections route.
        /// </summary>
        public async Task<List<VSphereNetworkInfo>> GetConfiguredVCenterConnectionNetworks(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetConfiguredVCenterConnectionNetworks", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<VSphereNetworkInfo> responseData = await response.Content.ReadAsAsync<List<VSphereNetworkInfo>>();

            return responseData;
        }


        /// <summary>
        /// Same shape as the configured-networks call above, but against the DV switch action, and
        /// the items are read as VSphereDVSwitchInfo.
        /// </summary>
        public async Task<List<VSphereDVSwitchInfo>> GetConfiguredVCenterConnectionDVSwitches(int connectionId)
        {
            string queryString = string.Format("connectionId={0}", connectionId);
            Uri requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConnections}/GetConfiguredVCenterConnectionDVSwitches", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            List<VSphereDVSwitchInfo> responseData = await response.Content.ReadAsAsync<List<VSphereDVSwitchInfo>>();

            return responseData;
        }

        #endregion Networks
    }
}
