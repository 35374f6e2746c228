/*
 * Usage record property stored in the UsageRecordProperties table. The two-argument constructor
 * sets only Key and Value and leaves UsageRecordId to be set elsewhere.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("UsageRecordProperties")]
    public class UsageRecordProperty : AbstractProperty, IUsageRecordProperty
    {
        public UsageRecordProperty() { }

        public UsageRecordProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
