namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using SelbeLix.WAP.Billing.Common;
    using System.Linq;

    /// <summary>
    /// Pricing Data for a Metered Resource in a Pricing Profile
    /// </summary>
    [Table("MeteredResourcePricing")]
    public partial class MeteredResourcePricingData :
        IMeteredResourcePricingData
    {
        /// <summary>
        /// Default Region
        /// </summary>
        public const string DefaultRegion = "default";

        /// <summary>
        /// Gets or sets the unique identifier
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the pricing profile identifier.
        /// </summary>
        public int? PricingProfileId { get; set; }

        /// <summary>
        /// Gets or sets the name of the provider of the meteereds resouce
        /// </summary>
        [MaxLength(128)]
        public string ProviderName { get; set; }

        /// <summary>
        /// Gets or sets the type of the service.
        /// </summary>
        [MaxLength(128)]
        public string ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the name of the metered resource.
        /// </summary>
        [MaxLength(128)]
        public string MeteredResourceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        [MaxLength(500)]
        public string MeteredResourceDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the monthly unit price of the metered resource.
        /// </summary>
        /// <value>
        /// The monthly unit price.
        /// </value>
        public decimal MonthlyUnitPrice { get; set; }

        /// <summary>
        /// Gets or sets the minimum monthly fee.
        /// </summary>
        /// <value>
        /// The minimum monthly fee.
        /// </value>
        public decimal MinimumMonthlyFee { get; set; }

        /// <summary>
        /// Gets or sets the unit displayname.
        /// </summary>
        /// <value>
        /// The unit displayname.
        /// </value>
        [MaxLength(500)]
        public string UnitDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the unit multiplier.
        /// </summary>
        /// <value>
        /// The unit multiplier.
        /// </value>
        public double UnitMultiplier { get; set; }

        /// <summary>
        /// Gets or sets the unit multiplier formula.
        /// </summary>
        /// <value>
        /// The unit multiplier formula.
        /// </value>
        public string UnitMultiplierFormula { get; set; }

        /// <summary>
        /// Gets or sets the custom formula.
        /// </summary>
        /// <value>
        /// The custom formula.
        /// </value>
        public string CustomFormula { get; set; }

        /// <summary>
        /// The unit multiplier formula parsed.
        /// </summary>
        [NotMapped]
        public UnitMultiplierFormulaParsed UnitMultiplierFormulaParsed { get; set; }

        /// <summary>
        /// The custom formula parsed.
        /// </summary>
        [NotMapped]
        public object CustomFormulaParsed { get; set; }

        /// <summary>
        /// Gets or sets the monthly unit credits.
        /// </summary>
        /// <value>
        /// The monthly unit credits.
        /// </value>
        public double MonthlyUnitCredits { get; set; }

        /// <summary>
        /// Gets or sets the promo unit credits.
        /// </summary>
        /// <value>
        /// The promo unit credits.
        /// </value>
        public double PromoUnitCredits { get; set; }

        /// <summary>
        /// Gets or sets the promo period.
        /// </summary>
        /// <value>
        /// The promo period.
        /// </value>
        public double PromoPeriod { get; set; }

        /// <summary>
        /// Gets or sets the filter properties.
        /// </summary>
        /// <value>
        /// The filter properties.
        /// </value>
        public IDictionary<string, string> FilterProperties { get; set; }

        /// <summary>
        /// Gets or sets the filter properties json.
        /// </summary>
        /// <value>
        /// The filter properties json.
        /// </value>
        [MaxLength(4000)]
        public string FilterPropertiesJson
        {
            // The database column holds this JSON text, so the getter is read when the entity is
            // saved and rebuilds the JSON from the dictionary each time.
            get
            {
                // A null dictionary is stored as a NULL column, not as the JSON text "null", so
                // reading it back leaves the property null.
                if (this.FilterProperties == null)
                {
                    return null;
                }

                return MeteredResourcePricingData.GetFilterPropertiesJson(
                    this.FilterProperties);
            }

            // Entity Framework calls this setter when the row is loaded, so the dictionary is
            // replaced by a fresh Dictionary built from the stored text.
            set
            {
                if (value == null)
                {
                    this.FilterProperties = null;
                }
                else
                {
                    // Values must be JSON strings; a non-string value or malformed text makes
                    // Json.NET throw here, during materialization of the row.
                    this.FilterProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                        value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the conditions expression.
        /// </summary>
        public string ConditionsExpression { get; set; }

        /// <summary>
        /// Gets the filter properties json.
        /// </summary>
        /// <param name="filterProperties">The filter properties.</param>
        /// <returns>Filter properties converted into json string.</returns>
        public static string GetFilterPropertiesJson(
            IDictionary<string, string> filterProperties)
        {
            // Json.NET writes a null dictionary as the text "null".
            return JsonConvert.SerializeObject(filterProperties);
        }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        [MaxLength(128)]
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets the tier discount.
        /// </summary>
        /// <value>
        /// The tier discount.
        /// </value>
        [NotMapped]
        public TierDiscount TierDiscount { get; set; }

        /// <summary>
        /// Gets or sets the tier discount json.
        /// </summary>
        /// <value>
        /// The tier discount json.
        /// </value>
        [MaxLength(4000)]
        public string TierDiscountJson
        {
            // Tier starts are held in memory as percentages above the baseline but stored as
            // absolute unit values, so this getter and the setter convert in opposite directions.
            get
            {
                if (this.TierDiscount != null)
                {
                    return GetTierDiscountJson(this.TierDiscount);
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    this.TierDiscount = null;
                }
                else
                {
                    // The stored JSON carries absolute starts; GetTierDiscount turns them back
                    // into percentages above the baseline.
                    this.TierDiscount = GetTierDiscount(value);
                }
            }
        }

        /// <summary>
        /// Gets the tier discount json.
        /// </summary>
        /// <param name="tierDiscount">The tier discount.</param>
        /// <returns>Tier Discount converted into json string</returns>
        public static string GetTierDiscountJson(TierDiscount tierDiscount)
        {
            // The stored form is always marked as unit based, whatever the in-memory flag says.
            var tierDiscountConverted = new TierDiscount
            {
                IsTierBasedOnUnits = true,
                BaseLine = tierDiscount.BaseLine
            };
            var baseLine = tierDiscount.BaseLine;
            // Rates are written in ascending order of Start, so the stored list is sorted even
            // when the in-memory list is not.
            foreach (
                var tierDiscountRate in
                    tierDiscount.TierDiscountRate.OrderBy(
                        s => s.Start).ToList())
            {
                // Turns a percentage into an absolute unit value, assuming GetPercentage returns
                // that percent of the baseline. Example: baseline 1000 and start 20 give 1000 +
                // 200 = 1200.
                var startConverted = baseLine +
                                           baseLine.GetPercentage(
                                               tierDiscountRate.Start);
                tierDiscountConverted.TierDiscountRate.Add(
                    new TierDiscountRate
                    {
                        Start = startConverted,
                        DiscountPercent = tierDiscountRate.DiscountPercent
                    });
                
            }
            // Only the baseline, the unit flag and the converted rates are copied into the stored
            // JSON.
            return JsonConvert.SerializeObject(tierDiscountConverted);
        }

        /// <summary>
        /// Gets the tier discount.
        /// </summary>
        /// <param name="tierDiscountJsonString">The tier discount json string.</param>
        /// <returns>Tier discount created from json string.</returns>
        public static TierDiscount GetTierDiscount(string tierDiscountJsonString)
        {
            // Throws on malformed JSON. The JSON text "null" yields null, which makes the next
            // line throw.
            var tierDiscount = JsonConvert.DeserializeObject<TierDiscount>(tierDiscountJsonString);
            // The unit flag is copied as stored; GetTierDiscountJson always writes it as true.
            var tierDiscountConverted = new TierDiscount
            {
                IsTierBasedOnUnits = tierDiscount.IsTierBasedOnUnits,
                BaseLine = tierDiscount.BaseLine
            };
            var baseLine = tierDiscount.BaseLine;
            foreach (var tierDiscountRate in tierDiscount.TierDiscountRate)
            {
                // The inverse of GetTierDiscountJson. Example: start 1200 with baseline 1000 gives
                // (120000 - 100000) / 1000 = 20 percent. A zero baseline divides by zero.
                var startConverted = (tierDiscountRate.Start*100 - baseLine*100)/baseLine;
                tierDiscountConverted.TierDiscountRate.Add(new TierDiscountRate
                {
                    Start = startConverted,
                    DiscountPercent = tierDiscountRate.DiscountPercent
                });
            }
            return tierDiscountConverted;
        }

        /// <summary>
        /// Gets the pricing profile
        /// </summary>
        [ForeignKey("PricingProfileId")]
        [JsonIgnore]
        public virtual PricingProfileData PricingProfile { get; set; }

        /// <summary>Gets or sets the effective start date.</summary>
        public DateTime EffectiveStartDate { get; set; }

        /// <summary>Gets or sets the effective end date.</summary>
        public DateTime EffectiveEndDate { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance is collection enabled.</summary>
        public bool IsCollectionEnabled { get; set; }

        /// <summary>
        /// Gets or sets the type of the record.
        /// </summary>
        /// <value>Name of the raw usage record type.</value>
        public RawUsageRecordTypeEnum RecordType { get; set; }

        /// <summary>
        /// The record type string.
        /// </summary>
        [MaxLength(400)]
        public string RecordTypeString
        {
            // The enum name is stored as text, so renaming an enum member breaks rows already
            // stored under the old name.
            get
            {
                return RecordType.ToString();
            }
            set
            {
                RawUsageRecordTypeEnum rawUsageRecordType;
                // Text that does not parse, including null, leaves RecordType at its previous
                // value instead of throwing.
                if (Enum.TryParse(value, out rawUsageRecordType))
                {
                    RecordType = rawUsageRecordType;
                }
            }
        }

        /// <summary>Initializes a new instance of the <see cref="MeteredResourcePricingData"/> class.</summary>
        public MeteredResourcePricingData()
        {
            // A multiplier of 1 leaves usage units unscaled unless a caller sets another value.
            UnitMultiplier = 1;
            // SqlDateTime bounds are used because a SQL datetime column cannot hold
            // DateTime.MinValue, and saving an unset DateTime would fail.
            EffectiveStartDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            Region = DefaultRegion;
            // Starts with an empty dictionary, so a new entity stores "{}" rather than NULL.
            FilterProperties = new Dictionary<string, string>();
            // Starts with an empty TierDiscount, so a new entity stores tier JSON rather than
            // NULL. The getter dereferences its TierDiscountRate list.
            TierDiscount = new TierDiscount();
        }

        /// <summary>Initializes a new instance of the <see cref="MeteredResourcePricingData"/> class.</summary>
        /// <param name="pricingData">The pricing data.</param>
        public MeteredResourcePricingData(IMeteredResourcePricingData pricingData)
        {
            // Skips the defaults set by the parameterless constructor, so every value, including
            // dates and region, comes from the mapped source.
            DataMapper.Map(pricingData, this);
        }
    }
}
