/*
 * Sets up global Web API error handling and registers all API routes. Routes are matched in the
 * order they are added, so the routes from the WAP, admin, tenant, CSP and VAC config classes are
 * tried before the three routes mapped here.
 */
using System.Net.Http;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Api.App_Start;

namespace SelbeLix.WAP.Billing.Api
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            GlobalConfiguration.Configuration.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Default;
            // Added globally, so unhandled exceptions from every API action pass through
            // SelbeLixExceptionHandler.
            GlobalConfiguration.Configuration.Filters.Add(new SelbeLixExceptionHandler());

            WAPConfig.AddWAPRoutes(config);
            AdminConfig.AddAdminPortalRoutes(config);
            TenantConfig.AddTenantPortalRoutes(config);
            CspConfig.AddAdminPortalRoutes(config);
            CspConfig.AddTenantPortalRoutes(config);
            VacConfig.AddAdminPortalRoutes(config);

            // Because action defaults to Ping, a request to "HostProvisioning/OrgSetup" with no
            // action segment runs Ping.
            config.Routes.MapHttpRoute(
              name: "HostProvisioning",
              routeTemplate: "HostProvisioning/OrgSetup/{action}",
              defaults: new { controller = "OrgSetup", action = "Ping" });

            // This route and the next give no default action, so the action segment must be
            // present in the URL.
            config.Routes.MapHttpRoute(
               name: "AzurePackAccountsApi",
               routeTemplate: "api/accounts/azurepack/{action}",
               defaults: new { controller = "AzurePackAccountsApi" });

            config.Routes.MapHttpRoute(
               name: "CreditsApi",
               routeTemplate: "api/credits/azurepack/{action}",
               defaults: new { controller = "CreditsApi" });
        }
    }
}
