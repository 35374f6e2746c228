/*
 * Join row linking a VM config to a tag under the composite key of VmConfigId and then TagId, so
 * each pair occurs only once. It exposes the tag through IVMConfigTag.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups
{
    [Table("VmConfigTags")]
    public class VmConfigTagData : IVMConfigTag
    {
        /// <summary>
        /// Foreign key
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int VmConfigId { get; set; }

        /// <summary>
        /// Navigation property
        /// </summary>
        [ForeignKey("VmConfigId")]
        public virtual SelbeLix.WAP.VConnect.Api.Data.VMConfigData VmConfig
        {
            get;
            set;
        }

        [Key]
        [Column(Order = 1)]
        public long TagId { get; set; }

        /// <summary>
        /// Navigation property
        /// </summary>
        [ForeignKey("TagId")]
        public virtual TagData Tag { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }
        public VmConfigTagData()
        {

        }

        /// <summary>
        /// Fills the keys and other fields from any IVMConfigTag through DataMapper.Map.
        /// </summary>
        public VmConfigTagData(IVMConfigTag input)
        {
            DataMapper.Map(input, this);
        }

        // Implements IVMConfigTag.GetTag
        public ITagInfo GetTag()
        {
            // Returns the Tag navigation property as it is, so the result depends on whether the
            // related tag row has been loaded or attached.
            return Tag;
        }
    }
}
