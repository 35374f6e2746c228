using SelbeLix.Csp.Common.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// The CSP offer list (the billing API's AdminCsp/ListCspOffers), as the Azure Stack billing
    /// resource provider lists it for the admin.
    /// </summary>
    public partial class SelbeLixBillingAdminClient
    {
        public async Task<List<CspOfferOut>> GetCspOffers()
        {
            var uri = CreateRequestUri(RegisteredPath + "/AdminCsp/ListCspOffers", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CspOfferOut>>();
        }
    }
}
