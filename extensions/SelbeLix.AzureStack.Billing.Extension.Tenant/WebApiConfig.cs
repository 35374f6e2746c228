using System.Web.Http;
using System.Web.Http.OData.Extensions;
using Microsoft.Portal.Framework;
using System.Web.Http.Cors;
using System.Web.Http.ExceptionHandling;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Enable CORS for all origins, headers, and methods.
            var cors = new EnableCorsAttribute("*", "*", "*");
            // The wildcard origin, header and method apply to every Web API controller, not per
            // action.
            config.EnableCors(cors);

            // Add this filter to enable OData querying
            config.AddODataQueryFilter();

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Attribute routes are mapped first. This convention route handles the rest, for
            // example api/bills or api/bills/5.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
