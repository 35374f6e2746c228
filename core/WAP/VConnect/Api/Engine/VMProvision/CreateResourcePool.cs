/*
 * Makes sure a subscription's vSphere resource pool exists. Create looks the pool up by the
 * subscription's ResourcePoolName and returns true if it is found. Otherwise it reads the
 * subscription's CPU and memory quota and runs the OnCreateRP script with those limits. If the
 * script fails, it sets an error status on the VM config and returns false.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SimpleClient.Providers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
namespace SelbeLix.WAP.VConnect.Api.Engine.VMProvision
{
    public class CreateResourcePool
    {
        public bool Create(IVConnectRepository context, ISubscriptionData sub, IVMConfigData v, IVSphereConnectionData hc)
        {

            var vsphereClient = new SimpleClient.VSphereClient(hc, null);
            var rpRes = vsphereClient.GetResourcePoolRef(sub.ResourcePoolName);
            // An existing pool counts as success, so repeated calls neither recreate it nor apply
            // new limits.
            if (rpRes.IsSuccess)
            {
                return true;
            }
            int ppCpuLimit;
            long ppMemLimit;
            UserHostSelector.GetQuota(context, v.SubscriptionId, out ppCpuLimit, out ppMemLimit);
            var scriptEx = new OnCreateRP(hc, v.SubscriptionId, sub.ResourcePoolName, ppCpuLimit, ppMemLimit);
            var sr = VMProvisionExtensions.Execute(context, scriptEx);
            if (sr.IsSuccess)
            {
                return true;
            }
            // Falls back to a generic message when the script returns none.
            var m = sr.Message ?? "Error from calling powershell extension operations";
            VMProvisionExtensions.SetErrorStatus(context, v, m, "executing OnCreateRP powershell script");
            return false;
        }
    }
}
