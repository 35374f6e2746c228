/*
 * GetOfferLogoUriAsync runs the static matcher list over an offer through MatchByName. Only when
 * an add-on with a non-empty prerequisite list matches nothing does it look up a parent offer,
 * either in the list the caller passes or in the provider's offers for the configured market.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Store.PartnerCenter.Models.Offers;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Csp.Provider.Logo
{
    /// <summary>
    /// Picks the logo image of an offer by keywords in its name. An add-on whose own name matches
    /// nothing takes the logo of its prerequisite offer; unmatched offers get the Microsoft logo.
    /// </summary>
    internal class CspOffersLogoIndexer
    {
        /// <summary>
        /// Order matters: MatchByName keeps the first non-empty result in array order, so an offer
        /// matched by both the Exchange and Office entries gets exchange-logo.png.
        /// </summary>
        private static readonly IOfferLogoMatcher[] Matchers =
        {
            new OfferLogoMatcher(new[] { "exchange" }, "exchange-logo.png"),
            new OfferLogoMatcher(new[] { "sharepoint", "onedrive" }, "sharepoint-logo.png"),
            new OfferLogoMatcher(new[] { "skype", "teams" }, "skype-logo.png"),
            new OfferLogoMatcher(new[] { "dynamics" }, "dynamics-logo.png"),
            new OfferLogoMatcher(new[] { "project" }, "project-logo.png"),
            new OfferLogoMatcher(new[] { "visio" }, "visio-logo.png"),
            new OfferLogoMatcher(new[] { "azure", "intune", "enterprise mobility" }, "azure-logo.png"),
            new OfferLogoMatcher(new[] { "office", "microsoft 365" }, "office-logo.png"),
        };

        private readonly CspSettings cspSettings;

        public CspOffersLogoIndexer(CspSettings cspSettings)
        {
            this.cspSettings = cspSettings;
        }

        public async Task<string> GetOfferLogoUriAsync(Offer offer, ICspServiceProvider cspProvider, List<Offer> offersList = null)
        {
            string logo = MatchByName(offer);
            // Any one of these ends the lookup: a name match, an offer that is not an add-on, or
            // an add-on whose prerequisite list is null or empty.
            if (!string.IsNullOrEmpty(logo) || !offer.IsAddOn || offer.PrerequisiteOffers == null || !offer.PrerequisiteOffers.Any())
            {
                return string.IsNullOrEmpty(logo) ? new DefaultLogoMatcher().Match(offer) : logo;
            }

            // Passing offersList skips the provider call, which helps callers that resolve many
            // offers; a null list from the provider leaves parent null.
            var offers = offersList ?? await cspProvider.GetOffers(cspSettings.Market);
            // With several prerequisites, the parent is the first offer in the list's own order
            // whose Id appears among them, not the first id in PrerequisiteOffers.
            var parent = offers?.FirstOrDefault(o => offer.PrerequisiteOffers.Contains(o.Id));
            logo = parent != null ? MatchByName(parent) : string.Empty;
            // The default logo is chosen from the add-on itself, not from its parent.
            return string.IsNullOrEmpty(logo) ? new DefaultLogoMatcher().Match(offer) : logo;
        }

        private static string MatchByName(Offer offer)
        {
            // Returns null when no matcher gives a non-empty name; the callers treat null and an
            // empty string the same.
            return Matchers.Select(m => m.Match(offer)).FirstOrDefault(l => !string.IsNullOrEmpty(l));
        }
    }
}
