using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Persistence.Sql.Data
{
    /// <summary>
    /// Maps to Csp.BaseOfferLinkHeader. Each row is one key/value header that belongs to a single
    /// BaseOfferLinks row through LinkId.
    /// </summary>
    [Table("BaseOfferLinkHeader", Schema = "Csp")]
    public class BaseOfferLinkHeaderData
        {
        /// <summary>
        /// Used by Entity Framework when it materialises rows. The date fields are set to the SQL
        /// datetime minimum because a default DateTime (year 1) is outside the range of a SQL
        /// datetime column and fails on save.
        /// </summary>
        public BaseOfferLinkHeaderData()
            {
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // UpdatedTime needs the same floor as the other dates, or saving a row that was never
            // updated would fail.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }

        /// <summary>
        /// LinkId must be the Id of an existing BaseOfferLinks row, or the foreign key fails on
        /// save. CreatedTime also stays at the SQL minimum here; unlike the other record types, it
        /// is not stamped with the current time.
        /// </summary>
        public BaseOfferLinkHeaderData(int id, string key, string value)
            {
            LinkId = id;
            Key = key;
            Value = value;
            //Fix for common Entity Framework exception
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            //Fix for common Entity Framework exception
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        #region Entity Framework Properties
        /// <summary>
        /// Unique Identifier for LinkHeader.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foriegn key hash indentifying associated CspBaseOfferLinkHeader this product header is linked to.
        /// </summary>
        public int LinkId { get; set; }

        /// <summary>
        /// LinkHeader Key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// LinkHeader Value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// UTC date and time when this product header was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// UTC date and time when this product header was last updated.
        /// </summary>
        public System.DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Whether the product header is deleted or not.
        /// True indicates this product header is no longer available, for whatever reason.
        /// False indicates this product header is active and not deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// UTC date and time when this product header was deleted and is no longer available.
        /// </summary>
        public System.DateTime DeletedTime { get; set; }

        /// <summary>
        /// Excluded from JSON so that serialising a header does not follow the link back into its
        /// offer graph.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("LinkId")] 
        public virtual BaseOfferLinksData BaseOfferLinks { get; set; }
        #endregion
        }
    }
