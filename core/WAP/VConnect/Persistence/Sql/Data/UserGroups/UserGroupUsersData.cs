/*
 * Membership row that ties one user id to a user group through GroupId, with its own
 * database-generated Id as the key.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups
{
    [Table("UserGroupUsers")]
    public class UserGroupUsersData : IUserGroupUsersInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public long GroupId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Inverse of UserGroupData.GroupUsers, so GroupId decides which group's member list this
        /// row appears in.
        /// </summary>
        [ForeignKey("GroupId")]
        public virtual UserGroupData UserGroup { get; set; }

        public UserGroupUsersData()
        {
        }

        public UserGroupUsersData(IUserGroupUsersInfo data)
        {
            DataMapper.Map(data, this);
        }
    }
}
