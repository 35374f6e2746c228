namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// Names of the context values ParameterScriptsHelper adds to a parameter script's values.
    /// </summary>
    public static class CommonConstants
    {
        public const string SubscriptionIdKey = "SubscriptionId";
        public const string UsernameKey = "UserName";
        public const string ConnectionIdKey = "ConnectionId";
        public const string ConnectionTypeKey = "ConnectionType";
        public const string VMNameKey = "VMName";
        public const string VMConfigurationIdKey = "VMConfigurationId";
        public const string PlatformVirtualMachineIdKey = "PlatformVirtualMachineId";
        public const string PlatformVirtualMachineInstanceIdKey = "PlatformVirtualMachineInstanceId";
        public const string PlatformVirtualMachineNameKey = "PlatformVirtualMachineName";
        public const string PlatformVirtualMachineHypervisorKey = "PlatformVirtualMachineHypervisor";
    }

    /// <summary>
    /// Parameter value types (ParamVal.Type) as the parameter definitions name them.
    /// </summary>
    public static class NodeType
    {
        public const string String = "String";
        public const string Integer = "Number";
    }
}
