/*
 * Entity for one row of the AppSettings table: a string setting found by its unique Key and sorted
 * into a Group, along with who last changed it and when.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("AppSettings")]
    public class AppSettingData : IAppSettingData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        [MaxLength(128)]
        [Index("IX_SettingKey", IsUnique = true)]
        public string Key { get; set; }

        [MaxLength(4000)]
        public string Value { get; set; }

        [MaxLength(128)]
        public string Group { get; set; }

        public string UpdatedByUser { get; set; }

        public DateTime LastUpdatedTime { get; set; }
        public bool IsEncrypted { get; set; }

        public AppSettingData() {
            // SqlDateTime.MinValue fits SQL Server's datetime range and DateTime.MinValue does
            // not, so an entity saved without a time set is not rejected.
            LastUpdatedTime = SqlDateTime.MinValue.Value;
        }

        public AppSettingData(IAppSettingData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
