/*
 * Registers HandleErrorAttribute globally, so unhandled MVC action exceptions can render the Error
 * view.
 */
using System.Web;
using System.Web.Mvc;

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    public class MvcFilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
