using SelbeLix.License;

namespace SelbeLix.WAP.VConnect.Api.License
{
    public static partial class VConnectLicenseManager
    {
        /// <summary>
        /// This machine's licence as the activation service is sent it (as LicenseSyncScheduledTask
        /// sends it); null while there is no activation.
        /// </summary>
        public static ProductLicenseInput GetLicenseInfo()
        {
            var activation = Activation;
            if (activation == null)
                return null;
            return new ProductLicenseInput
            {
                MachineId = Lutil.GetHwId(),
                LicenseId = activation.LicenseKey,
                ProductId = activation.ProductInfo.ProductId
            };
        }
    }
}
