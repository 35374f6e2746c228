using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SimpleClient;


namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    /// <summary>
    /// Used to contain the vSphere client, VM configuration and subscription data of a tenant VM.
    /// </summary>
    public class TenantVMData
    {
        /// <summary>
        /// Internal so only this assembly can swap the client; the config and subscription stay
        /// public.
        /// </summary>
        private VSphereClient _vSphereClient = null;

        internal VSphereClient VSphereClient { get { return _vSphereClient; } set { _vSphereClient = value; } }

        /// <summary>
        /// Config and subscription are held next to the client so the VM's placement and its tenant
        /// can be passed around as one object.
        /// </summary>
        private IVMConfigData _vmConfigData;
        public IVMConfigData VMConfigData { get { return _vmConfigData; } set { _vmConfigData = value; } }

        private Public.Contracts.ISubscriptionData _subscriptionData;
        public Public.Contracts.ISubscriptionData SubscriptionData { get { return _subscriptionData; } set { _subscriptionData = value; } }        
    }
}
