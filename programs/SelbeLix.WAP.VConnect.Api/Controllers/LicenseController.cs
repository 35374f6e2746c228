/*
 * Web API controller that connects the local license state to a remote license server. Each
 * server-facing action builds encoded request text from the caller's input and the machine's
 * hardware id through Lutil. It posts that text with a new HttpClient to a SelbeLixLicenseServer
 * URL and reads back a typed result. Any activation content returned is written through
 * VConnectLicenseManager.ReplaceActivationFile, and ClearLicenseInvalidation then resets the
 * invalidation state. Actions that can replace the activation invalidate ConfigController's cached
 * GetEnabledFeatures output, so enabled features are recomputed after the change.
 */
using SelbeLix.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Announcement;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebAPI.OutputCache;
using SelbeLix.Api;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class LicenseController : VConnectCommonController
    {
        /// <summary>
        /// Results are cached on the server for 18000 seconds (5 hours). The empty result returned
        /// on failure is an ordinary response, so it can be cached in the same way.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 18000)]
        [HttpGet]
        public async Task<AnnouncementInfoOut> GetAnnouncements()
        {
            try
            {
                using (var repository = RepositoryFactory.Create())
                {
                    string machineId = Lutil.GetHwId();

                    var lc = VConnectLicenseManager.Activation;
                    // Without an activation there is no license key or product id to send, so an
                    // empty result is returned and the server is not called.
                    if (lc == null)
                    {
                        return new AnnouncementInfoOut();
                    }

                    string currentVersion = repository.GetAvailableProductLatestVersion();

                    var input = new AnnouncementInfoIn()
                    {
                        MachineId = machineId,
                        LicenseId = lc.LicenseKey,
                        ProductId = lc.ProductInfo.ProductId,
                        AvailableLatestVersion = currentVersion
                    };
                    var client = new HttpClient();
                    // The input is serialized to text by Lutil.ConvertToString and wrapped in
                    // GetAnnouncementInputText, so the server receives that text rather than the
                    // raw fields.
                    var outmsg = new GetAnnouncementInputText() { AnnouncementInputText = Lutil.ConvertToString<AnnouncementInfoIn>(input, true) };
                    var response = await client.PostAsJsonAsync(SelbeLixLicenseServer.GetAnnouncementApiUrl, outmsg);
                    return await response.Content.ReadAsAsync<AnnouncementInfoOut>();
                }
            }
            catch (Exception err)
            {
                // Any failure, including a failed post or an unreadable response, is logged and
                // turned into an empty result, so this action does not throw to the client.
                EventLogLogger.LogError(string.Format("Failed to Get Announcements, Error: {0}", err));
                return new AnnouncementInfoOut();
            }
        }
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(ConfigController))]
        [HttpPost]
        public void UploadActivationFile(UploadFileContent fileContent)
        {
            // The uploaded bytes are decoded as UTF-8 text before they replace the activation
            // file.
            VConnectLicenseManager.ReplaceActivationFile(System.Text.Encoding.UTF8.GetString(fileContent.Content));
        }

        [CacheOutput(ServerTimeSpan = 600)]
        [HttpPost]
        public ActivationTextOut GenerateActivationText(ActivationInfoIn input)
        {
            // If either the license key or the email is missing, only the encoded hardware id is
            // returned. Otherwise the full activation text is built, with a null reCAPTCHA value
            // and false as the last flag, unlike the online flows, which pass the response and
            // true.
            if (string.IsNullOrEmpty(input.LicenseKey) || string.IsNullOrEmpty(input.EmailId))
            {
                return new ActivationTextOut { ActivationKey = Lutil.Encode(Lutil.GetHwId()) };
            }
            return new ActivationTextOut { ActivationKey = Lutil.ActivationInputToString(input.LicenseKey, Lutil.GetHwId(), input.EmailId, true, null, false) };
        }

        [InvalidateCacheOutput("GetEnabledFeatures", typeof(ConfigController))]
        [HttpPost]
        public async Task ActivateOnline(ActivationInfoIn input)
        {
            var client = new HttpClient();
            var outmsg = new ActivationTextOut { ActivationKey = Lutil.ActivationInputToString(input.LicenseKey, Lutil.GetHwId(), input.EmailId, true, input.RecaptchaResponse, true) };
            var response = await client.PostAsJsonAsync(SelbeLixLicenseServer.ActivateLicenseApiUrl, outmsg);
            var actInfo = await response.Content.ReadAsAsync<ActivationInfoOut>();
            // The server reports failure through ErrorMessage. A non-empty message throws before
            // the activation file is touched, so the current activation stays in place.
            if (!string.IsNullOrEmpty(actInfo.ErrorMessage))
            {
                throw new Exception("Failed to activate license." + actInfo.ErrorMessage);
            }
            // The new activation is written first, and only then is the invalidation state
            // cleared.
            VConnectLicenseManager.ReplaceActivationFile(actInfo.Content);
            ClearLicenseInvalidation();
        }

        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(ConfigController))]
        public async Task<string> RequestTrialLicense(TrialLicenseRequestInfoIn input)
        {
            string currentUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            var client = new HttpClient();
            // The current trial state from GetTrial and the caller's user name are folded into the
            // request text, along with the form fields and the hardware id.
            var actInfo = VConnectLicenseManager.GetTrial();

            var outmsg = new LicenseTextOut { LicenseText = Lutil.TrialLicenseInputToString(input.CompanyName, input.EmailId, input.FirstName, input.LastName, input.Designation, input.ContactPhone, Lutil.GetHwId(), input.RedirectUrl, currentUserName, input.RecaptchaResponse, true, actInfo, true) };
            var response = await client.PostAsJsonAsync(SelbeLixLicenseServer.RequestTrialLicenseApiUrl, outmsg);
            var actInfoOut = await response.Content.ReadAsAsync<TrialLicenseRequestOut>();
            // Success is signalled by IsSuccess here. A successful reply may carry no content, in
            // which case the activation is left unchanged and only the server's message is
            // returned.
            if (!actInfoOut.IsSuccess)
            {
                throw new Exception("Failed to request license." + actInfoOut.Message);
            }
            if (!string.IsNullOrEmpty(actInfoOut.Content))
            {
                VConnectLicenseManager.ReplaceActivationFile(actInfoOut.Content);
                ClearLicenseInvalidation();
            }
            return actInfoOut.Message;
        }

        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(ConfigController))]
        public async Task<string> ExtendLicense(ActivationInfoIn input)
        {
            var client = new HttpClient();
            // Builds the same activation text as ActivateOnline but sends it to the extension
            // endpoint. The reply is handled exactly as in RequestTrialLicense.
            var outmsg = new ActivationTextOut { ActivationKey = Lutil.ActivationInputToString(input.LicenseKey, Lutil.GetHwId(), input.EmailId, true, input.RecaptchaResponse, true) };
            var response = await client.PostAsJsonAsync(SelbeLixLicenseServer.ExtendLicenseApiUrl, outmsg);
            var actInfoOut = await response.Content.ReadAsAsync<TrialLicenseRequestOut>();
            if (!actInfoOut.IsSuccess)
            {
                throw new Exception("Failed to request license extension." + actInfoOut.Message);
            }
            if (!string.IsNullOrEmpty(actInfoOut.Content))
            {
                VConnectLicenseManager.ReplaceActivationFile(actInfoOut.Content);
                ClearLicenseInvalidation();
            }
            return actInfoOut.Message;
        }

        /// <summary>
        /// Stores the id on the given config, persists it through ConfigSettingDataStore and
        /// returns the same id.
        /// </summary>
        string SaveLicenseId(ConfigSetting config, string licenseId)
        {
            config.LicenseId = licenseId;
            ConfigSettingDataStore.Data.Update(config);
            return licenseId;
        }

        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(ConfigController))]
        public async Task<TrialLicenseInfoOut> ConfirmEmailForLicense(EmailConfirmationInfoIn input)
        {
            string currentUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            var client = new HttpClient();
            var outmsg = new EmailConfirmationTextOut { EmailConfirmationText = Lutil.EmailConfirmationInputToString(input.UserId, input.Code, input.RequestId, currentUserName, Lutil.GetHwId(), true) };
            var response = await client.PostAsJsonAsync(SelbeLixLicenseServer.ConfirmEmailApiUrl, outmsg);
            var licenseInfoOut = await response.Content.ReadAsAsync<TrialLicenseInfoOut>();
            if (licenseInfoOut.IsSuccess)
            {
                if (!string.IsNullOrEmpty(licenseInfoOut.Content))
                {
                    VConnectLicenseManager.ReplaceActivationFile(licenseInfoOut.Content);
                    ClearLicenseInvalidation();
                }
                // On success the activation payload is removed before the result is returned, so
                // it is not sent back to the client. On failure the result is returned exactly as
                // received.
                licenseInfoOut.Content = null;
            }
            return licenseInfoOut;
        }

        public void ClearLicenseInvalidation()
        {
            // Returns early when no invalidation has occurred, so routine activations skip the
            // repository write.
            if (!VConnectLicenseManager.IsLicenseInvalidationOccured)
            {
                return;
            }
            VConnectLicenseManager.ClearLicenseInvalidation();

            using (var repository = RepositoryFactory.Create())
            {
                // Stores DateTime.MinValue as the invalidated date to match the in-memory flag
                // that was just cleared.
                repository.UpdateLicenseInvalidatedDate(DateTime.MinValue);
            }
        }
    }
}
