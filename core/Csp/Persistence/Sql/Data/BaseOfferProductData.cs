using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using SelbeLix.Csp.Common.Models;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
    {
    /// <summary>
    /// Maps to Csp.BaseOfferProduct. Each row is one product under a BaseOffer, joined by the
    /// OfferId string key.
    /// </summary>
    [Table("BaseOfferProduct", Schema = "Csp")]
    public class BaseOfferProductData
        {

        /// <summary>
        /// Parameterless constructor for Entity Framework. Dates are floored at the SQL datetime
        /// minimum so that inserts do not fail with an out-of-range error.
        /// </summary>
        public BaseOfferProductData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime stays at the SQL minimum until a real update happens, so that value
            // means "never updated".
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// Copies only Name and Unit from baseProduct. The product id is passed separately as id,
        /// so it can differ from anything held on baseProduct. A null baseProduct throws before any
        /// field is set.
        /// </summary>
        public BaseOfferProductData(string offerId, string id, CspProductOut baseProduct)
            {
            OfferId = offerId;
            ProductId = id;
            Name = baseProduct.Name;
            Unit = baseProduct.Unit;
            // Creation is stamped in UTC here; the update and delete times are left at the SQL
            // minimum.
            CreatedTime = DateTime.UtcNow;
            //Fix for common Entity Framework exception
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for ProductsData.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foriegn key hash of BaseOfferData OfferId corresponding to BasePlanProduct.
        /// </summary>
        public string OfferId { get; set; }

        /// <summary>
        /// unique Id of the product associated with BasePlan.
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Name of the ProductsData.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Unit of the product.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// UTC date and time when this offer product was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this offer product was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the offer product is deleted or not.
        /// True indicates this offer product is no longer available, for whatever reason.
        /// False indicates this offer product is active and not deleted.
        /// Note that if a publisher that a product is available again,
        /// the database will be updated by removing products that are no longer available,
        /// adding/restoring only those products that are still available.
        /// Therefore, if a products is restored it will be assigned a new ID and a new UpdatedTime.
        /// Similarly, it is a good idea to just ignore records that are marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this offer product was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// JsonIgnore stops serialisation from walking back into the offer and its other children.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("OfferId")] 
        public virtual BaseOfferData BaseOffer { get; set; }
        #endregion
        }
    }
