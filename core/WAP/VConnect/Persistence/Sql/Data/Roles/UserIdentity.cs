/*
 * Entity row for a user identity, with its role assignments on subscriptions and resource groups;
 * through IX_Identity it is unique across the combination of Identity, IdentityType and
 * IdentityGroup. The identity type is held both as an enum and as text through shared backing
 * fields, and each setter keeps the other form in step.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles
{
    [Table("UserIdentities")]
    public class UserIdentity : IUserIdentityInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [Index("IX_Identity", 1, IsUnique = true)]
        [MaxLength(256)]
        public string Identity { get; set; }
        [Index("IX_Identity", 2, IsUnique = true)]
        public IdentityType IdentityType
        {
            get
            {
                return _identityType;
            }
            set
            {
                _identityType = value;
                // Keeps the text form equal to the enum's name whenever the enum is assigned.
                _identityTypeString = _identityType.ToString();
            }
        }

        [Column("IdentityTypeString")]
        [MaxLength(200)]
        public string IdentityTypeString
        {
            get
            {
                return _identityTypeString ?? IdentityType.ToString();
            }
            set
            {
                // Null or empty text is ignored, so IdentityType keeps its current value.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                IdentityType = value.ParseEnum<IdentityType>();
                // Comes after the IdentityType assignment, which has just written the enum's name,
                // so the text as given is kept.
                _identityTypeString = value;
            }
        }

        [Index("IX_Identity", 3, IsUnique = true)]
        [MaxLength(128)]
        public string IdentityGroup { get { return _identityGroup ?? "Default"; } set { _identityGroup = value; } }
        [Timestamp]
        public byte[] RowVersion { get; set; }
        public virtual ICollection<UserIdentityResourceGroupRole> ResourceGroupRoles { get; set; }
        public virtual ICollection<UserIdentitySubscriptionRole> SubscriptionRoles { get; set; }
        private string _identityTypeString;
        private IdentityType _identityType;
        private string _identityGroup;

        public System.Collections.Generic.IEnumerable<IUserIdentityResourceGroupRoleInfo> GetResourceGroupRoles()
        {
            return ResourceGroupRoles;
        }

        // Implements IUserIdentityInfo.GetSubscriptionRoles
        public System.Collections.Generic.IEnumerable<IUserIdentitySubscriptionRoleInfo> GetSubscriptionRoles()
        {
            return SubscriptionRoles;
        }
    }
}
