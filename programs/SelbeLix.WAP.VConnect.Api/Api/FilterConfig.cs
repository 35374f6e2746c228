/*
 * Registers MVC's HandleErrorAttribute as a global filter, which applies to MVC controllers, not
 * to Web API actions.
 */
using System.Web;
using System.Web.Mvc;

namespace SelbeLix.Api
{
    public class FilterConfig
    {
        public FilterConfig()
        {
        }

        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
