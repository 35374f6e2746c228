/*
 * vSphere VM config adding resource pool, folder and VM path names, a datastore-name getter and
 * its vSphere runtime data.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.VSphere
{
    using Provider;

    public interface IVSphereVMConfigData : IVMConfigData, IVMConfig
    {
        string GetVMPathDataStoreName();

        string ResourcePoolName { get; set; }

        string FolderName { get; set; }

        string VMPathName { get; set; }

        IVSphereVMRuntimeData VMRuntime { get; }
    }
}
