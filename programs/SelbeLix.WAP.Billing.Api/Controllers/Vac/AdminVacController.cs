/*
 * Declares no actions of its own and only calls the base constructor, so everything it offers
 * comes from BillingCommonApiController.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Security.Claims;
namespace SelbeLix.WAP.Billing.Api.Controllers.Vac
{
    public class AdminVacController : BillingCommonApiController
    {
        public AdminVacController()
            : base()
        {
        }
    }
}
