/*
 * Grants a named permission to a subscription in SubscriptionsPermissions and keeps the
 * SubscriptionPermission enum in step with its stored string. Code sets Permission. Entity
 * Framework writes the column back through the private PermissionString setter, which parses it
 * into the enum.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("SubscriptionsPermissions")]
    public class SubscriptionPermissionData : ISubscriptionPermissionData
    {
        private SubscriptionPermission _permission;
        private string _permissionString;

        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }

        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        [MaxLength(300)]
        public string PermissionName { get; set; }

        public SubscriptionPermission Permission
        {
            get
            {
                return _permission;
            }
            set
            {
                _permission = value;
                // The name is cached here, so after an assignment PermissionString returns the new
                // enum value's name.
                _permissionString = value.ToString();
            }
        }

        [Column("PermissionString"), MaxLength(50)]
        public string PermissionString
        {
            // Before either setter runs, this falls back to the name of Permission's default enum
            // value.
            get { return _permissionString ?? Permission.ToString(); }
            private set
            {
                // A null or empty column value is skipped, which leaves Permission at its default.
                if (!string.IsNullOrEmpty(value))
                {
                    Permission = value.ParseEnum<SubscriptionPermission>();
                    _permissionString = value;
                }
            }
        }

        [MaxLength(300)]
        public string Category { get; set; }
    }
}
