namespace SelbeLix.WAP.VConnect.Api.Tasks.Policies
{
    partial class VMOperationPolicyExecutor
    {
        /// <summary>
        /// The policy setting type (VMOperationPolicySettingInfo.Type) under which the policy's operation
        /// is run on the connection's VMs.
        /// </summary>
        private const string VMOperationEnabledTag = "VMOperationEnabled";
    }
}
