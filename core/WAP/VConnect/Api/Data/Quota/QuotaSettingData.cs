/*
 * Holds a quota setting row, keyed by name plus owning quota id, so each name appears at most once
 * per quota.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Data.Quota
{
    [Table("QuotaSettings")]
    public class QuotaSettingData
    {
        [Key, Column(Order = 0), MaxLength(128)]
        public string Name { get; set; }

        [Key, Column(Order = 1), ForeignKey("Quota")]
        public int QuotaId { get; set; }

        [MaxLength]
        public string ValueJson { get; set; }

        public virtual QuotaData Quota { get; set; }

        public static QuotaSettingData Create<T>(string name, T value)
        {
            // Json.NET turns 10 into 10 and a string into a quoted string. QuotaId stays 0 until
            // the caller sets it or links the setting to a quota.
            var valueJson = JsonConvert.SerializeObject(value);
            return new QuotaSettingData
            {
                Name = name,
                ValueJson = valueJson
            };
        }
    }
}
