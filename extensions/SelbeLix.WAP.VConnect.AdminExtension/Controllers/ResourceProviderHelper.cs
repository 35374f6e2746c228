/*
 * Manages this extension's resource provider registration through the shared
 * AdminManagementClient, using the fixed name selbelix-vconnect and, for lookups, the empty GUID
 * as instance id. Reads return the admin endpoint with the password cleared and /admin removed, or
 * an unregistered default on a 404. Register and update both require address, username and
 * password and run one admin verification test before writing. Register patches an existing
 * entry's endpoints, while update deletes the entry and writes a freshly built one.
 */
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.VConnect.AdminExtension.Controllers;
using SelbeLix.WAP.VConnect.AdminExtension.Models;
using Microsoft.WindowsAzure.Server.AdminManagement;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;

namespace SelbeLix.WAP.VConnect.AdminExtension.Controllers
{
    public class ResourceProviderHelper
    {
        /// <summary>
        /// Used for lookups and creation and as the display name; with a different value, lookups
        /// would no longer find a registration stored under this one.
        /// </summary>
        static readonly string RegisteredServiceName = "selbelix-vconnect";

        /// <summary>
        /// Gets the admin management client
        /// </summary>
        /// <returns></returns>
        static AdminManagementClient Client
        {
            get
            {
                return ClientFactory.AdminManagementClient;
            }
        }

        /// <summary>
        /// Gets the current endpoint registered with the RP and its credential
        /// </summary>
        /// <returns></returns>
        public async Task<EndpointModel> GetRPEndpointSettings()
        {
            try
            {
                var client = Client;
                var name = RegisteredServiceName;
                var instanceId = Guid.Empty;

                // Only AdminEndpoint is converted, so the tenant, notification and usage endpoints
                // are not reflected in the returned model.
                var endpointSettings = EndpointModel.FromResourceProviderEndpoint(
                    (await client.GetResourceProviderAsync(name, instanceId.ToString())).AdminEndpoint);

                // Password cannot flow back to UI
                endpointSettings.Password = null;

                // Actual endpoint URL does not include /admin, but the endpoint URL at RDFE must include /admin
                // in order to support /providers/registration/ svc mgmt operations
                endpointSettings.EndpointAddress = endpointSettings.EndpointAddress.Replace("/admin", "");

                return endpointSettings;
            }
            catch (ManagementClientException e)
            {
                // Only a 404 becomes a default: an address on this machine's name at port 31101, a
                // preset username, no password set, and IsResourceProviderRegistered false; any
                // other status is rethrown.
                if (e.StatusCode == HttpStatusCode.NotFound)
                {
                    return new EndpointModel
                    {
                        EndpointAddress = "http://" + Environment.MachineName+":31101",
                        Username = "selbelixadminuser",
                        IsResourceProviderRegistered = false
                    };
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates or updates the VConnect RP in RDFE based on the given endpoint
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="urlAdminSettings"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public async Task InternalRegisterRP(EndpointModel endpoint, string urlAdminSettings)
        {
            // IsNullOrEmpty is used, so whitespace-only values pass this check.
            if (string.IsNullOrEmpty(endpoint.Password)
                || string.IsNullOrEmpty(endpoint.EndpointAddress)
                || string.IsNullOrEmpty(endpoint.Username))
            {
                throw new ArgumentException("One or more required value is empty. Please provide a valid Address, User Name and Pasword", "endpoint");
            }

            if (!string.IsNullOrEmpty(endpoint.EndpointAddress))
            {
                endpoint.EndpointAddress = endpoint.EndpointAddress.Replace("/admin", "");
            }

            var resourceProvider = await GetResourceProvider();

            // An existing registration keeps all its other settings and only has its four
            // endpoints replaced; otherwise a complete new settings object is built.
            if (resourceProvider != null)
            {
                resourceProvider.AdminEndpoint = endpoint.ToAdminEndpoint();
                resourceProvider.TenantEndpoint = endpoint.ToTenantEndpoint();
                resourceProvider.NotificationEndpoint = endpoint.ToNotificationEndpoint();
                resourceProvider.UsageEndpoint = endpoint.ToUsageEndpoint();
            }
            else
            {
                resourceProvider = CreateResourceProviderSettings(endpoint);
            }

            // Validation runs before the write, so a failed verification throws HttpException and
            // nothing is created or updated.
            await ValidateResourceProviderSettings(resourceProvider, urlAdminSettings);
            await CreateOrUpdateRP(resourceProvider);
        }

        /// <summary>
        /// Updates the registered endpoint with the RP and its credential
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="urlAdminSettings"></param>
        /// <returns></returns>
        public async Task InternalUpdateRPEndpoint(EndpointModel endpoint, string urlAdminSettings)
        {
            if (string.IsNullOrEmpty(endpoint.Password)
                || string.IsNullOrEmpty(endpoint.EndpointAddress)
                || string.IsNullOrEmpty(endpoint.Username))
            {
                throw new ArgumentException("One or more required value is empty. Please provide a valid Address, User Name and Pasword", "endpoint");
            }

            // Built from scratch, so none of the existing registration's other settings carry
            // over.
            var newResourceProvider = CreateResourceProviderSettings(endpoint);

            // The new settings are checked before the existing registration is deleted, so a
            // failed check leaves the stored registration unchanged.
            await ValidateResourceProviderSettings(newResourceProvider, urlAdminSettings);

            var existingResourceProvider = await GetResourceProvider();
            if (existingResourceProvider != null)
            {
                // The old entry is deleted using the name and instance id it was returned with,
                // and the new settings are then written through CreateOrUpdateRP.
                await Client.DeleteResourceProviderAsync(existingResourceProvider.Name, existingResourceProvider.InstanceId);
            }

            await CreateOrUpdateRP(newResourceProvider);
        }

        async Task UpdateApiAdminSettings(EndpointModel newSettings)
        {
            // Sends the endpoint address with /admin removed, plus the username and password, to
            // the ApiClient admin client as its admin settings.
            var adminSettings = new SelbeLix.ApiClient.DataContracts.AdminSettings
            {
                EndpointAddress = newSettings.EndpointAddress.Replace("/admin", ""),
                Username = newSettings.Username,
                Password = newSettings.Password,
            };

            await ClientFactory.SelbeLixClient.UpdateAdminSettingsAsync(adminSettings);
        }

        async Task CreateOrUpdateRP(ResourceProvider selbeLixResourceProvider)
        {
            // Creates when either Name or InstanceId is empty, otherwise updates the entry
            // identified by both; canUpdateReservedDomain is always passed as false.
            var t = (string.IsNullOrEmpty(selbeLixResourceProvider.Name) || string.IsNullOrEmpty(selbeLixResourceProvider.InstanceId))
                        ? Client.CreateResourceProviderAsync(selbeLixResourceProvider)
                        : Client.UpdateResourceProviderAsync(
                            selbeLixResourceProvider.Name,
                            selbeLixResourceProvider.InstanceId,
                            selbeLixResourceProvider,
                            canUpdateReservedDomain: false);

            try
            {
                await t;
            }
            catch (ManagementClientException)
            {
                throw;
            }
        }

        async Task ValidateResourceProviderSettings(ResourceProvider selbeLixResourceProvider, string urlAdminSettings)
        {
            // Plain string concatenation, so any separating slash must already be in one of the
            // two parts; a malformed result throws UriFormatException before any call is made.
            var serviceAdminTestUri = new Uri(VConnectAdminExtensionController.adminAPIUri + urlAdminSettings);
            var verificationTests = new ResourceProviderVerificationTestList
            {
                new ResourceProviderVerificationTest { TestUri = serviceAdminTestUri, IsAdmin = true },
            };

            try
            {
                // On any failure, every detailed result, passing or not, is appended as "uri =
                // status", with no separator between results, into the HttpException message.
                var testResult = await Client.VerifyResourceProviderAsync(selbeLixResourceProvider, verificationTests);
                if (testResult.HasFailures)
                {
                    string key = "";
                    foreach (var error in testResult.DetailedResults)
                    {
                        key = key + error.TestUri + " = " + error.ResponseStatusCode;
                    }

                    throw new HttpException("Invalid endpoint or bad username/password. Details: " + key);
                }
            }
            catch (ManagementClientException e)
            {
                throw new HttpException("Invalid endpoint or bad username/password. Exception: " + e.ToString());
            }
        }

        ResourceProvider CreateResourceProviderSettings(EndpointModel newSettings)
        {
            var name = RegisteredServiceName;
            var displayName = RegisteredServiceName;
            var type = "VConnect";

            // New registrations are enabled, with pass-through on and anonymous access off, type
            // VConnect, a quota update batch size of 5 and a 10-second subscription status polling
            // interval.
            var resourceProvider = new ResourceProvider(name, type, displayName)
            {
                Enabled = true,
                PassThroughEnabled = true,
                AllowAnonymousAccess = false,

                AdminEndpoint = newSettings.ToAdminEndpoint(),
                TenantEndpoint = newSettings.ToTenantEndpoint(),
                NotificationEndpoint = newSettings.ToNotificationEndpoint(),
                UsageEndpoint = newSettings.ToUsageEndpoint(),

                MaxQuotaUpdateBatchSize = 5,
                SubscriptionStatusPollingInterval = TimeSpan.FromSeconds(10)
            };

            return resourceProvider;
        }

        /// <summary>
        /// Gets the RP settings in RDFE for selbelix-vconnect if already registered. Returns null if current RP is not registered with RDFE.
        /// </summary>
        /// <returns></returns>
        async Task<ResourceProvider> GetResourceProvider()
        {
            // Returns null only for a 404; other client errors propagate, so callers can read null
            // as "not registered".
            try
            {
                return await Client.GetResourceProviderAsync(RegisteredServiceName, Guid.Empty.ToString());
            }
            catch (ManagementClientException e)
            {
                if (e.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
