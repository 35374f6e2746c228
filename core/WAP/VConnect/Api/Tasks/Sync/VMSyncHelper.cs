using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SimpleClient;

namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    /// <summary>
    /// Matching of recorded VM configs with the machines a platform reports.
    /// </summary>
    internal static class VMSyncHelper
    {
        /// <summary>
        /// True when the config stands for the machine: the same asset id where the config holds
        /// one, otherwise the same platform unique id.
        /// </summary>
        public static bool VerifyAssetId(VMConfigData config, VMInfo vmInfo)
        {
            var assetId = config.GetCustomProperty(VConnectConstants.VMPropertyVMAssetId);
            if (!string.IsNullOrEmpty(assetId))
            {
                string vmAssetId;
                return vmInfo.CustomProperties != null &&
                    vmInfo.CustomProperties.TryGetValue(VConnectConstants.VMPropertyVMAssetId, out vmAssetId) && vmAssetId == assetId;
            }
            return !string.IsNullOrEmpty(config.UniqueId) && config.UniqueId == vmInfo.UniqueId;
        }
    }
}
