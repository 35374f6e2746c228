using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using SelbeLix.Csp.Common.Models;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.BaseOffer. OfferId is a caller-supplied string key, not an identity column, and
    /// the link, product, category, upgrade and prerequisite rows all reference it. Changing an
    /// OfferId therefore orphans those rows.
    /// </summary>
    [Table("BaseOffer", Schema = "Csp")]
    public class BaseOfferData
        {
        /// <summary>
        /// Parameterless constructor for Entity Framework. Dates start at the SQL datetime minimum
        /// so saves do not fail on an out-of-range default DateTime.
        /// </summary>
        public BaseOfferData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime stays at the SQL minimum until the offer is actually changed.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// Copies the display, quantity, billing and market fields from offer, but the key comes
        /// from offerId. No check is made here that MinimumQuantity is less than or equal to
        /// MaximumQuantity. A null offer throws before any field is set.
        /// </summary>
        public BaseOfferData(string offerId, CspOfferOut offer)
            {
            OfferId = offerId;
            Name = offer.Name;
            Description = offer.Description;
            MinimumQuantity = offer.MinimumQuantity;
            MaximumQuantity = offer.MaximumQuantity;
            Rank = offer.Rank;
            Uri = offer.Uri;
            Locale = offer.Locale;
            Country = offer.Country;
            IsAddOn = offer.IsAddOn;
            IsAvailableForPurchase = offer.IsAvailableForPurchase;
            Billing = offer.Billing;
            IsAutoRenewable = offer.IsAutoRenewable;
            UnitType = offer.UnitType;
            ThumbnailImageUri = offer.ThumbnailImageUri;
            // Creation is stamped in UTC; update and delete times stay at the SQL minimum as "not
            // yet".
            CreatedTime = DateTime.UtcNow;
            //Fix for common Entity Framework exception
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// User defined identification string for each offer. It is recommened to use something like {offername}-{country abbrivation}-{locale}.
        /// </summary>
        [Key]
        public string OfferId { get; set; }

        /// <summary>
        /// Name of the offer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Text that describes the offer.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The minimum number of licenses that must be ordered under the offer.
        /// </summary>
        public int MinimumQuantity { get; set; }

        /// <summary>
        /// The maximum number of licenses that can be ordered under the plan.
        /// </summary>
        public int MaximumQuantity { get; set; }

        /// <summary>
        /// Ranking of the plan, where lower numbers are higher.
        /// To select the first offer, you first sort the offers in ascending order by rank, then select the first one in the list.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// URI that retrieves the offer details.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The locale of the offer (for example, en-us).
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// The country for which the offer is available.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Whether the offer is an add-on for another offer.
        /// </summary>
        public bool IsAddOn { get; set; }

        /// <summary>
        /// A value of true indicates that the offer can be purchased directly from Microsoft (I.e. instantly).
        /// A value of false indicates that the cost center may require this offer to be approved first.
        /// </summary>
        public bool IsAvailableForPurchase { get; set; }

        /// <summary>
        /// The billing type for your plan. Values are prepay or postpay.
        /// </summary>
        public string Billing { get; set; }

        /// <summary>
        /// Whether the offer is automatically renewed and uses a “use it or lose it” model, or runs until cancelled.
        /// </summary>
        public bool IsAutoRenewable { get; set; }

        /// <summary>
        /// Unit of the offer, licensed or consumed.
        /// </summary>
        public string UnitType { get; set; }

        /// <summary>
        /// URI of the thumbnail image for the offer.
        /// </summary>
        public string ThumbnailImageUri { get; set; }

        /// <summary>
        /// UTC date and time when this offer was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this offer was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the offer is deleted or not.
        /// True indicates this offer is no longer available, for whatever reason.
        /// False indicates this offer is active and not deleted.
        /// Note that if a publisher that an offer is available again,
        /// the database will be updated by removing offers that are no longer available,
        /// adding/restoring only those offers that are still available.
        /// Therefore, if an offer is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this offer was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }
        #endregion
        }
    }
