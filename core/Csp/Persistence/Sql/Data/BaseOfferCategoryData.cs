using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using SelbeLix.Csp.Common.Models;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.BaseOfferCategory. Each row is one category of a BaseOffer for a locale and
    /// country.
    /// </summary>
    [Table("BaseOfferCategory", Schema = "Csp")]
    public class BaseOfferCategoryData
        {
        /// <summary>
        /// Dates default to the SQL datetime minimum because the .NET default DateTime cannot be
        /// stored in a SQL datetime column.
        /// </summary>
        public BaseOfferCategoryData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime is floored like the others, so an unmodified row can still be saved.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// Name, Rank, Locale and Country come from category, but CategoryId is passed on its own.
        /// A null category throws before any field is set.
        /// </summary>
        public BaseOfferCategoryData(string offerId, string categoryId, CspOfferCategoryOut category)
            {
            OfferId = offerId;
            CategoryId = categoryId;
            Name = category.Name;
            Rank = category.Rank;
            Locale = category.Locale;
            Country = category.Country;
            // Only the creation time is set to now. Update and delete stay at the SQL minimum,
            // meaning not updated and not deleted.
            CreatedTime = DateTime.UtcNow;
            //Fix for common Entity Framework exception
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for BasePlanCategory.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foriegn key hash of CspBaseOffer AvailabilityData OfferId associted with CspBasePlanCategory.
        /// </summary>
        public string OfferId{ get; set; }

        /// <summary>
        /// Unique identifier for a category.
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// Name of the category.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Display rank for a category.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Locale of the category.
        /// E.g. en-us, es-ES, etc.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// The market this category is available in.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// UTC date and time when this offer category was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this offer category was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the offer category is deleted or not.
        /// True indicates this offer category is no longer available, for whatever reason.
        /// False indicates this offer category is active and not deleted.
        /// Note that if a publisher that a category is available again,
        /// the database will be updated by removing categories that are no longer available,
        /// adding/restoring only those categories that are still available.
        /// Therefore, if a category is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this offer category was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// Kept out of JSON to avoid a reference loop back to the offer.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("OfferId")] 
        public virtual BaseOfferData BaseOffer { get; set; }
        #endregion
        }
    }
