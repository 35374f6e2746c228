/*
 * Key/value row tied to one usage record through the UsageRecordId foreign key. Key and
 * UsageRecordId together form the primary key, so a given key appears at most once per record.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    public class AbstractProperty : IUsageRecordProperty
    {
        [Key, Column(Order = 0)]
        public string Key { get; set; }

        public string Value { get; set; }

        [Key, Column(Order = 1)]
        public long UsageRecordId { get; set; }

        [ForeignKey("UsageRecordId")]
        public UsageRecordData UsageRecord { get; set; }

        IUsageRecordData IUsageRecordProperty.UsageRecord
        {
            get { return UsageRecord; }
        }
    }
}
