/*
 * Passes tenant profile and sign-up actions from the admin screens to the billing admin API: it
 * lists basic tenant profiles, approves or rejects sign-up requests, and deletes user profiles by
 * their long id. Each method awaits exactly one call on the admin client that the constructor
 * builds from configuration.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Billing.ApiClient;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Contracts;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    
    internal class AdminUserProfileProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Builds the client from the configured base URI and credentials, in the same way as the
        /// other admin providers.
        /// </summary>
        internal AdminUserProfileProvider()
        {
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            this.adminClient = new SelbeLixBillingAdminClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<IEnumerable<ITenantBasicProfile>> GetTenantBasicProfilesAsync()
        {
            return await adminClient.GetTenantBasicProfiles();
        }

        public async Task ApproveSignupRequestAsync(long id)
        {
            await this.adminClient.ApproveSignupRequest(id);
        }

        public async Task RejectSignupRequestAsync(long id)
        {
            await this.adminClient.RejectSignupRequest(id);
        }

        public async Task DeleteUserProfileAsync(long id)
        {
            await this.adminClient.DeleteUserProfile(id);
        }
    }
}
