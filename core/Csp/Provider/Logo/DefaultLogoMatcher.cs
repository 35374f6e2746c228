/*
 * A logo matcher that returns one fixed image file name for any offer, whatever the offer
 * contains.
 */
using Microsoft.Store.PartnerCenter.Models.Offers;

namespace SelbeLix.Csp.Provider.Logo
{
    internal class DefaultLogoMatcher : IOfferLogoMatcher
    {
        public string Match(Offer offer)
        {
            return "microsoft-logo.png";
        }
    }
}
