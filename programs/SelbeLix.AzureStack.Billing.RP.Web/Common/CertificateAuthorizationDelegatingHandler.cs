using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.RP.Web.Extensions;
using Microsoft.Azure.ResourceProvider.Authorization;
using Microsoft.Azure.ResourceProvider.Common.Exceptions;
using Microsoft.Azure.ResourceProvider.Common.Http;
using Microsoft.Azure.ResourceProvider.Common.Tracing;
using Microsoft.Azure.ResourceProvider.Contracts;
using Microsoft.Azure.ResourceProvider.Routing.Extensions;
using Microsoft.Azure.ResourceProvider.WebApiLayer.Extensions;
using Microsoft.Azure.ResourceProvider.WebApiLayer.Http;
using Microsoft.AzureStack.ResourceProvider.Contracts.Subscriptions;
using Newtonsoft.Json;

namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    /// <summary>
    /// Verifies that the request is based on client certificate.
    /// </summary>
    public class CertificateAuthorizationDelegatingHandler : DelegatingHandler
    {
        /// <summary>
        /// The providers are kept so that Dispose can release the ones this class created.
        /// </summary>
        private DynamicCertificateAuthorizationProvider _dynamicAdminCertAuthProvider;
        private DynamicCertificateAuthorizationProvider _dynamicTenantCertAuthProvider;
        private readonly CertificateRequestAuthorizationHandler _certificateAdminRequestAuthorizationHandler;
        private readonly CertificateRequestAuthorizationHandler _certificateTenantRequestAuthorizationHandler;

        public CertificateAuthorizationDelegatingHandler(
            Uri adminAuthUri,
            Uri tenantAuthUri,
            ITraceLogger traceLogger)
        {
            // Each provider gets its own HttpObjectFactory and its own authorization endpoint, one
            // for admin and one for tenant.
            _dynamicAdminCertAuthProvider = new DynamicCertificateAuthorizationProvider(
                traceLogger,
                new HttpObjectFactory(),
                adminAuthUri);

            _dynamicTenantCertAuthProvider = new DynamicCertificateAuthorizationProvider(
               traceLogger,
               new HttpObjectFactory(),
               tenantAuthUri);

            _certificateAdminRequestAuthorizationHandler = new CertificateRequestAuthorizationHandler(_dynamicAdminCertAuthProvider);
            _certificateTenantRequestAuthorizationHandler = new CertificateRequestAuthorizationHandler(_dynamicTenantCertAuthProvider);

            // Need to wait for the authorization handler to finish its async initialization routine before proceeding.
            var sw = Stopwatch.StartNew();
            // Checks every 500 ms until both providers report initialized, waiting at most 30
            // seconds. After that the constructor returns whether or not initialization has
            // finished.
            while (sw.Elapsed < TimeSpan.FromSeconds(30) &&
                   (!_dynamicAdminCertAuthProvider.IsInitialized() || !_dynamicTenantCertAuthProvider.IsInitialized()))
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
            }
        }

        /// <summary>
        /// Only the admin handler is set here. The supplied provider is never stored in a provider
        /// field, so Dispose leaves it alone.
        /// </summary>
        internal CertificateAuthorizationDelegatingHandler(ICertificateAuthorizationProvider certificateAuthorizationProvider)
        {
            _certificateAdminRequestAuthorizationHandler = new CertificateRequestAuthorizationHandler(certificateAuthorizationProvider);
        }

        /// <summary>
        /// Map the request from the HttpRequestMessage to IHttpRequest, 
        /// then validate the request is authorized by calling the certificate 
        /// authorization handler.
        /// </summary>
        /// <param name="request">The http request message.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The http response message.</returns>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IHttpRequest authInfo = request.ToIHttpRequest();

            try
            {
                // If the authorization fails, the reason will be logged by the handler.
                var requestUrl = request.RequestUri.AbsoluteUri;
                // The slashes on both sides limit matches to a whole path segment. The admin match
                // ignores case; the tenant Contains is case-sensitive.
                var adminPattern = $"/{"SelbeLix.Billing.Admin"}/";
                var tenantPattern = $"/{"SelbeLix.Billing"}/";
                bool isAdmin = requestUrl.IndexOf(adminPattern, StringComparison.OrdinalIgnoreCase) >= 0;

                // A URL that matches neither pattern is treated as a subscription notification,
                // and its body's Namespace decides the role.
                if(!isAdmin && !requestUrl.Contains(tenantPattern))
                {
                    var subscriptionNotificationDefinition = JsonConvert.DeserializeObject<SubscriptionNotificationDefinition>(request.Content.ReadAsStringAsync().Result);
                    if(subscriptionNotificationDefinition is not null)
                    {
                        var requestProperties = subscriptionNotificationDefinition.Properties.FromJToken<SubscriptionNotificationPropertiesDefinition>();
                        if(requestProperties is not null)
                        {
                            // The namespace is compared without regard to case, unlike the tenant
                            // URL match above. Any other namespace keeps the tenant check.
                            isAdmin = requestProperties.Namespace.EqualsInsensitively("SelbeLix.Billing.Admin");
                        }
                    }
                }


                // Each request is validated by exactly one handler.
                if (isAdmin)
                {
                    _certificateAdminRequestAuthorizationHandler.ValidateRequestIsAuthorized(authInfo);
                }
                else
                {
                    _certificateTenantRequestAuthorizationHandler.ValidateRequestIsAuthorized(authInfo);
                }
            }
            catch (ResourceProviderException ex)
            {
                // Only ResourceProviderException becomes an error response here. In that case the
                // request is not passed on, and other exceptions propagate.
                return request.CreateResponse(
                    ex.HttpStatusCode,
                    ex.CreateErrorResponseMessage(authInfo));
            }

            // Reached only when validation did not throw.
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected override void Dispose(bool disposing)
        {
            // If this class created/disposable these then we need to dispose them
            // otherwise the create / dispose cycle of this class will leak memory
            if (disposing && _dynamicAdminCertAuthProvider is not null)
            {
                _dynamicAdminCertAuthProvider.Dispose();
                _dynamicAdminCertAuthProvider = null;
            }

            if (disposing && _dynamicTenantCertAuthProvider is not null)
            {
                _dynamicTenantCertAuthProvider.Dispose();
                _dynamicTenantCertAuthProvider = null;
            }

            base.Dispose(disposing);
        }
    }
}
