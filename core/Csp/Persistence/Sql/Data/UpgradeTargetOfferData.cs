using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.UpgradeTargetOffer. Each row names one offer that the OfferId offer can be
    /// upgraded to.
    /// </summary>
    [Table("UpgradeTargetOffer", Schema = "Csp")]
    public class UpgradeTargetOfferData
        {
        /// <summary>
        /// Dates are set to the SQL datetime minimum so that Entity Framework can save rows without
        /// a range error.
        /// </summary>
        public UpgradeTargetOfferData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime uses the same SQL minimum so it stays within the column range.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// Stores the upgrade target as a plain string. Only OfferId is a foreign key; the target
        /// is not. CreatedTime is left at the SQL minimum rather than the current time.
        /// </summary>
        public UpgradeTargetOfferData(string offerId, string upgradeOffer)
            {
            OfferId = offerId;
            UpgradeTargetOffer = upgradeOffer;
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for UpgradeOffer.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// foriegn key hash of CspBaseOffer AvailibilityData OfferId the upgrade is associated with.
        /// </summary>

        public string OfferId { get; set; }

        /// <summary>
        /// State of UpgradeOffer data
        /// </summary>
        public string UpgradeTargetOffer { get; set; }

        /// <summary>
        /// UTC date and time when this UpgradeTargetOffer was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this UpgradeTargetOffer was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the UpgradeTargetOffer is deleted or not.
        /// True indicates this UpgradeTargetOffer is no longer available, for whatever reason.
        /// False indicates this UpgradeTargetOffer is active and not deleted.
        /// Note that if a publisher that a UpgradeTargetOffer is available again,
        /// the database will be updated by removing  that is no longer available,
        /// Therefore, if a UpgradeTargetOffer is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this UpgradeTargetOffer was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// Ignored in JSON so that serialising this row does not pull in the whole offer.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("OfferId")] 
        public virtual BaseOfferData BaseOffer { get; set; }
        #endregion
        }
    }
