using System.Configuration;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SelbeLix.Examples;

namespace SelbeLix.Examples.WapTenantPortal
{
    /// <summary>
    /// What the WAP tenant portal does for its extensions, and no more: routes /{extension controller}/{action}
    /// (e.g. /SelbeLixBillingTenantSettings/IsUsageAndBillingEnabledForCoAdmins) to the extensions' controllers in bin/,
    /// and signs every request in as the portal's tenant (Web.config "Portal.TenantName", its upn claim and the bearer
    /// token "Portal.TenantToken"). The tenant's subscriptions are WAP's: the WAP stand-in's store (wap-store.json).
    /// </summary>
    public class TenantPortalApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Extensions", "{controller}/{action}");
        }

        protected void Application_PreRequestHandlerExecute() => SynchronizationContext.SetSynchronizationContext(new RequestSynchronizationContext(Context));

        protected void Application_EndRequest() => SynchronizationContext.SetSynchronizationContext(null);

        protected void Application_PostAuthenticateRequest()
        {
            var name = ConfigurationManager.AppSettings["Portal.TenantName"];
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, name), new Claim(ClaimTypes.Upn, name) }, "Portal")
            {
                BootstrapContext = ConfigurationManager.AppSettings["Portal.TenantToken"]
            };
            Context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
        }
    }
}
