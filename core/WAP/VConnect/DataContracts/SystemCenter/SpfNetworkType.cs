/*
 * Distinguishes logical networks, VM networks and static IP pools, valued 0, 10, 20.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    public enum SpfNetworkType
    {
        LogicalNetwork = 0,
        VmNetwork = 10,
        STATIC_IP_POOL = 20
    }
}
