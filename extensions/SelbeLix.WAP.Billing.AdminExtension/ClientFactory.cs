/*
 * Builds the shared HTTP clients the admin extension uses to call the admin API. When the type is
 * first used, the admin URI is read from portal configuration and one bearer-token handler is
 * created. Both lazily built clients get that same URI and handler, so every request from either
 * client passes through it. The handler copies the current principal's bearer token into each
 * request and returns responses unchanged.
 */
using SelbeLix.Csp.Common.WebApi;
using SelbeLix.Csp.Common.WebApi.Http;
using SelbeLix.Csp.Common.WebApi.Serialization;
using SelbeLix.WAP.Billing.ApiClient;
using Microsoft.WindowsAzure.Management;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using Microsoft.Azure.Portal.Configuration;

namespace SelbeLix.WAP.Billing.AdminExtension
{
    public class BearerMessageProcessingHandler : System.Net.Http.MessageProcessingHandler
    {
        public BearerMessageProcessingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }
        protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            string token = AuthenticationHelper.GetPrincipalBearerToken();

            // A null, empty or whitespace token leaves the request's Authorization header as it
            // was, rather than sending an empty Bearer value.
            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            return request;
        }

        protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, System.Threading.CancellationToken cancellationToken)
        {
            return response;
        }
    }

    public static class ClientFactory
    {
        static readonly Uri adminApiUri;
        static readonly BearerMessageProcessingHandler messageHandler;

        /// <summary>
        /// The Lazy factories below read adminApiUri and messageHandler only when Value is first
        /// requested, so both fields are already set by the time either client is built.
        /// </summary>
        static ClientFactory()
        {
            string adminUri = ConfigurationBase<OnPremPortalConfiguration>.Instance.RdfeAdminUri;
            adminApiUri = new Uri(adminUri);
            messageHandler = new BearerMessageProcessingHandler(new WebRequestHandler());
        }

        /// <summary>
        /// ExecutionAndPublication lets only one thread run the factory, so concurrent first
        /// callers share a single client.
        /// </summary>
        static readonly Lazy<SelbeLixBillingAdminClient> selbeLixRestClient = new Lazy<SelbeLixBillingAdminClient>(
            () => new SelbeLixBillingAdminClient(adminApiUri, messageHandler),
            System.Threading.LazyThreadSafetyMode.ExecutionAndPublication
            );

        static readonly Lazy<AdminManagementClient> adminApiRestClient = new Lazy<AdminManagementClient>(
            () => new AdminManagementClient(adminApiUri, messageHandler),
            System.Threading.LazyThreadSafetyMode.ExecutionAndPublication
            );

        /// <summary>
        /// Billing ApiClient
        /// </summary>
        public static SelbeLixBillingAdminClient SelbeLixBillingClient => selbeLixRestClient.Value;

        /// <summary>
        /// WM Admin ApiClient
        /// </summary>
        public static AdminManagementClient AdminManagementClient => adminApiRestClient.Value;
    }
}
