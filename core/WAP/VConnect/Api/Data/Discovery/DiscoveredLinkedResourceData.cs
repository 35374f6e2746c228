/*
 * Stores one directed link from a parent discovered resource to another discovered resource. The
 * key is the pair of both ids, so each pair is stored at most once. The caller must supply both
 * ids, since they are not generated, and each id is also the foreign key of its navigation
 * property.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data.Discovery
{
    [Table("DiscoveredLinkedResources")]
    public class DiscoveredLinkedResourceData : IDiscoveredLinkedResourceData
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ParentId { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long LinkedResourceId { get; set; }

        [ForeignKey(nameof(ParentId))]
        public virtual DiscoveredResourceData Parent { get; set; }

        [ForeignKey(nameof(LinkedResourceId))]
        public virtual DiscoveredResourceData LinkedResource { get; set; }

        public DateTime UpdatedDate { get; set; }

        public LinkMode Mode { get; set; }

        [MaxLength(512)]
        public string LinkedBy { get; set; }

        public DiscoveredLinkedResourceData()
        {
            // New links get the current UTC time. Later updates must set UpdatedDate themselves.
            this.UpdatedDate = DateTime.UtcNow;
        }
    }
}
