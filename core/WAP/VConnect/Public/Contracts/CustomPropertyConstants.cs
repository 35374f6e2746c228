namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Names of custom properties stored on VM configs and VM runtime data.
    /// </summary>
    public static class CustomPropertyConstants
    {
        public const string VMUniqueId = "VMUniqueId";
        public const string VMMorVmid = "VMMorVmid";
        public const string VirtualMachineTemplateIds = "VirtualMachineTemplateIds";
    }

    /// <summary>
    /// Names of custom properties stored on VM runtime data.
    /// </summary>
    public static class VMCustomProperty
    {
        public const string RuntimeVMHostName = "RuntimeVMHostName";
    }
}
