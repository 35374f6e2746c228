/*
 * Registers the billing resource provider with the admin API, or updates the existing
 * registration. CreateOrUpdateRP validates the entered settings and looks the provider up by its
 * registered service name. It then builds a new registration or refreshes the existing one's
 * endpoints, asks the admin API to verify the admin endpoint, and only then creates or updates it.
 * Failures from verification or from the final call come back as an unsuccessful RPRegistrationOut
 * with the exception messages joined; a lookup failure other than not-found is rethrown.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Net;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Extensions.Admin.Models;
using SelbeLix.WAP.Billing.AdminExtension.Models;
using SelbeLix.WAP.Billing.AdminExtension;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Extensions.Admin.Bundles;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;
using Microsoft.Azure.Portal.Configuration;
using System.Threading.Tasks;
using SelbeLix.Csp.Common.WebApi;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Controllers
{
    internal class ResourceProviderRegistrar
    {
        public static readonly string adminAPIUri = ConfigurationBase<OnPremPortalConfiguration>.Instance.RdfeAdminUri;

        public static async Task<RPRegistrationOut> CreateOrUpdateRP(BillingRPEndpointModel input, SelbeLixBillingAdminClient client)
        {
            ValidateSettings(input);

            // The endpoint methods append "/admin" themselves, so an address entered with that
            // suffix is cut back to the base. Replace removes every occurrence, not just a
            // trailing one, and it changes the caller's input object.
            if (!String.IsNullOrEmpty(input.EndpointAddress))
                input.EndpointAddress = input.EndpointAddress.Replace("/admin", "");

            string ourServiceName = SelbeLixBillingAdminClient.RegisteredServiceName;
            // A null result means no registration exists yet, which selects the create branch.
            ResourceProvider rp = await GetExistingResourceProvider(ourServiceName);
            if (rp == null)
            {
                // A new registration has no stored password to fall back on, so one is required;
                // on update, a blank password takes the one stored on rp.
                if (String.IsNullOrEmpty(input.Password))
                    throw new ArgumentNullException("Password");

                rp = GetNewRPModel(input, ourServiceName);
            }
            else
            {
                if (String.IsNullOrEmpty(input.Password))
                    input.Password = rp.AdminEndpoint.AuthenticationPassword;

                // existing RP, update props
                rp.AdminEndpoint = input.ToAdminEndpoint();
                rp.TenantEndpoint = input.ToTenantEndpoint();
                rp.NotificationEndpoint = input.ToNotificationEndpoint();
                rp.UsageEndpoint = input.ToUsageEndpoint();
            }

            // A non-null result is a failure and is returned before anything is written; null
            // means verification passed.
            RPRegistrationOut validationResult = await VerifyRP(rp, client);
            if (validationResult != null)
                return validationResult;

            Task<ResourceProvider> createOrUpdateTask = InternalCreateOrUpdateRP(rp, input.IsForceUpdate);
            try
            {
                // Only ManagementClientException is turned into a failure result; any other
                // exception from the create or update propagates to the caller.
                return new RPRegistrationOut(await createOrUpdateTask);
            }
            catch (ManagementClientException rpCreateException)
            {
                string errMsg = GetFullMessage(rpCreateException);

                return new RPRegistrationOut(false,
                    "Error while creating/updating the RP registration. Exception: " + errMsg);
            }
        }


        static async Task<ResourceProvider> GetExistingResourceProvider(string serviceName)
        {
            try
            {
                return await ClientFactory.AdminManagementClient.GetResourceProviderAsync(serviceName, Guid.Empty.ToString());
            }
            catch (ManagementClientException notFoundEx)
            {
                // Only a 404 means the provider isn't registered; any other status is rethrown
                // with its stack intact.
                if (notFoundEx.StatusCode == HttpStatusCode.NotFound)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Builds a fresh registration that is enabled, with pass-through on and anonymous access
        /// off; all four endpoints come from the same address and credentials.
        /// </summary>
        static ResourceProvider GetNewRPModel(BillingRPEndpointModel input, string serviceName)
        {
            string displayName = "SelbeLix Billing";
            string description = "SelbeLix Billing Instance";
            return new ResourceProvider(serviceName, displayName, description)
            {
                Enabled = true, // enable RP
                PassThroughEnabled = true,
                AllowAnonymousAccess = false,
                AdminEndpoint = input.ToAdminEndpoint(),
                TenantEndpoint = input.ToTenantEndpoint(),
                NotificationEndpoint = input.ToNotificationEndpoint(),
                UsageEndpoint = input.ToUsageEndpoint(),
                MaxQuotaUpdateBatchSize = 3
            };
        }

        static async Task<RPRegistrationOut> VerifyRP(ResourceProvider rp, SelbeLixBillingAdminClient client)
        {
            // check endpoint settings
            Uri testUri = new Uri(adminAPIUri + client.Urls.GetRPDBSettingsUrl);

            ResourceProviderVerificationTestList tests = new ResourceProviderVerificationTestList
                {
                    new ResourceProviderVerificationTest
                    {
                        TestUri = testUri,
                        IsAdmin = true
                    }
                };

            try
            {
                ResourceProviderVerificationResult result = await ClientFactory.AdminManagementClient.VerifyResourceProviderAsync(rp, tests);
                // Any failing test yields the same generic endpoint-or-credentials message.
                if (result.HasFailures)
                {
                    var testResult = result.DetailedResults[0];

                    return new RPRegistrationOut(false, "Invalid Endpoint URL or bad username/password");
                }
            }
            catch (ManagementClientException amcEx)
            {
                string errMsg = GetFullMessage(amcEx);

                return new RPRegistrationOut(false,
                    "Invalid Endpoint URL or bad username/password. Exception: " + errMsg);
            }

            return null; // null indicates Success
        }

        static Task<ResourceProvider> InternalCreateOrUpdateRP(ResourceProvider rp, bool isForceUpdate = false)
        {
            // A registration missing Name or InstanceId is created; one with both is updated, with
            // isForceUpdate passed through.
            return (String.IsNullOrEmpty(rp.Name) || String.IsNullOrEmpty(rp.InstanceId))
                    ? ClientFactory.AdminManagementClient.CreateResourceProviderAsync(rp)
                    : ClientFactory.AdminManagementClient.UpdateResourceProviderAsync(rp.Name, rp.InstanceId, rp, isForceUpdate);
        }


        /// <summary>
        /// Password isn't checked here because the rule differs between creating and updating.
        /// </summary>
        private static void ValidateSettings(BillingRPEndpointModel newSettings)
        {
            if (newSettings == null)
                throw new ArgumentNullException("newSettings");

            if (String.IsNullOrEmpty(newSettings.EndpointAddress))
                throw new ArgumentNullException("EndpointAddress");

            if (String.IsNullOrEmpty(newSettings.Username))
                throw new ArgumentNullException("Username");
        }

        /// <summary>
        /// Walks the InnerException chain from the outer exception inward; an outer "A" wrapping
        /// "B" gives "A\n --&gt; B".
        /// </summary>
        static string GetFullMessage(ManagementClientException ex)
        {
            var messages = new List<string>();
            var curEx = (Exception)ex;

            while (curEx != null)
            {
                messages.Add(curEx.Message);
                curEx = curEx.InnerException;
            }

            return String.Join("\n --> ", messages);
        }
    }
}
