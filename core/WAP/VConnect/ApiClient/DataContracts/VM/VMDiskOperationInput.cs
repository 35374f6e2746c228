/*
 * Input for a disk operation on a VM config, with the operation, size and disk name. Each subclass
 * adds one field for its platform: storage format, caching or LUN. VMDiskOperationParams pairs a
 * script path with its parameter values.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class VMDiskOperationInput
    {
        public int VMConfigId { get; set; }

        public int VMName { get; set; }

        public string DiskOperation { get; set; }

        public int DiskSize { get; set; }

        public string DiskName { get; set; }

    }

    /// <summary>
    /// The vCenter and AWS subclasses each declare their own DiskStorageFormat instead of sharing
    /// one from the base class.
    /// </summary>
    public class VCenterVMDiskOperationInput: VMDiskOperationInput
    {
        public string DiskStorageFormat { get; set; }
    }

    public class AzureVMDiskOperationInput: VMDiskOperationInput
    {
        public string Caching { get; set; }
    }
    public class SpfVMDiskOperationInput : VMDiskOperationInput
    {
        public string LUN { get; set; }
    }
    public class AwsVMDiskOperationInput : VMDiskOperationInput
    {
        public string DiskStorageFormat { get; set; }
    }

    /// <summary>
    /// Holds the script path and parameter values that go with a disk operation.
    /// </summary>
    public class VMDiskOperationParams
    {
        public string ScriptPath { get; set; }

        public ParameterValues ParamValues { get; set; }
    }
}
