/*
 * Maps a connection policy to a ConnectionPolicies row, linked through ConnectionId to a
 * PlatformConnectionData. PolicyType is an enum with a string view. The schedule and the settings
 * are kept as JSON text. An instance is built empty, from another IConnectionPolicyData, or from a
 * PolicyInfo whose schedule is serialized after mapping.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Policies;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("ConnectionPolicies")]
    public class ConnectionPolicyData : IConnectionPolicyData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [MaxLength(300)]
        public string Name { get; set; }

        public PolicyType PolicyType { get; set; }

        public string PolicyTypeString
        {
            get { return this.PolicyType.ToString(); }
            // A null value is ignored, and so is any string that Enum.TryParse rejects, which
            // leaves PolicyType as it was. This overload is case-sensitive.
            set
            {
                if (value == null)
                {
                    return;
                }

                PolicyType type;
                if (Enum.TryParse(value, out type) && (this.PolicyType != type))
                {
                    this.PolicyType = type;
                }
            }
        }

        public string ScheduleJson { get; set; }

        public string SettingJson { get; set; }

        public int ConnectionId { get; set; }

        [ForeignKey("ConnectionId")]
        public virtual PlatformConnectionData Connection { get; set; }

        public bool IsEnabled { get; set; }

        public ConnectionPolicyData()
        {
        }

        public ConnectionPolicyData(IConnectionPolicyData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        public ConnectionPolicyData(PolicyInfo policy)
            : this()
        {
            DataMapper.Map(policy, this);
            // This runs after DataMapper.Map, so the indented JSON of ScheduleInfo is what
            // ScheduleJson finally holds.
            ScheduleJson = JsonConvert.SerializeObject(policy.ScheduleInfo, Formatting.Indented);
        }
    }
}
