using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.Csp.Persistence.Sql.Data
{
    /// <summary>
    /// Maps to Csp.Partners. PartnerId is the identity key that PartnerConfigurationData.PartnerId
    /// points to.
    /// </summary>
    [Table("Partners", Schema = "Csp")]
    public class PartnerData
        {
        /// <summary>
        /// Primary Key for the database entry of the partner
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PartnerId { get; set; }

        /// <summary>
        /// Name of the partner.
        /// </summary>
        [MaxLength(128)]
        public string Name { get; set; }

        /// <summary>
        /// Microsoft partner identification id.
        /// </summary>
        [MaxLength(20)]
        public string MpnId { get; set; }

        /// <summary>
        /// The principal side of the PartnerConfiguration foreign key. It is virtual so Entity
        /// Framework can load it lazily.
        /// </summary>
        public virtual List<PartnerConfigurationData> PartnerConfigurations { get; set; }
        }
}
