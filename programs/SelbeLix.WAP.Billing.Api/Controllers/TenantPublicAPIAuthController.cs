using SelbeLix.WAP.Billing.Api.Global;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// Tenant API Authorization
    /// </summary>
    public class TenantPublicAPIAuthController : BillingCommonApiController
    {
    }

}
