/*
 * Contract for choosing a logo string for a given Partner Center offer.
 */
using Microsoft.Store.PartnerCenter.Models.Offers;

namespace SelbeLix.Csp.Provider.Logo
{
    internal interface IOfferLogoMatcher
    {
        string Match(Offer offer);
    }
}
