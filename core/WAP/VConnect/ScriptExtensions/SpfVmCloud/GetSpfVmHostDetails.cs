using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud
{
    /// <summary>
    /// Gets the host details of Spf VMs
    /// </summary>
    public class GetSpfVmHostDetails : SpfVmCloudTenantOperationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetSpfVmHostDetails" /> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="c">The SPF VM connection.</param>
        public GetSpfVmHostDetails(string subscriptionId, SpfVmCloudConnection c) :
            base(subscriptionId, c)
        {
            // This command takes only the base connection properties and the subscription id as
            // script input.
            IsAutoGenerateParamVariables = true;
        }
    }
}
