/*
 * Holds a user account for a subscription in SubscriptionVUsers: the name, the current and
 * previous password, a flag for a password change in progress, and the last update time. It is
 * built empty or filled from another ISubscriptionVUserData through DataMapper.Map. Unlike most
 * entities here, its constructor sets no default time.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("SubscriptionVUsers")]
    public class SubscriptionVUserData : ISubscriptionVUserData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string PreviousPassword { get; set; }
        public bool IsPasswordChangeInProgress { get; set; }
        public DateTime LastUpdatedTime { get; set; }

        public SubscriptionVUserData()
        {
        }

        public SubscriptionVUserData(ISubscriptionVUserData data)
            : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
