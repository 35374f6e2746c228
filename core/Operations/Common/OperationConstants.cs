namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// Resource types a deployment names, which decide what a retry resets (the VM config of a VM
    /// deployment, the request of a service request deployment).
    /// </summary>
    public static class OperationConstants
    {
        public const string VmResourceType = DeploymentInfo.ResourceType_VM;
        public const string ServiceRequestResourceType = "ServiceRequest";
    }
}
