/*
 * Same shape as UsageRecordProperty but stored in the UsageRecordResources table. Its constructor
 * sets only Key and Value and leaves UsageRecordId unset.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("UsageRecordResources")]
    public class UsageRecordResource : AbstractProperty, IUsageRecordProperty
    {
        public UsageRecordResource() { }

        public UsageRecordResource(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
