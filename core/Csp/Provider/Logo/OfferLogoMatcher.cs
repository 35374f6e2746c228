/*
 * Returns the configured logo when an offer's lowercased name contains any of its keywords, and an
 * empty string otherwise.
 */
using System.Collections.Generic;
using Microsoft.Store.PartnerCenter.Models.Offers;

namespace SelbeLix.Csp.Provider.Logo
{
    internal class OfferLogoMatcher : IOfferLogoMatcher
    {
        private readonly string logo;
        private readonly IReadOnlyList<string> keywords;

        public OfferLogoMatcher(IEnumerable<string> keywords, string logo)
        {
            this.logo = logo;
            // The keywords are copied, so later changes to the caller's sequence do not alter
            // matching. Passing null keywords throws.
            this.keywords = new List<string>(keywords);
        }

        public string Match(Offer offer)
        {
            // Only the name is lowercased, so keywords must already be lowercase to match. For
            // example, "Office 365" becomes "office 365", which matches "office" but not "Office".
            string offerName = offer.Name?.ToLower();
            if (!string.IsNullOrWhiteSpace(offerName))
            {
                foreach (string keyword in keywords)
                {
                    if (offerName.Contains(keyword))
                    {
                        return logo;
                    }
                }
            }
            // An empty string means no match, and it is also returned for a null or blank name.
            return string.Empty;
        }
    }
}
