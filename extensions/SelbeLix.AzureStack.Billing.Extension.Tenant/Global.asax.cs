/*
 * Runs the extension's startup: after the base handler, it registers MVC areas, the Web API
 * configuration, global filters and routes, then adds the event-log exception logger.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Portal.Framework.ExtensionCore;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public class BillingExtensionMvcApplication : ExtensionApplicationBase
    {
        protected override void ApplicationStartHandler()
        {
            base.ApplicationStartHandler();
            AreaRegistration.RegisterAllAreas();
            System.Web.Http.GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            // Add keeps any exception loggers that are already registered rather than replacing
            // them.
            System.Web.Http.GlobalConfiguration.Configuration.Services.Add(typeof(System.Web.Http.ExceptionHandling.IExceptionLogger), new BillingExtensionExceptionLogger());
        }
    }
}
