using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    /// <summary>
    /// Operation names and the size group AwsConnectionProvider logs and checks (the call-log names
    /// are those of CallLogOperationNames; power operations are the words VConnectAwsClient.VirtualMachineOp takes).
    /// </summary>
    public static class ApiConstants
    {
        public const string OperationCreate = CallLogOperationNames.CreateVM;
        public const string OperationDelete = CallLogOperationNames.DeleteVM;
        public const string OperationForceDelete = CallLogOperationNames.ForceDeleteVM;
        public const string OperationRDP = CallLogOperationNames.DownloadRDP;
        public const string OperationModify = CallLogOperationNames.ReconfigureVM;
        public const string OperationModifyVM = CallLogOperationNames.ReconfigureVM;
        public const string OperationChangeResourceGroup = CallLogOperationNames.ChangeVMResouceGroup;

        public const string PowerOnOperation = "On";
        public const string PowerOffOperation = "Off";
        public const string RestartOperation = "RebootGuest";

        // AWS sizes are one group, the one provisioning and the size lists both read.
        public const string ComputeGroupVm = VConnectConstants.ComputeInstanceGroup.AwsDefault;
        public const string ComputeGroup = ComputeGroupVm;
    }

    /// <summary>
    /// Keys and values of AWS VMs: instance states as EC2 names them, runtime custom properties, the
    /// key pair stored on the subscription connection (as DeployAwsEc2VmOp stores it) and the disk scripts.
    /// </summary>
    public static class AwsConstants
    {
        public const string StatusRunning = "running";
        public const string StatusStopped = "stopped";
        public const string RuntimeDataHostName = "HostName";
        public const string InstanceType = "InstanceType";
        public const string VolumeSize = "VolumeSize";
        public const string VMAwsComputeInstance = "InstanceType";
        public const string KeyPairJson = VConnectConstants.CustomProperties.AwsKeyPair;
        public const string VMDiskOpsFile = "Aws\\DiskOperation";
        public const string VMDiskOpsScriptPath = "{0}\\{1}-Disk-{2}.ps1";
    }

    /// <summary>The disk operations (the words of VConnectConstants.VMDiskOperation).</summary>
    public static class AwsOperations
    {
        public const string AddDisk = VConnectConstants.VMDiskOperation.Add;
        public const string ExpandDisk = VConnectConstants.VMDiskOperation.Expand;
        public const string DeleteDisk = VConnectConstants.VMDiskOperation.Delete;
    }

    public static class AwsMessages
    {
        public const string RunningScript = "Executing AWS script: {0}";
        public const string OpError = "Disk operation {0} has failed. Reason: {1}";
    }

    /// <summary>Template parameters and VM custom properties of AWS VM templates.</summary>
    public static class AwsVMTemplateDef
    {
        public const string DccParam = "DccName";
        public const string AwsRegion = "AwsRegion";
        public const string AwsVmName = "AwsVmName";
        public const string AwsDccName = "AwsDccName";
    }
}
