namespace SelbeLix.WAP.VConnect.Public.Contracts.VSphere
{
    using Provider;

    /// <summary>
    /// Defines the CURD contract for VSphere VM configuration.
    /// </summary>
    public interface IVSphereVMRuntimeData : IVMRuntimeData
    {
        /// <summary>
        /// Managed object reference of the machine on vSphere.
        /// </summary>
        string VmMor { get; set; }

        string VMRuntimeHostName { get; set; }

        /// <summary>
        /// Hides the inherited property of the same name.
        /// </summary>
        string CustomPropertiesString { get; set; }
    }
}
