/*
 * Kinds of identity, User, Role or All, valued 0, 10 and 100.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    public enum IdentityType
    {
        User = 0,
        Role = 10,
        All = 100
    }
}
