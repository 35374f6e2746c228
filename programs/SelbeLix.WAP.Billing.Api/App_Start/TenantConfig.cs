/*
 * Registers the tenant portal's routes, all shaped subscriptions/{subscriptionId}/area/{action},
 * so every request names the subscription it acts on and the method to run. The literal area
 * segment picks the controller from the defaults. Neither placeholder has a default, so a URL
 * missing either one matches none of these routes.
 */
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.App_Start
{
    internal class TenantConfig
    {
        internal static void AddTenantPortalRoutes(HttpConfiguration config)
        {
            // The segment and the controller differ here: UsageOverview leads to
            // TenantOverviewController, so renaming one does not rename the other.
            config.Routes.MapHttpRoute(
                name: "TenantOverview",
                routeTemplate: "subscriptions/{subscriptionId}/UsageOverview/{action}",
                defaults: new { controller = "TenantOverview" }                
            );

            config.Routes.MapHttpRoute(
                name: "TenantInvoices",
                routeTemplate: "subscriptions/{subscriptionId}/Invoices/{action}",
                defaults: new { controller = "TenantInvoices" }
            );

            config.Routes.MapHttpRoute(
                name: "TenantNotifications",
                routeTemplate: "subscriptions/{subscriptionId}/Notifications/{action}",
                defaults: new { controller = "TenantNotifications" }
            );

            // Likewise the Main segment reaches TenantController, and PricingCatalog below goes to
            // PricingCatalogController with no Tenant prefix.
            config.Routes.MapHttpRoute(
                name: "TenantMain",
                routeTemplate: "subscriptions/{subscriptionId}/Main/{action}",
                defaults: new { controller = "Tenant" }
            );

            config.Routes.MapHttpRoute(
                name: "TenantPricingCatalog",
                routeTemplate: "subscriptions/{subscriptionId}/PricingCatalog/{action}",
                defaults: new { controller = "PricingCatalog" }
            );

            config.Routes.MapHttpRoute(
                name: "TenantUserProfile",
                routeTemplate: "subscriptions/{subscriptionId}/UserProfile/{action}",
                defaults: new { controller = "TenantUserProfile" }
            );

            config.Routes.MapHttpRoute(
                name: "TenantPayments",
                routeTemplate: "subscriptions/{subscriptionId}/Payments/{action}",
                defaults: new { controller = "TenantPayments" }
            );

            config.Routes.MapHttpRoute(
                name: "TenantUserCredits",
                routeTemplate: "subscriptions/{subscriptionId}/UserCredits/{action}",
                defaults: new { controller = "TenantUserCredits" }
            );
        }
    }
}
