using System.Web;
using System.Web.Mvc;

namespace SelbeLix.WAP.Billing.Api
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Applies only to MVC controllers; Web API errors go through SelbeLixExceptionHandler.
            filters.Add(new HandleErrorAttribute());
        }
    }
}
