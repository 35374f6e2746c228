/*
 * Adds no MVC routes and only keeps routing from handling .axd handler requests.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    public class MvcRouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
        }
    }
}
