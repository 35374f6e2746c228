/*
 * Lists authentication kinds, where ActiveDirectory and WINDOWS share 100.
 */
namespace SelbeLix.WAP.Billing.Common.WAP
{
    public enum WapAuthType
    {
        NONE = 0,
        WINDOWS = 100,
        ActiveDirectory = WINDOWS,
        ADFS = 200,
        ASPNET_MEMBERSHIP = 300,
        ADFS_MEMBERSHIP = 400,
    }
}
