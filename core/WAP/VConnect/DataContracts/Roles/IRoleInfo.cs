/*
 * Contract for a role: a numeric Id with a name and description.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    public interface IRoleInfo
    {
        long Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
    }
}
