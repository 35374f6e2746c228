/*
 * Join row linking a resource group to a tag. The composite key of ResourceGroupId and then TagId
 * lets each pair appear only once, and RowVersion guards against concurrent edits.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups
{
    [Table("ResourceGroupTags")]
    public class ResourceGroupTagData
    {
        public ResourceGroupTagData()
        {
        }

        [Key]
        [Column(Order = 0)]
        public long ResourceGroupId { get; set; }
        [Key]
        [Column(Order = 1)]
        public long TagId { get; set; }
        [ForeignKey("TagId")]
        public virtual TagData Tag { get; set; }
        [ForeignKey("ResourceGroupId")]
        public virtual ResourceGroupData ResourceGroup { get; set; }
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
