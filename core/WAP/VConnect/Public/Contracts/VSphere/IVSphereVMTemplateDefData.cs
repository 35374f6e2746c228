namespace SelbeLix.WAP.VConnect.Public.Contracts.VSphere
{
    using System.Collections.Generic;
    using Provider;

    /// <summary>
    /// Defines a contract for vSphere virtual machine template definition storage support.
    /// </summary>
    public interface IVSphereVMTemplateDefData : IVMTemplateDefData
    {
        /// <summary>
        /// Hides the base Connection with the vSphere type.
        /// </summary>
        IVSphereConnectionData Connection { get; }

        IEnumerable<IVMTemplateParamSpecData> ParamSpecs { get; }

        string GetCustomProperty(string name);

        /// <summary>
        /// Values written encrypted must be read back with the same purpose.
        /// </summary>
        void SetCustomProperty(string name, string value, bool IsEncrypted = false, string protectPurpose = null);
    }
}
