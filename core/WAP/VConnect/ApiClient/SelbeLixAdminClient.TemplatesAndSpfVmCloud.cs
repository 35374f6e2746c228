/*
 * Wraps admin web API endpoints as async methods on the partial admin client. The endpoints cover
 * Commvault connections and storage policies, policies, operation templates, automation assets,
 * parameter specs, resource templates, and SPF VM cloud connections with their networks, VM
 * templates, stamps and custom commands. Each method builds its address with CreateRequestUri from
 * a route constant, a suffix and a query string (empty when none), sends it through the shared
 * httpClient, and passes the response to EnsureSucessStatusCode. Where a result is returned,
 * ReadAsAsync reads the body only after that check. Request bodies go out as JSON through
 * PostAsJsonAsync or PutAsJsonAsync, and the methods share no state besides httpClient.
 */
namespace SelbeLix.WAP.VConnect.ApiClient
{
    using System ;
    using System.Collections.Generic ;
    using System.Net.Http ;
    using System.Threading.Tasks ;

    using Newtonsoft.Json ;

    using SelbeLix.WAP.VConnect.DataContracts.Commvault ;
    using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses ;
    using SelbeLix.WAP.VConnect.DataContracts.Policies ;
    using SelbeLix.WAP.VConnect.Public.Contracts ;
    using SelbeLix.WAP.VConnect.DataContracts.Assets ;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts ;
    using SelbeLix.WAP.Common ;
    using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates ;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter ;
    using SelbeLix.WAP.SpfClient.Common ;
    using SelbeLix.WAP.VConnect.Api.Data ;

    /// <summary>
    /// admin operations against the webapi
    /// </summary>
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        public async Task UpdateCommvaultConnectionsAsync (CommvaultConnectionIn connection)
        {
            // Updates go out as HTTP PUT with the whole connection as the JSON body. Nothing is
            // read back, so the caller learns only whether the status check passed.
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlCommvaultConnections + "/Update", "").ToString (), connection) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteCommvaultConnectionsAsync (int connectionId)
        {
            // The id is the entire JSON body, so an id of 42 is sent as the bare text 42 rather
            // than inside an object or a query string. This delete uses POST, not the DELETE verb.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlCommvaultConnections + "/Delete", "").ToString (), connectionId) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task<CommvaultGetStoragePolicy> GetStoragePolicyAsync (CommvaultConnectionIn connection)
        {
            // A lookup is sent as POST because the full connection object has to travel in the
            // body. The response is deserialized as CommvaultGetStoragePolicy only after the
            // status check.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlCommvaultConnections + "/GetStoragePolicy", "").ToString (), connection) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<CommvaultGetStoragePolicy> () ;
        }


        public async Task<List<PolicyInfo>> GetPolicies (int connectionId)
        {
            // The id becomes the query string: connectionId 5 gives "connectionId=5", which
            // CreateRequestUri joins to the policies "/Get" route.
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlPolicies + "/Get", queryString) ;

            // ResponseContentRead makes this await finish only once the whole body is buffered, so
            // the ReadAsAsync below reads content that has already arrived.
            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<PolicyInfo>> () ;
        }

        public async Task<CreatePolicyOptions> GetCreatePolicyOptions (int connectionId)
        {
            // Uses the same connectionId query shape as GetPolicies; the two differ only in route
            // suffix and result type.
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlPolicies + "/GetCreatePolicyOptions", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<CreatePolicyOptions> () ;
        }


        public async Task AddPolicyAsync (PolicyInfo input)
        {
            // Policies are added with POST, updated with PUT and deleted with POST. All three
            // carry a full PolicyInfo as the body.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlPolicies + "/AddPolicy", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdatePolicyAsync (PolicyInfo input)
        {
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlPolicies + "/UpdatePolicy", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeletePolicyAsync (PolicyInfo input)
        {
            // Deletion sends the whole PolicyInfo rather than a key, so callers must have the
            // complete object at hand.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlPolicies + "/DeletePolicy", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task<List<OperationsTemplateOut>> ListOperationTemplates ()
        {
            // Listing sends no filter, so the query string passed is empty.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlOperationTemplates + "/List", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<OperationsTemplateOut>> () ;
        }

        public async Task<OperationsTemplateOut> GetOperationTemplates (int opId)
        {
            // The template id goes in the query: opId 12 gives "opId=12".
            var queryString = string.Format ("opId={0}", opId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlOperationTemplates + "/Get", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<OperationsTemplateOut> () ;
        }

        public async Task AddOperationTemplates (OperationsTemplateIn data)
        {
            // Add and Update share the OperationsTemplateIn body type; only the verb and the route
            // suffix differ.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlOperationTemplates + "/Add", "").ToString (), data) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdateOperationTemplates (OperationsTemplateIn data)
        {
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlOperationTemplates + "/Update", "").ToString (), data) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteOperationTemplates (int opId)
        {
            // This is the only delete in the file that uses the HTTP DELETE verb, so the id
            // travels in the query string instead of a body.
            var queryString = string.Format ("opId={0}", opId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlOperationTemplates + "/Delete", queryString) ;

            // DeleteAsync carries no content, which is why opId must already be part of
            // requestUri.
            var response = await httpClient.DeleteAsync (requestUri.ToString ()) ;
            EnsureSucessStatusCode (response) ;
        }


        public async Task<List<AutomationAssetInfoOut>> GetAssets ()
        {
            // GetAssets and GetAsset call the same "/Get" route. With an empty query the body is
            // read as a list; with an assetName query it is read as a single asset.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlAssets + "/Get", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<AutomationAssetInfoOut>> () ;
        }


        public async Task<AutomationAssetInfoOut> GetAsset (string assetName)
        {
            // The name is formatted into the query exactly as passed: "backup" gives
            // "assetName=backup".
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlAssets + "/Get", string.Format ("assetName={0}", assetName)) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<AutomationAssetInfoOut> () ;
        }

        public async Task AddAssetAsync (AutomationAssetInfoIn dataIn)
        {
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlAssets + "/Add", "").ToString (), dataIn) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdateAssetAsync (string existingAssetName, AutomationAssetInfoIn dataIn)
        {
            // The current name rides in the query as existingName while the new values go in the
            // body, so the body may carry a different name than the one being looked up.
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlAssets + "/Update", string.Format ("existingName={0}", existingAssetName)).ToString (), dataIn) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteAssetAsync (string assetName)
        {
            // The name alone is the JSON body, so it is sent as a quoted JSON string literal
            // rather than inside an object.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlAssets + "/Delete", "").ToString (), assetName) ;
            EnsureSucessStatusCode (response) ;
        }


        public async Task<List<ParamSpecInfo>> GetParamSpecsAsync ()
        {
            // Returns every parameter spec, with no filter.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/Get", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<ParamSpecInfo>> () ;
        }

        public async Task<List<ParamSpecInfo>> GetConnectionParamSpecsAsync (ConnectionTypeEnum connectionType)
        {
            // String.Format renders a defined enum value by its member name and an undefined one
            // by its number, so the query carries the name for valid connection types.
            var queryString = string.Format ("connectionType={0}", connectionType) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/GetConnectionParamSpecs", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<ParamSpecInfo>> () ;
        }

        public async Task AddParamSpecsInfoAsync (ParamSpecIn paramSpec)
        {
            // The cast makes the body a ParamSpecInfo, the same contract type that Delete and
            // Clone send, even though callers pass a ParamSpecIn.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/Add", "").ToString (), (ParamSpecInfo)paramSpec) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdateParamSpecsInfoAsync (ParamSpecIn paramSpec)
        {
            // Applies the same ParamSpecInfo cast as Add before the PUT.
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/Update", "").ToString (), (ParamSpecInfo)paramSpec) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteParamSpecsInfoAsync (ParamSpecInfo paramSpec)
        {
            // Delete and Clone both POST the full spec and differ only in route suffix.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/Delete", "").ToString (), paramSpec) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task CloneParamSpecsInfoAsync (ParamSpecInfo paramSpec)
        {
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/Clone", "").ToString (), paramSpec) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task<ParamDef> GetSpecParamDefAsync (int paramSpecId)
        {
            // Fetches the ParamDef for one spec, keyed by paramSpecId in the query: id 3 gives
            // "paramSpecId=3".
            var queryString = string.Format ("paramSpecId={0}", paramSpecId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlParamSpecs + "/GetSpecParamDef", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<ParamDef> () ;
        }

        public async Task<List<ResourceTemplateInfo>> GetResourceTemplates ()
        {
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/Get", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<ResourceTemplateInfo>> () ;
        }

        public async Task DeleteResourceTemplateAsync (ResourceTemplateRef resourceTemplateRef)
        {
            // Deletion sends a ResourceTemplateRef body rather than a bare id.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/Delete", "").ToString (), resourceTemplateRef) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task CloneResourceTemplateAsync (ResourceTemplateCloneInput input)
        {
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/Clone", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task EditResourceTemplateAsync (ResourceTemplateEditInput input)
        {
            // Edit uses POST, whereas most updates in this file use PUT.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/Edit", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task ImportResourceTemplateAsync (ResourceTemplateImportData input)
        {
            // Import POSTs the data as JSON; ExportResourceTemplateAsync below performs the
            // matching read.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/ImportResourceTemplate", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task<ResourceTemplateExportData> ExportResourceTemplateAsync (ResourceTemplateRef resourceTemplateRef)
        {
            // Only ResourceTemplateId is taken from the reference, so id 7 gives
            // "resourceTemplateId=7". A null reference throws NullReferenceException here before
            // any request is made.
            var queryString = string.Format ("resourceTemplateId={0}", resourceTemplateRef.ResourceTemplateId) ;
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/ExportResourceTemplate", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<ResourceTemplateExportData> () ;
        }

        public async Task<ResourceTemplateCreateOptions> GetResourceTemplateCreateOptions ()
        {
            // Reads the creation options with no query string.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/GetResourceTemplateCreateOptions", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<ResourceTemplateCreateOptions> () ;
        }

        public async Task CreateOrEditResourceTemplate (CreateResourceTemplateInput input)
        {
            // Create and edit share one POST endpoint; this client sends the same request shape
            // for both cases.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlResourceTemplates + "/CreateOrEditResourceTemplate", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        #region spfvmcloud

        public async Task<List<SpfNetworkInfo>> GetSpfVmCloudConnectionNetworksAsync (int connectionId)
        {
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            // The SPF network routes use their constant as the full path with no suffix appended,
            // unlike the connection routes further down.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnectionNetworks, queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<SpfNetworkInfo>> () ;
        }

        public async Task<List<SpfNetworkInfo>> GetConfiguredSpfVmCloudNetworksAsync (int connectionId)
        {
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            // Matches the previous method except for the route constant; both return lists of
            // SpfNetworkInfo.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlGetConfiguredSpfVmCloudNetworks, queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<SpfNetworkInfo>> () ;
        }

        public async Task<string> ConfigureSpfVmCloudNetworksAsync (ConnectionSpfNetworksIn input)
        {
            // Sends the network configuration with PUT, then reads the reply with
            // ReadAsAsync<string>, so the body must be a JSON string value for deserialization to
            // succeed.
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConfigureConnectionNetworks, "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<string> () ;
        }


        public async Task<List<SpfVmCloudVmTemplate>> GetSpfVmCloudVmTemplateAsync (int connectionId)
        {
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            // VM templates are fetched per connection through the connectionId query.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudVmTemplates, queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<SpfVmCloudVmTemplate>> () ;
        }


        public async Task<List<SpfVmCloudStamp>> GetSpfVmCloudStampsAsync (SpfVmCloudConnection vinfo)
        {
            // Stamps are requested with POST because the whole SpfVmCloudConnection is sent as the
            // body; the reply is read as a list.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmVmmStamps, "").ToString (), vinfo) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<SpfVmCloudStamp>> () ;
        }


        public async Task<List<SpfVmCloudConnectionOut>> GetSpfVmCloudConnections ()
        {
            // Lists connections through the "/Get" suffix with an empty query.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/Get", "") ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<SpfVmCloudConnectionOut>> () ;
        }

        public async Task AddSpfVmCloudConnectionAsync (SpfVmCloudConnection connection)
        {
            // Add uses POST and Update uses PUT, both sending the full SpfVmCloudConnection.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/Add", "").ToString (), connection) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdateSpfVmCloudConnectionAsync (SpfVmCloudConnection connection)
        {
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/Update", "").ToString (), connection) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteSpfVmCloudConnectionAsync (int connectionId)
        {
            // As with the Commvault delete, the id alone is the JSON body, sent with POST.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/Delete", "").ToString (), connectionId) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task SyncSpfVmCloudConnectionAsync (SpfVmCloudConnection connection)
        {
            // Sync POSTs the full connection and reads nothing back beyond the status check.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/Sync", "").ToString (), connection) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task<List<ResourceCommandOut>> GetSpfVmCloudCustomCommands (int connectionId)
        {
            var queryString = string.Format ("connectionId={0}", connectionId) ;
            // Custom commands are listed per connection through the connectionId query on the
            // connections route.
            var requestUri = CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/GetCustomCommands", queryString) ;

            var response = await httpClient.GetAsync (requestUri, HttpCompletionOption.ResponseContentRead) ;
            EnsureSucessStatusCode (response) ;
            return await response.Content.ReadAsAsync<List<ResourceCommandOut>> () ;
        }

        public async Task AddSpfVmCloudCustomCommandAsync (ResourceCommandInput input)
        {
            // Add POSTs and Update PUTs the same ResourceCommandInput body type.
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/AddCustomCommand", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task UpdateSpfVmCloudCustomCommandAsync (ResourceCommandInput input)
        {
            var response = await httpClient.PutAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/UpdateCustomCommand", "").ToString (), input) ;
            EnsureSucessStatusCode (response) ;
        }

        public async Task DeleteSpfVmCloudCustomCommandAsync (List<int> commandIds)
        {
            // The ids are serialized as a JSON array, so ids 3 and 5 go as [3,5]. An empty list
            // still sends a request with [].
            var response = await httpClient.PostAsJsonAsync (CreateRequestUri (ApiUrlConstants.UrlSpfVmCloudConnections + "/DeleteCustomCommand", "").ToString (), commandIds) ;
            EnsureSucessStatusCode (response) ;
        }



        #endregion
    }
}
