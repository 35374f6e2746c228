namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// Names of a VM's runtime custom properties read by VirtualMachineInfoMapper.
    /// </summary>
    public static class VmCustomProperty
    {
        public const string InternalNetworkIP = "InternalNetworkIP";
        public const string ProviderInstanceId = "ProviderInstanceId";
    }

    /// <summary>
    /// Prefix of an EC2 instance id in a command's run input attributes.
    /// </summary>
    public static class CommandRunInputAttripute
    {
        public const string AttributeGroupPrefixEC2 = "EC2_";
    }
}
