/*
 * One membership row: a string user id joined to a group id.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.UserGroups
{
    public interface IUserGroupUsersInfo
    {
        long Id { get; set; }
        long GroupId { get; set; }
        string UserId { get; set; }
    }
}
