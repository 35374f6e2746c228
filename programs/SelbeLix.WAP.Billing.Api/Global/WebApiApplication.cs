using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;

namespace SelbeLix.WAP.Billing.Api.Global
{
    /// <summary>
    /// The billing API's application (Global.asax): registers the Web API routes and filters, the
    /// MVC filters and the bundles, then starts the per-database background work; stops it at the end.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            WebAppLifecycleEventHandler.OnApplicationStart(HttpContext.Current);
        }

        protected void Application_End()
        {
            WebAppLifecycleEventHandler.OnApplicationEnd(HttpContext.Current);
        }
    }
}
