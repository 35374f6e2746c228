/*
 * Adds the routes for the AdminCsp and TenantCsp controllers, split into an admin method and a
 * tenant method so each portal's setup can call only its own.
 */
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.App_Start
{
    internal class CspConfig
    {
        internal static void AddAdminPortalRoutes(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "AdminCsp",
                routeTemplate: "admin/AdminCsp/{action}",
                defaults: new { controller = "AdminCsp" }
            );
        }
        internal static void AddTenantPortalRoutes(HttpConfiguration config)
        {
            // {subscriptionId} has no default, so the URL must name a subscription before the
            // TenantCsp segment.
            config.Routes.MapHttpRoute(
                name: "TenantCsp",
                routeTemplate: "subscriptions/{subscriptionId}/TenantCsp/{action}",
                defaults: new { controller = "TenantCsp" }
            );
        }
    }
}
