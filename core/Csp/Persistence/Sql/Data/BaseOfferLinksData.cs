using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.BaseOfferLinks. Each row is one URI and method pair attached to a BaseOffer
    /// through OfferId.
    /// </summary>
    [Table("BaseOfferLinks", Schema = "Csp")]
    public class BaseOfferLinksData
        {
        /// <summary>
        /// Every date starts at the SQL datetime minimum, because the default DateTime is outside
        /// the range of a SQL datetime column.
        /// </summary>
        public BaseOfferLinksData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // Keeps UpdatedTime inside the SQL datetime range until a real update time is
            // assigned.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// CreatedTime is stamped with the current UTC time. The other dates keep the SQL minimum,
        /// which marks them as "not yet".
        /// </summary>
        public BaseOfferLinksData(string offerId, string uri, string method)
            {
            OfferId = offerId;
            Uri = uri;
            Method = method;
            // UtcNow is used so that this value matches the UTC times described on the date
            // properties.
            CreatedTime = DateTime.UtcNow;
            //Fix for common Entity Framework exception
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for BaseOfferLinks.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foriegn key hash of CspBaseOffer ContractsData OfferId associated with CspBaseOfferLinks.
        /// </summary>
        public string OfferId { get; set; }

        /// <summary>
        /// State of BaseOfferLinks.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// State of BaseOfferLinks.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// UTC date and time when this offer link was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this offer link was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the offer link is deleted or not.
        /// True indicates this offer link is no longer available, for whatever reason.
        /// False indicates this offer link is active and not deleted.
        /// Note that if a publisher that an offer is available again,
        /// the database will be updated by removing links that are no longer available,
        /// adding/restoring only those links that are still available.
        /// Therefore, if a link is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this offer link was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// Not serialised, so JSON output does not cycle between a link and its offer. OfferId must
        /// match an existing BaseOffer key.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("OfferId")]
        public virtual BaseOfferData BaseOffer { get; set; }
        #endregion
        }
    }
