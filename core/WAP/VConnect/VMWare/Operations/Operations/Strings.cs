namespace SelbeLix.WAP.VConnect.VMWare.Operations.Operations
{
    /// <summary>
    /// Names of a vCenter VM template's network parameters (VmwareParamDefHelper's network
    /// category; a numbered adapter appends its number), their default values, and the name a
    /// tenant network has on vCenter (subscription id, colon, network name).
    /// </summary>
    internal static class Strings
    {
        internal const string pNetworkName = "NetworkName";
        internal const string pNetworkType = "NetworkAdapterType";
        internal const string pIpMode = "IpMode";
        internal const string pIpPool = "IpPoolName";

        internal const string Dhcp = "UseDhcp";
        internal const string StaticIPPool = "UseStaticIP";
        internal const string networkAdapter = "e1000";

        internal const string NetURIFilter = "{0}:{1}";
    }
}
