/*
 * Entity row for a tag within a subscription, holding a name and a value, and reached from
 * resource groups and VM configs through their join rows. Both constructors stamp CreatedTime with
 * the current UTC time.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups
{
    [Table("Tags")]
    public class TagData : ITagInfo
    {
        //Tag Name
        public static class StandardTagNames
        {
            /// <summary>
            /// Fixed tag names offered to callers as constants; nothing in this class checks
            /// TagName against them.
            /// </summary>
            public const string OrgUnit = "OrgUnit";
            public const string Department = "Department";
            public const string Team = "Team";
            public const string SubTeam = "SubTeam";
            public const string Project = "Project";
            public const string ApplicationGroup = "ApplicationGroup";
            public const string Application = "Application";
            public const string ApplicationTier = "ApplicationTier";
            public const string ApplicationComponent = "ApplicationComponent";
            public const string EnvironmentClassification = "EnvironmentClassification";
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128)]
        [Index("IX_TagSubscriptionIdTagName", 1)]
        public string SubscriptionId { get; set; }
        /// <summary>
        /// TagName is in two indexes: IX_TagName, which is not unique, and
        /// IX_TagSubscriptionIdTagName, where it follows SubscriptionId and is marked unique here.
        /// </summary>
        [MaxLength(512)]
        [Index("IX_TagName", IsUnique = false)]
        [Index("IX_TagSubscriptionIdTagName", 2, IsUnique = true)]
        public string TagName { get; set; }
        [MaxLength(256)]
        public string TagValue { get; set; }
        public DateTime? CreatedTime { get; set; }
        [Timestamp]
        public byte[] RowVersion { get; set; }
        [ForeignKey("SubscriptionId")]
        public virtual SelbeLix.WAP.VConnect.Api.Data.SubscriptionData Subscription
        {
            get;
            set;
        }
        /// <summary>
        /// Join rows to the resource groups that carry this tag; TagVmConfigs below does the same
        /// for VM configs.
        /// </summary>
        public virtual ICollection<ResourceGroupTagData> TagResourceGroups { get; set; }

        public virtual ICollection<VmConfigTagData> TagVmConfigs { get; set; }
        public TagData()
        {
            CreatedTime = DateTime.UtcNow;
        }

        public TagData(ITagInfo input)
        {
            DataMapper.Map(input, this);
            // Set after the mapping, so any creation time on the input is replaced by the current
            // UTC time.
            CreatedTime = DateTime.UtcNow;
        }
    }
}
