/*
 * Builds the Web API pipeline at start-up by enabling CORS, adding two message handlers, adding an
 * exception filter, setting the dependency resolver and mapping attribute routes. An event-log
 * entry is then written. Message handlers run in the order they are added. Each request is
 * therefore logged by HttpRequestLoggingHandler before CertificateAuthorizationDelegatingHandler
 * sees it, and responses pass back through the handlers in reverse order. The TraceLogger that is
 * passed in is shared by the authorization handler and the exception filter.
 */
#region References

using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Cors;

using Microsoft.Azure.ResourceProvider.Routing;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;

#endregion

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    /// <summary>
    ///     This class configures the HTTP services
    ///     and then registers the attribute routes.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Must run before HttpConfiguration.EnsureInitialized, as Application_Start does, because
        /// handlers, filters and attribute routes are fixed once the configuration is initialized.
        /// </summary>
        public static void Register(HttpConfiguration httpConfiguration, TraceLogger etwTraceLogger)
        {
            // Enable cross-origin requests for all origins, headers and methods
            var cors = new EnableCorsAttribute("*", "*", "*");
            // EnableCors with this attribute sets the default policy used by every controller and
            // action that declares no policy of its own.
            httpConfiguration.EnableCors(cors);

            // Added first, so this handler is outermost. It logs every incoming request, including
            // those the authorization handler then rejects, and it logs whatever response comes
            // back from the inner handlers.
            httpConfiguration.MessageHandlers.Add(
                new HttpRequestLoggingHandler());

            // Both metadata endpoints are read from configuration and passed to the authorization
            // handler in admin-then-tenant order.
            var adminAuthorityMetadataUrl = BillingRpConfiguration.AdminAuthenticationMetadataEndpoint;
            var tenantAuthorityMetadataUrl = BillingRpConfiguration.TenantAuthenticationMetadataEndpoint;

            // Added after the logging handler, so authorization runs inside logging, after the
            // request has been traced.
            httpConfiguration.MessageHandlers.Add (new CertificateAuthorizationDelegatingHandler(adminAuthorityMetadataUrl, tenantAuthorityMetadataUrl, etwTraceLogger));

            // Add exception filter to handle all exceptions using DefaultErrorHandler, while preserving request id
            httpConfiguration.Filters.Add(new ResourceProviderExceptionFilterAttribute(etwTraceLogger));

            // Web API asks this resolver for controller instances and other services before it
            // falls back to its built-in defaults.
            httpConfiguration.DependencyResolver = new ControllerDependencyResolver();

            // Set up the route resolver
            httpConfiguration.MapHttpAttributeRoutes();

            // The entry goes to the event log under the source "Application" at Warning level with
            // event id 1, and it marks that Register finished. Any exception thrown here
            // propagates out of Register and therefore out of start-up.
            EventLog.WriteEntry ("Application", "Billing - WebApiConfig.Register - end", EventLogEntryType.Warning, 1);
        }

        static void ConfigureJsonSerializer (HttpConfiguration config)
        {
            var formatter = config.Formatters.JsonFormatter;
            formatter.UseDataContractJsonSerializer = false;

            JsonSerializerSettings jsonSerializerSettings = formatter.SerializerSettings;
            jsonSerializerSettings.Formatting = Formatting.None;
            jsonSerializerSettings.ContractResolver = new DefaultContractResolver ();
        }

        static string GetControllerName (Type type)
		{
            string name = type.Name.Replace ("ApiController", "").Replace ("Controller", "");

            EventLog.WriteEntry("Application", "Billing - Computed Controller Name: " + name, EventLogEntryType.Warning, 1);

            return name;
		}

        [Obsolete]
        private static void Unused(HttpConfiguration httpConfiguration)
        {
            httpConfiguration.Routes.MapHttpRoute(
                "ServerSkus",
                "subscriptions/{subscriptionId}/resourcegroups/{resourceGroupName}/providers/${Constants.BillingNamespace}/servers/{serverName}/skus",
                new { controller = "Sku" }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "FirewallRules",
                "subscriptions/{subscriptionId}/resourcegroups/{resourceGroupName}/providers/${Constants.BillingNamespace}/servers/{serverName}/firewallrules/{firewallRuleName}",
                new { controller = "Servers", firewallRuleName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "NestedDatabases",
                "subscriptions/{subscriptionId}/resourcegroups/{resourceGroupName}/providers/${Constants.BillingNamespace}/servers/{serverName}/databases/{databaseName}",
                new { controller = "Databases", databaseName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "DatabaseSkus",
                "subscriptions/{subscriptionId}/resourcegroups/{resourceGroupName}/providers/${Constants.BillingNamespace}/servers/{serverName}/databases/{databaseName}/skus",
                new { controller = "Sku" }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "NestedDatabasesBySubscription",
                "subscriptions/{subscriptionId}/providers/${Constants.BillingNamespace}/servers/{serverName}/databases",
                new { controller = "Databases" }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "HostingServers",
                "subscriptions/{subscriptionId}/resourcegroups/{resourceGroupName}/providers/${Constants.BillingAdminNamespace}/hostingservers/{hostingServerName}",
                new { controller = "HostingServers", hostingServerName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "HostingServersBySubscription",
                "subscriptions/{subscriptionId}/providers/${Constants.BillingAdminNamespace}/hostingservers",
                new { controller = "HostingServers" }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "LocationBasedNestedHostedDatabases",
                "subscriptions/{subscriptionId}/providers/${Constants.BillingAdminNamespace}/locations/{locationName}/hostingservers/{hostingServerName}/databases/{databaseName}",
                new { controller = "HostedDatabases", databaseName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "HostingServerMetrics",
                "subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/${Constants.BillingAdminNamespace}/hostingservers/{hostingServerName}/{action}",
                new { controller = "HostingServerMetrics", hostingServerName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "LocationBasedHostingServers",
                "subscriptions/{subscriptionId}/providers/${Constants.BillingAdminNamespace}/locations/{locationName}/hostingservers/{hostingServerName}",
                new { controller = "HostingServers", hostingServerName = RouteParameter.Optional }
            );

            httpConfiguration.Routes.MapHttpRoute(
                "HostedDatabases",
                "subscriptions/{subscriptionId}/providers/${Constants.BillingAdminNamespace}/databases",
                new { controller = "HostedDatabases" }
            );
        }
    }
}
