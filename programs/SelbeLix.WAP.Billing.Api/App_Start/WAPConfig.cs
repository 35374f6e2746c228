/*
 * Maps the fixed paths for notifications, pricing, usage and the billing adapter to their
 * controllers, outside the admin/ and tenant prefixes. Subscription and add-on notifications can
 * be reached both under notifications/ and at the root, and each pair fixes the same controller
 * and action.
 */
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.App_Start
{
    internal class WAPConfig
    {
        internal static void AddWAPRoutes(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "SubscriptionNotifications",
                routeTemplate: "notifications/subscriptions",
                defaults: new { controller = "Notifications", action = "subscriptions" }
            );

            config.Routes.MapHttpRoute(
                name: "SubscriptionAddOnsNotifications",
                routeTemplate: "notifications/subscriptionaddons",
                defaults: new { controller = "Notifications", action = "subscriptionaddons" }
            );

            // The root forms have a single segment, so they never collide with the tenant routes
            // that start subscriptions/{subscriptionId}/.
            config.Routes.MapHttpRoute(
                name: "RootSubscriptionNotifications",
                routeTemplate: "subscriptions",
                defaults: new { controller = "Notifications", action = "subscriptions" }
            );

            config.Routes.MapHttpRoute(
                name: "RootSubscriptionAddOnsNotifications",
                routeTemplate: "subscriptionaddons",
                defaults: new { controller = "Notifications", action = "subscriptionaddons" }
            );

            // These reuse PlanAddOnPricingController, which is also reached through
            // admin/PlanAddOnPricing/{action}, with the action fixed by the path.
            config.Routes.MapHttpRoute(
                name: "PlanPrice",
                routeTemplate: "notifications/PlanPrice",
                defaults: new { controller = "PlanAddOnPricing", action = "PlanPrice" }
            );

            config.Routes.MapHttpRoute(
                name: "AddOnPrice",
                routeTemplate: "notifications/AddOnPrice",
                defaults: new { controller = "PlanAddOnPricing", action = "AddOnPrice" }
            );

            // With no action segment and no action default, the Usage action is chosen by HTTP
            // verb.
            config.Routes.MapHttpRoute(
                 name: "Usage",
                 routeTemplate: "usage",
                 defaults: new { controller = "Usage" }
            );

            config.Routes.MapHttpRoute(
                name: "BillingAdapter",
                routeTemplate: "BillingAdapter/{action}",
                defaults: new { controller = "BillingAdapter" }
            );
        }
    }
}
