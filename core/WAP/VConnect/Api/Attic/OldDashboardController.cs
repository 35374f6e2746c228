/*
 * Declares an empty class with only a parameterless constructor; it holds no state and, because it
 * does not derive from a Web API controller type, it serves no requests.
 */
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.PlatformImplementations;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Entities;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Attic
{
    public class OldDashboardController
    {
        public OldDashboardController()
        {
        }
    }
}
