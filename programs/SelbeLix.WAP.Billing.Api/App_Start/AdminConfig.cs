/*
 * Registers the admin portal's Web API routes on the shared HttpConfiguration, each tying a fixed
 * URL prefix under admin/ to one controller named in its defaults. Because no template contains
 * {controller}, the controller always comes from the defaults, and Web API finds the class by
 * adding the Controller suffix, so admin/ResourceCredits reaches AdminResourceCreditsController.
 * Most routes end in {action}, so the next path segment names the method to run; the few without
 * it leave Web API to pick the action by HTTP verb. The method should run once while the
 * configuration is built, because the route collection rejects a second route whose name is
 * already used.
 */
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.App_Start
{
    internal class AdminConfig
    {
        /// <summary>
        /// Routes are tried in the order they are added, and the first matching template wins. Here
        /// the templates start with different literal segments or differ in segment count, so
        /// reordering them changes no match.
        /// </summary>
        internal static void AddAdminPortalRoutes(HttpConfiguration config)
        {
            // The default action makes a bare admin/AdminBillingUsage run
            // GetUsageAggregationStatus. Routes with no action default need the action segment, or
            // they do not match at all.
            config.Routes.MapHttpRoute(
                name: "adminBillingUsage",
                routeTemplate: "admin/AdminBillingUsage/{action}",
                defaults: new { controller = "AdminBillingUsage", action = "GetUsageAggregationStatus" }
            );

            config.Routes.MapHttpRoute(
                name: "adminCustomUsageCollector",
                routeTemplate: "admin/CustomUsageCollector/{action}",
                defaults: new { controller = "CustomUsageCollector" }
            );

            config.Routes.MapHttpRoute(
                name: "adminInvoices",
                routeTemplate: "admin/Invoice/{action}",
                defaults: new { controller = "AdminInvoices" }
            );

            config.Routes.MapHttpRoute(
                name: "PlanAddOnPricing",
                routeTemplate: "admin/PlanAddOnPricing/{action}",
                defaults: new { controller = "PlanAddOnPricing" }
            );

            config.Routes.MapHttpRoute(
                name: "BasePricingProfileMapping",
                routeTemplate: "admin/BasePricingProfileMapping/{action}",
                defaults: new { controller = "BasePricingProfileMapping" }
            );


            config.Routes.MapHttpRoute(
                name: "ExclusiveSubscriptionCredits",
                routeTemplate: "admin/ExclusiveSubscriptionCredits/{action}",
                defaults: new { controller = "ExclusiveSubscriptionCredits" }
            );

            config.Routes.MapHttpRoute(
                name: "PricingProfile",
                routeTemplate: "admin/PricingProfile/{action}",
                defaults: new { controller = "PricingProfile" }
            );

            config.Routes.MapHttpRoute(
                name: "MeteredPricing",
                routeTemplate: "admin/MeteredPricing/{action}",
                defaults: new { controller = "MeteredPricing" }
            );

            config.Routes.MapHttpRoute(
                name: "adminNotifications",
                routeTemplate: "admin/Notifications/{action}",
                defaults: new { controller = "AdminNotifications" }
            );

            config.Routes.MapHttpRoute(
                name: "AdminSettings",
                routeTemplate: "admin/settings/{action}",
                defaults: new { controller = "AdminSettings" }
            );

            // With the action defaulting to Get, a bare admin/License, admin/Agent or
            // admin/Deployments runs that controller's Get action.
            config.Routes.MapHttpRoute(
                name: "AdminLicense",
                routeTemplate: "admin/License/{action}",
                defaults: new { controller = "AdminLicense", action = "Get" }
            );

            config.Routes.MapHttpRoute(
                name: "Agent",
                routeTemplate: "admin/Agent/{action}",
                defaults: new { controller = "Agent", action = "Get" }
            );

            // Both admin/quota and admin/defaultquota lead to the same Quota controller with no
            // action segment, so Web API chooses among its actions by HTTP verb alone.
            config.Routes.MapHttpRoute(
                name: "SelbeLixBillingQuota",
                routeTemplate: "admin/quota",
                defaults: new { controller = "Quota" }
            );

            config.Routes.MapHttpRoute(
                name: "SelbeLixBillingDefaultQuota",
                routeTemplate: "admin/defaultquota",
                defaults: new { controller = "Quota" }
            );

            config.Routes.MapHttpRoute(
                name: "BillingQuota",
                routeTemplate: "admin/BillingQuota/{action}",
                defaults: new { controller = "BillingQuota" }
            );

            config.Routes.MapHttpRoute(
                name: "SubscriptionMapper",
                routeTemplate: "admin/SubscriptionMapper/{action}",
                defaults: new { controller = "SubscriptionMapper" }
            );

            // These three share the Subscriptions controller. The first two select the action by
            // verb, and {id} is required in the second because it has no default. The third fixes
            // UsageSummary for a four-segment path such as admin/subscriptions/42/usagesummary.
            config.Routes.MapHttpRoute(
                name: "Subscription",
                routeTemplate: "admin/subscriptions",
                defaults: new { controller = "Subscriptions" }
            );

            config.Routes.MapHttpRoute(
                name: "SubscriptionWithId",
                routeTemplate: "admin/subscriptions/{id}",
                defaults: new { controller = "Subscriptions" }
            );

            config.Routes.MapHttpRoute(
                name: "SubscriptionUsageSummary",
                routeTemplate: "admin/subscriptions/{id}/usagesummary",
                defaults: new { controller = "Subscriptions", action = "UsageSummary" }
            );

            config.Routes.MapHttpRoute(
                name: "AdminUserCredits",
                routeTemplate: "admin/UserCredits/{action}",
                defaults: new { controller = "AdminUserCredits" }
            );

            config.Routes.MapHttpRoute(
                name: "ResourceCredits",
                routeTemplate: "admin/ResourceCredits/{action}",
                defaults: new { controller = "AdminResourceCredits" }
            );

            config.Routes.MapHttpRoute(
                name: "Deployments",
                routeTemplate: "admin/Deployments/{action}",
                defaults: new { controller = "Deployments", action = "Get" }
            );

            config.Routes.MapHttpRoute(
                name: "UserProfile",
                routeTemplate: "admin/UserProfile/{action}",
                defaults: new { controller = "AdminUserProfile" }
            );

            config.Routes.MapHttpRoute(
                name: "Payments",
                routeTemplate: "admin/Payments/{action}",
                defaults: new { controller = "AdminPayments" }
            );

            config.Routes.MapHttpRoute(
                name: "Reports",
                routeTemplate: "admin/Reports/{action}",
                defaults: new { controller = "Reports" }
            );
        }
    }
}
