/*
 * Tells whether a resource link was made automatically or by hand.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public enum LinkMode
    {
        Auto = 0,
        Manual = 10
    }
}
