using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud
{
    /// <summary>
    /// Attaches VM subnet
    /// </summary>
    public class OnAttachVmSubnet : SpfVmCloudTenantOperationBase
    {
        /// <summary>
        /// The "1" suffix is part of the variable names the script receives. Keep the property
        /// names unchanged.
        /// </summary>
        public string NetworkName1 { get; set; }
        public string SubnetName1 { get; set; }

        public string VmId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnAttachVmSubnet" /> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public OnAttachVmSubnet(string networkName, string subnetName, string vmId, string subscriptionId, SpfVmCloudConnection c) :
            base(subscriptionId, c)
        {
            NetworkName1 = networkName;
            SubnetName1 = subnetName;
            VmId = vmId;
            IsAutoGenerateParamVariables = true;
        }
    }
}
