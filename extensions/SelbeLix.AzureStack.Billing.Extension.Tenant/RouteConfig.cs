/*
 * Sets up MVC routing: requests for .axd handlers bypass routing, and every other path maps to
 * controller/action/id, with Home and Index as defaults and an optional id, so a request for /
 * reaches HomeController's Index action.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Portal.Framework;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                "Default",                                              // Route name
                "{controller}/{action}/{id}",                           // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional }  // Parameter defaults
            );
        }
    }
}
