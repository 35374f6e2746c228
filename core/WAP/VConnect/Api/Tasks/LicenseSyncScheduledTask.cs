/*
 * Once a day, re-activates the current license against the license service and applies the answer.
 * Unless the program runs in demo mode or has no activation loaded, it builds a license input from
 * the hardware id and the activation's license key and product id. It posts the text form of that
 * input as JSON and reads back an activation result. On success it replaces the activation file,
 * stores the latest available product version and clears any recorded license invalidation; on
 * expiry it stores only the version, and on failure it logs.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class LicenseSyncScheduledTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan _taskInterval = TimeSpan.FromDays(1);

        public LicenseSyncScheduledTask(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory, "License Sync Task", _taskInterval)
        {
        }

        /// <summary>
        /// Because the method is async void, the caller regains control at the first await and
        /// cannot wait for or observe the outcome; every exception in the body, including those
        /// from awaited calls, is caught below and logged with its message.
        /// </summary>
        public override async void DoProcess()
        {
            try
            {
                if (Utils.IsDemoMode)
                    return;
                string hwId = Lutil.GetHwId();
                var activation = VConnectLicenseManager.Activation;
                if (activation == null)
                    return;
                SelbeLix.License.ProductLicenseInput pLic;
                pLic = new ProductLicenseInput()
                {
                    MachineId = hwId,
                    LicenseId = activation.LicenseKey,
                    ProductId = activation.ProductInfo.ProductId
                };
                HttpClient client = new HttpClient();
                var Licensettext = new LicenseTextOut
                {
                    LicenseText = pLic.ConvertToString(true)
                };
                var res = await client.PostAsJsonAsync("api/activate/license", Licensettext);
                var response = await res.Content.ReadAsAsync<ActivationInfoOut>(); // Read an ActivationInfo result
                switch (response.Status)
                {
                    // These two statuses log the same message and leave the activation untouched.
                    case LicenseServiceRequestStatus.ActivationFailedDuetoBrokenLicense:
                    case LicenseServiceRequestStatus.UnknownFailure:
                        EventLogLogger.LogError("License Sync Task: ActivationUnknownFailure");
                        return;
                    case LicenseServiceRequestStatus.ActivationFailedDuetoUnavailableLicense:
                        EventLogLogger.LogError("License Sync Task: ActivationFailedDuetoUnavailableLicense");
                        return;
                    // Success is the only status that breaks out of the switch, so it alone
                    // reaches the invalidation clearing below; the activation file is replaced
                    // before the version setting is updated.
                    case LicenseServiceRequestStatus.Success:
                        VConnectLicenseManager.ReplaceActivationFile(response.Content);
                        VConnectLicenseManager.UpdateLatestVersionAppsettingsKey(_repositoryFactory, response.AvailableProductLatestVersion);
                        break;
                    // On expiry the version is still recorded, but the activation file is kept and
                    // any invalidation stays in place.
                    case LicenseServiceRequestStatus.ActivationExpiryEnded:
                        VConnectLicenseManager.UpdateLatestVersionAppsettingsKey(_repositoryFactory, response.AvailableProductLatestVersion);
                        return;
                    default:
                        return;
                }

                if (VConnectLicenseManager.IsLicenseInvalidationOccured)
                {
                    // A repository is opened only when an invalidation is pending, and it is
                    // disposed right after the invalidation is cleared.
                    using (var _repository = _repositoryFactory.Create())
                    {
                        VConnectLicenseManager.ClearLicenseInvalidation(_repository);
                    }
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogError($"Failed LicenseSync service: {e.Message}");
            }
        }
    }
}
