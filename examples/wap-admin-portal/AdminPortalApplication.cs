using System.Configuration;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using SelbeLix.Examples;

namespace SelbeLix.Examples.WapAdminPortal
{
    /// <summary>
    /// What the WAP admin portal does for its extensions, and no more: routes /{extension controller}/{action}
    /// (e.g. /SelbeLixBillingAdmin/ListPricingProfile) to the extensions' controllers in bin/, and signs every
    /// request in as the portal's admin (Web.config "Portal.AdminName", with the bearer token "Portal.AdminToken"
    /// that the extensions pass on to the admin API).
    /// </summary>
    public class AdminPortalApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Extensions", "{controller}/{action}");
            // The extension's views (Views/SelbeLixBillingAdmin/...), rendered after the action's awaits.
            HostingEnvironment.RegisterVirtualPathProvider(new ApplicationFiles());
        }

        protected void Application_PreRequestHandlerExecute() => SynchronizationContext.SetSynchronizationContext(new RequestSynchronizationContext(Context));

        protected void Application_EndRequest() => SynchronizationContext.SetSynchronizationContext(null);

        protected void Application_PostAuthenticateRequest()
        {
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, ConfigurationManager.AppSettings["Portal.AdminName"]) }, "Portal")
            {
                BootstrapContext = ConfigurationManager.AppSettings["Portal.AdminToken"]
            };
            Context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
        }
    }
}
