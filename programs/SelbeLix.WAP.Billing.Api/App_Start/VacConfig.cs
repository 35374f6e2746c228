/*
 * Adds the single admin route admin/AdminVac/{action}, which needs the action segment and sends
 * requests to AdminVacController.
 */
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.App_Start
{
    internal class VacConfig
    {
        internal static void AddAdminPortalRoutes(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "AdminVac",
                routeTemplate: "admin/AdminVac/{action}",
                defaults: new { controller = "AdminVac" }
            );
        }
    }
}
