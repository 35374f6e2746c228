/*
 * Maps one application setting row: a text Value of at most 4000 characters, stored under a Group
 * and Key pair, with a version string, an encryption flag and the user who last changed it.
 * Instances are built empty for the database layer, or filled by DataMapper from any
 * IAppSettingData after the empty constructor has run.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Contracts;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("AppSettings")]
    public class AppSettingData : IAppSettingData
    {
        /// <summary>
        /// Application names the settings are stored under.
        /// </summary>
        public enum AppNameEnum { AgentSettings }

        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Key is the second column of the unique index IX_SettingGroup_Key. A Key may repeat
        /// across groups but only once within a Group.
        /// </summary>
        [Required()]
        [MaxLength(128)]
        [Index("IX_SettingGroup_Key", Order = 2, IsUnique = true)]
        public string Key { get; set; }

        [MaxLength(40)]
        public string Version { get; set; }

        public bool IsEncrypted { get; set; }

        [MaxLength(4000)]
        public string Value { get; set; }

        [Required()]
        [MaxLength(128)]
        [Index("IX_SettingGroup_Key", Order = 1, IsUnique = true)]
        public string Group { get; set; }

        public string UpdatedByUser { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        public AppSettingData()
        {
            // SqlDateTime.MinValue is the earliest moment a SQL Server datetime column holds, and
            // DateTime's own default lies outside that range.
            this.LastUpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public AppSettingData(IAppSettingData data)
            :this()
        {
            DataMapper.Map<IAppSettingData, AppSettingData>(data, this);
        }
    }
}
