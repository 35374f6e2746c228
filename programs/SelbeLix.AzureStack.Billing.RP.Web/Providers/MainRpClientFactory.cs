/*
 * Builds clients for the main billing RP endpoint from the configured base URI and credentials,
 * with a new client on each call. The tenant client also takes a subscription id from the current
 * request's "x-ms-client-principal-name" header, so it needs an active HTTP request.
 */
using System.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.ApiClient;
using System;
using System.Web;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    internal class MainRpClientFactory
    {
        public static SelbeLixBillingTenantClient GetTenantClient()
        {
            var endPoint = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            var principalNames =
                HttpContext.Current.Request.Headers.GetValues(
                    "x-ms-client-principal-name");
            // A missing header gives null, so subscriptionId is null; with several values only the
            // first is used.
            string subscriptionId = principalNames?.FirstOrDefault();
            var tenantClient = new SelbeLixBillingTenantClient(
                endPoint,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword,
                subscriptionId);
            return tenantClient;
        }

        public static SelbeLixBillingAdminClient GetAdminClient()
        {
            var endPoint = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            // Unlike the tenant client, this reads no request header.
            var adminClient = new SelbeLixBillingAdminClient(
                endPoint,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword);

            return adminClient;
        }
    }
}
