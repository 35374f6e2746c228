/*
 * Wraps the admin web API's endpoints for IP address pools, licensing and announcements,
 * configuration and app settings, admin settings, VM template definitions, vSphere lookups and
 * virtual machine management. Each method builds a request URI with CreateRequestUri from an
 * ApiUrlConstants base path, an optional action suffix and a query string. It sends the request
 * through the inherited httpClient, passes the response to EnsureSucessStatusCode before touching
 * the body, and then either returns nothing or deserializes the body with ReadAsAsync. The methods
 * share only httpClient and need no particular order of calls.
 */
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools;
using IpAddressPoolInput = SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools.IpAddressPoolInput;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Announcement;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using Microsoft.WindowsAzure.Management.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        #region Public Methods

        #region IP Pools

        /// <summary>
        /// Posts the input as JSON to the pool base path plus "/Add" with an empty query string; no
        /// body is read back, so the only outcome the caller sees is the status check.
        /// </summary>
        public async Task AddIpAddressPoolAsync(IpAddressPoolInput input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlIpAddressPoolBase, "/Add"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Takes the same IpAddressPoolInput shape as AddIpAddressPoolAsync but sends it with PUT
        /// to the "/Update" suffix.
        /// </summary>
        public async Task UpdateIpAddressPoolAsync(IpAddressPoolInput input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlIpAddressPoolBase, "/Update"), "");
            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteIpAddressPoolAsync(int id)
        {
            // The id travels in the query string because the DELETE carries no body; for id 12 the
            // query is "id=12".
            string relativeUri = string.Format("id={0}", id);
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlIpAddressPoolBase, "/Delete"), relativeUri);
            // Passes the Uri's AbsoluteUri text, where most other methods pass the Uri itself or
            // its ToString() text.
            var response = await httpClient.DeleteAsync(requestUri.AbsoluteUri);
            EnsureSucessStatusCode(response);
        }

        public async Task<List<IpAddressAllocationOut>> GetIpAddressAllocations(int ipAddressPoolId)
        {
            // The pool id is sent as the ipAddressPoolId query parameter, so pool 3 gives
            // "ipAddressPoolId=3".
            string relativeUri = string.Format("ipAddressPoolId={0}", ipAddressPoolId);
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlIpAddressPoolBase, "/GetIpAddressAllocations"), relativeUri);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<IpAddressAllocationOut>>();
        }

        #endregion IP Pools

        #region License & Announcements

        /// <summary>
        /// Reads announcements from the license endpoint rather than from a separate announcements
        /// path.
        /// </summary>
        public async Task<AnnouncementInfoOut> GetAnnouncements()
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/GetAnnouncements"), "");
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AnnouncementInfoOut>();
        }

        /// <summary>
        /// The uploaded file is sent as the JSON-serialized UploadFileContent object, not as a
        /// multipart body.
        /// </summary>
        public async Task UploadActivationFile(UploadFileContent fileContent)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/UploadActivationFile"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), fileContent);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Shares ActivationInfoIn with ActivateOnline and ExtendLicense; this call is the one that
        /// returns text in an ActivationTextOut instead of completing the activation.
        /// </summary>
        public async Task<ActivationTextOut> GenerateActivationText(ActivationInfoIn input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/GenerateActivationText"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ActivationTextOut>();
        }

        public async Task ActivateOnline(ActivationInfoIn input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/ActivateOnline"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// ReadAsAsync&lt;string&gt; deserializes the body, so a JSON string body "\"abc\"" comes
        /// back as abc without quotes, unlike InitializeDatabase, which returns the raw text.
        /// </summary>
        public async Task<string> RequestTrialLicense(TrialLicenseRequestInfoIn input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/RequestTrialLicense"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Posts the confirmation details and deserializes the reply as a TrialLicenseResponse.
        /// </summary>
        public async Task<TrialLicenseResponse> ConfirmEmailForLicense(EmailConfirmationInfoIn input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/ConfirmEmailForLicense"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<TrialLicenseResponse>();
        }

        /// <summary>
        /// Uses the same input type as ActivateOnline but, like RequestTrialLicense, returns the
        /// body deserialized as a string.
        /// </summary>
        public async Task<string> ExtendLicense(ActivationInfoIn input)
        {
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlLicense, "/ExtendLicense"), "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        #endregion License & Announcements

        #region System Config

        public async Task<ProductFeatures> GetEnabledFeatures()
        {
            // The interpolated path gives the same text as the string.Concat form used elsewhere:
            // the base constant followed by "/GetEnabledFeatures".
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConfig}/GetEnabledFeatures", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ProductFeatures>();
        }

        public async Task<string> GetAppSettingAsync(string settingName)
        {
            // The setting name is placed into the query string as given, under the single
            // parameter settingName.
            var relativeUri = $"settingName={settingName}";

            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConfig}/GetAppSetting", relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Calls the same "/GetAppSetting" action as GetAppSettingAsync but identifies the setting
        /// by group and key and reads an AppSettingInfo instead of a plain string; group "A" with
        /// key "B" gives "group=A&amp;key=B".
        /// </summary>
        public async Task<AppSettingInfo> GetAppSetting(string group, string key)
        {
            var relativeUri = $"group={group}&key={key}";

            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConfig}/GetAppSetting", relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<AppSettingInfo>();
        }

        public async Task AddOrUpdateAppSetting(string group, string key, string value, bool isEncrypted)
        {
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlConfig}/AddOrUpdateAppSetting", "");
            // The four arguments are packed into one AppSettingInfo body, and value is sent
            // exactly as passed; this method does not change it based on isEncrypted.
            var content = new AppSettingInfo
            {
                Key = key,
                Group = group,
                Value = value,
                IsEncrypted = isEncrypted
            };

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), content);
            EnsureSucessStatusCode(response);
        }

        #endregion System Config

        #region Admin Settings

        public async Task<AdminSettings> GetAdminSettingsAsync()
        {
            // GET and PUT for admin settings use the same URI with no suffix or query, so the HTTP
            // method alone picks the action.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlAdminSettings, "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<AdminSettings>();
        }

        public async Task UpdateAdminSettingsAsync(AdminSettings newSettings)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlAdminSettings, "");

            // The PUT carries a whole AdminSettings object, so a caller changing one field should
            // start from the object returned by GetAdminSettingsAsync.
            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), newSettings);
            EnsureSucessStatusCode(response);
        }

        #endregion Admin Settings

        #region Generic Console

        public async Task<DBConfigSettingOut> GetDBConfigSetting()
        {
            // Reads the database configuration from the config base path plus "/Get".
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlConfig, "/Get"), "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DBConfigSettingOut>();
        }

        public async Task UpdateConfigDatabaseSetting(DatabaseSetting dbSetting)
        {
            // Unlike the other config calls, the action suffix is not given to CreateRequestUri;
            // "/Post" is appended to the string form of the URI it returns.
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlConfig), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString() + "/Post", dbSetting);

            EnsureSucessStatusCode(response);
        }
        public async Task UpdateAdditionalConfigSettings(AdditionalConfigSettings additionalConfigSettings)
        {
            // Builds the URI the same way as UpdateConfigDatabaseSetting and appends
            // "/UpdateAdditionalSettings" to its text.
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlConfig), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString() + "/UpdateAdditionalSettings", additionalConfigSettings);

            EnsureSucessStatusCode(response);
        }

        public async Task ResetRmsContext()
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlConfig), "");

            // PostAsync requires a content object, so an empty StringContent is sent for this
            // action, which takes no input.
            var response = await httpClient.PostAsync(requestUri.ToString() + "/ResetRmsContext", new StringContent(string.Empty));

            EnsureSucessStatusCode(response);
        }

        public async Task<string> InitializeDatabase()
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlConfig), "");

            // Uses the same empty-body POST pattern as ResetRmsContext, but this action returns a
            // result.
            var response = await httpClient.PostAsync(requestUri.ToString() + "/InitializeDatabase", new StringContent(string.Empty));
            EnsureSucessStatusCode(response);

            // Returns the body text as received with no deserialization, so any JSON quoting in it
            // stays in the returned string.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<List<ResourceCommandOut>> GetServiceRequestCommandsAsync()
        {
            // The action name is joined straight onto UrlDashboardBase with no separator added, so
            // the base constant must supply any needed slash.
            var requestUri = CreateRequestUri($"{ApiUrlConstants.UrlDashboardBase}GetServiceRequestCommands", "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<ResourceCommandOut>>();
        }

        public async Task<ParamDef> GetParamDef(string paramDefName, int numNicCards)
        {
            // Both values go into the query string; numNicCards is formatted as an integer, for
            // example "paramDefName=X&numNicCards=2".
            string relativeUri = $"paramDefName={paramDefName}&numNicCards={numNicCards}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlParamDefs, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<ParamDef>();
        }
        #endregion

        #region VM Template Definitions

        public async Task<List<VMTemplateDef>> GetVMTemplateDefsAsync()
        {
            // Lists the stored template definitions from the template base path plus "/Get".
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/Get"), "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<VMTemplateDef>>();
        }


        public async Task<List<VSphereTemplateInfo>> GetVSphereVMTemplatesAsync(int connectionId)
        {
            // Templates are looked up by a saved connection id passed as connectionId, for example
            // "connectionId=5".
            string relativeUri = $"connectionId={connectionId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlVSphereVMTemplates, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<VSphereTemplateInfo>>();
        }


        public async Task<List<Datacenter>> GetVSphereDatacentersAsync(VSphereConnectionInfo vinfo)
        {
            // Sends full connection details in a POST body, while
            // GetVSphereDatacentersByConnectionIdAsync reaches the same datacenter path with a GET
            // and a stored connection id.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlVSphereDatacenters, "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), vinfo);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<Datacenter>>();
        }


        /// <summary>
        /// Update sends the template with PUT to "/Update", while AddVMTemplateDefAsync sends the
        /// same VMTemplateDefIn type with POST to "/Add".
        /// </summary>
        public async Task UpdateVMTemplateDefAsync(VMTemplateDefIn template)
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/Update"), "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), template);
            EnsureSucessStatusCode(response);
        }

        public async Task AddVMTemplateDefAsync(VMTemplateDefIn template)
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/Add"), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), template);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Deletion is sent as a POST of the whole VMTemplateDef to "/Delete" rather than as an
        /// HTTP DELETE with an id.
        /// </summary>
        public async Task DeleteVMTemplateDefAsync(VMTemplateDef template)
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/Delete"), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), template);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Cloning posts only a VMTemplateBasicInfo, not a full definition.
        /// </summary>
        public async Task CloneVMTemplateDefAsync(VMTemplateBasicInfo template)
        {
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/Clone"), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), template);
            EnsureSucessStatusCode(response);
        }

        public async Task<List<Datacenter>> GetVSphereDatacentersByConnectionIdAsync(int connectionId)
        {
            // Uses the same UrlVSphereDatacenters path as GetVSphereDatacentersAsync, but sends a
            // GET whose query names the connection.
            string relativeUri = $"connectionId={connectionId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlVSphereDatacenters, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<Datacenter>>();
        }

        public async Task UpdateVMTemplatePublishedStatusAsync(PublishStatusInput templates)
        {
            // A single PublishStatusInput is sent with PUT, so the publish status of several
            // templates can change in one request.
            var requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMTemplateDefs, "/UpdateVMTemplatePublishedStatus"), "");

            var response = await httpClient.PutAsJsonAsync(requestUri.ToString(), templates);
            EnsureSucessStatusCode(response);
        }

        #endregion

        #region Virtual Machines

        public async Task<VMOperationResultOut> VMPowerOperationAsync(VMOperationInput vmOperationInput)
        {
            // string.Concat with a single argument returns the power-operation constant unchanged,
            // so the request goes to that path with no suffix.
            Uri requestUri = CreateRequestUri(string.Concat(ApiUrlConstants.UrlVMPowerOperation), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), vmOperationInput);
            EnsureSucessStatusCode(response);

            try
            {
                // Any error from reading or deserializing the body is passed on to the caller; the
                // status check has already run by this point.
                return await response.Content.ReadAsAsync<VMOperationResultOut>();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<QueryResult<VMInfoOut>> GetVirtualMachinesAsync(Query gridOptions, string vmNameFilter, string userAccountFilter,string businessUnitFilter)
        {
            // gridOptions is read directly, so it must not be null here. The three filters are
            // URL-encoded, and a null filter gives an empty value because HttpUtility.UrlEncode
            // returns null for null. For example, vmNameFilter "web 01" becomes
            // "vmNameFilter=web+01".
            string relativeUri = $"{gridOptions.AsQueryString}&vmNameFilter={HttpUtility.UrlEncode(vmNameFilter)}&userAccountFilter={HttpUtility.UrlEncode(userAccountFilter)}&businessUnitFilter={HttpUtility.UrlEncode(businessUnitFilter)}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlVirtualMachines, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<QueryResult<VMInfoOut>>();
        }

        public async Task<List<VMInfoOut>> GetVirtualMachinesAsync(int connectionId, Query gridOptions = null)
        {
            // The connection id becomes a path segment and the grid options, when present, become
            // the query; connection 7 with no gridOptions gives UrlHostVirtualMachines + "/7" and
            // an empty query.
            var requestUri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlHostVirtualMachines + "/" + connectionId), gridOptions?.AsQueryString ?? string.Empty);

            // This call uses the default completion option of GetAsync, which also buffers the
            // whole body, as the explicit ResponseContentRead used elsewhere does.
            var response = await httpClient.GetAsync(requestUri.ToString());
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<VMInfoOut>>();
        }

        public async Task<QueryResult<VMInfoOut>> GetAllVirtualMachinesAsync(string vmNameFilter, string userAccountFilter)
        {
            // Same encoded filters as the paged overload, but without grid options, business unit
            // filter or paging parameters.
            string relativeUri = $"vmNameFilter={HttpUtility.UrlEncode(vmNameFilter)}&userAccountFilter={HttpUtility.UrlEncode(userAccountFilter)}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlGetAllVirtualMachines, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<QueryResult<VMInfoOut>>();
        }

        public async Task<VMsDashboardDetails> GetVMDashboardDetails()
        {
            // Fetches the dashboard summary with a plain GET and no parameters.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlGetVMDashboardDetails, "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<VMsDashboardDetails>();
        }

        public async Task<UpdateVMOptions> GetUpdateVMOptions()
        {
            // Reads the choices offered for VM updates, which callers can use before building an
            // UpdateVMConfigInput.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlGetUpdateVMOptions, "");

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<UpdateVMOptions>();
        }

        public async Task<string> GetVMConsoleConnectUrl(int vmConfigId, string ipAddress, string protocol, string userName, string password, string security, string ignoreCert)
        {
            // Only userName and password are URL-encoded, so a password such as "a&b" is sent as
            // "a%26b" and stays a single parameter; the other values are inserted as given.
            string relativeUri = $"vmConfigId={vmConfigId}&ipAddress={ipAddress}&protocol={protocol}&userName={HttpUtility.UrlEncode(userName)}&password={HttpUtility.UrlEncode(password)}&security={security}&ignoreCert={ignoreCert}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlGetVMConsoleConnect, relativeUri);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // The connect URL arrives as a JSON string and is deserialized, so surrounding quotes
            // are removed.
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task<VMInfoOut> UpdateVMConfigAsync(UpdateVMConfigInput input)
        {
            // string.Format with no arguments returns the constant unchanged, so the path is
            // UrlUpdateVMConfig as it stands.
            var requestUri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlUpdateVMConfig), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);

            // Returns the VM's state as the server reports it after the update.
            return await response.Content.ReadAsAsync<VMInfoOut>();
        }

        public async Task AdminDeleteVirtualMachineAsync(DeleteVMConfigInput input)
        {
            // Deletion is a POST of a DeleteVMConfigInput, not an HTTP DELETE.
            var requestUri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlDeleteVM), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task AdminResetVirtualMachineStateAsync(DeleteVMConfigInput input)
        {
            // Takes the same DeleteVMConfigInput type as AdminDeleteVirtualMachineAsync; only the
            // target path differs.
            var requestUri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlResetVMState), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task RenewVMExpirationPeriod(RenewVMExpirationInput input)
        {
            // Posts the renewal input and reads no body back, so success is signalled only by the
            // status check.
            var requestUri = CreateRequestUri(string.Format(CultureInfo.InvariantCulture, ApiUrlConstants.UrlRenewVMExpirationPeriod), "");

            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        #endregion Virtual Machines

        #endregion
    }
}
