using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.PrerequisiteOffer. Each row records one prerequisite offer value for the OfferId
    /// offer.
    /// </summary>
    [Table("PrerequisiteOffer", Schema = "Csp")]
    public class PreRequisiteOfferData
        {
        /// <summary>
        /// Dates start at the SQL datetime minimum because the .NET default DateTime cannot be
        /// stored in a SQL datetime column.
        /// </summary>
        public PreRequisiteOfferData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime is floored like the other dates.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// The prerequisite is kept as a raw string in PrerequisiteOffers and is not checked
        /// against BaseOffer. CreatedTime stays at the SQL minimum here.
        /// </summary>
        public PreRequisiteOfferData(string offerId, string prerequisite)
            {
            OfferId = offerId;
            PrerequisiteOffers = prerequisite;
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for prerequisite plan data.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foriegn key hash of CspBaseOffer AvailabilityDatas OfferId the prerequisite is associated with.
        /// </summary>
        public string OfferId { get; set; }

        /// <summary>
        /// State of PrerequisitePlan data.
        /// </summary>
        public string PrerequisiteOffers { get; set; }

        /// <summary>
        /// UTC date and time when this PrerequisitePlan was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this PrerequisitePlan was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the PrerequisitePlan is deleted or not.
        /// True indicates this PrerequisitePlan is no longer available, for whatever reason.
        /// False indicates this PrerequisitePlan is active and not deleted.
        /// Note that if a publisher that a PrerequisitePlan is available again,
        /// the database will be updated by removing  that is no longer available,
        /// Therefore, if a PrerequisitePlan is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this PrerequisitePlan was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// Not serialised, which avoids loops from prerequisite to offer and back.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("OfferId")] 
        public virtual BaseOfferData BaseOffer { get; set; }
        #endregion
        }
    }
