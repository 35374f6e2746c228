/*
 * Kinds of resource config status; RunTimePower, with value 0, is the only one.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    public enum ResourceConfigStatusType
    {
        RunTimePower = 0,
    }
}
