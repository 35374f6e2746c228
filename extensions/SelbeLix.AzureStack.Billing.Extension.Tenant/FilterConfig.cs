/*
 * Registers HandleErrorAttribute globally, so exceptions from MVC actions render the Error view
 * when custom errors are enabled.
 */
using System.Web;
using System.Web.Mvc;
using Microsoft.Portal.Framework;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public static class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
