/*
 * Exposes HTTP endpoints that build activation or trial-license requests from the caller's input
 * and the hardware id from Lutil.GetHwId, post them as JSON to a licensing service, and store any
 * returned license content through BillingLicenseManager.ReplaceActivationFile. Every action that
 * can replace the license file also invalidates the cached output of GetEnabledFeatures, so the
 * next call recomputes the feature list instead of serving it from cache. The two GET actions read
 * licensed features from the billing database, and GetEnabledFeatures then adds or removes entries
 * according to app settings. Failures reported by the licensing service are thrown as
 * SelbeLixOpError, except in ConfirmEmailForLicense, which returns the failed result.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.License;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{

    /// <summary>
    /// RepoFactory and GetBillingDbContext, used by the GET actions, come from
    /// BillingCommonApiController.
    /// </summary>
    public class AdminLicenseController : BillingCommonApiController
    {
        /// <summary>
        /// Upload an activation license file
        /// </summary>        
        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures")]
        public void UploadActivationFile(UploadFileContent fileContent)
        {
            // The uploaded content is passed on unchanged, and no check is made here before it
            // replaces the current activation file.
            BillingLicenseManager.ReplaceActivationFile(fileContent.Content);
        }

        /// <summary>
        /// Generate Activation key text to get a License File
        /// </summary>                        
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 600)]
        public ActivationTextOut GenerateActivationText(ActivationInfoIn input)
        {
            // If either the license key or the email is missing, only the encoded hardware id is
            // returned, so a caller still gets a machine identifier without supplying full
            // activation data.
            if (string.IsNullOrEmpty(input.LicenseKey) || string.IsNullOrEmpty(input.EmailId))
            {
                return new ActivationTextOut() { ActivationKey = Lutil.Encode(Lutil.GetHwId()) };
            }

            // With both values present, the string combines key, hardware id and email. The
            // recaptcha argument is null and the last flag false, unlike the online actions, which
            // pass the recaptcha response and true.
            string strActivationOffline = Lutil.ActivationInputToString(input.LicenseKey,
                                                                        Lutil.GetHwId(),
                                                                        input.EmailId,
                                                                        true,
                                                                        null,
                                                                        false);
            return new ActivationTextOut() { ActivationKey = strActivationOffline };
        }


        /// <summary>
        /// Activate Licence Online
        /// </summary>            
        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures")]
        public async Task ActivateOnline(ActivationInfoIn input)
        {
            var client = new HttpClient();

            var activationInput = new ActivationTextOut()
            {
                ActivationKey = Lutil.ActivationInputToString(input.LicenseKey, Lutil.GetHwId(), input.EmailId, true, input.RecaptchaResponse, true)
            };

            // The endpoint comes from the "LMPUrl" app setting, with a built-in address used when
            // the setting is absent. The other online actions post to fixed addresses.
            string lmpUrl = Utils.TryGetAppSetting("LMPUrl", "https://licensing.example/api/Activation/Activate");
            var response = await client.PostAsJsonAsync(lmpUrl, activationInput);

            // Success is judged only by the ErrorMessage in the response body. When it is empty,
            // the returned Content replaces the activation file.
            var actOutput = await response.Content.ReadAsAsync<ActivationInfoOut>();

            if (!string.IsNullOrEmpty(actOutput.ErrorMessage)) { throw new SelbeLixOpError("Activation Error: " + actOutput.ErrorMessage); }

            BillingLicenseManager.ReplaceActivationFile(actOutput.Content);
        }

        /// <summary>
        /// Request Trial License Online
        /// </summary>            
        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures")]
        public async Task<string> RequestTrialLicense(TrialLicenseRequestIn input, string userName)
        {
            var client = new HttpClient();

            // The locally built trial license is sent together with the requester's contact
            // details, the hardware id and the userName query argument.
            var trialLicense = TrialLicenseBuilder.ConstructTrialLicense();
            var trialinput = new LicenseTextOut()
            {
                LicenseText = Lutil.TrialLicenseInputToString(input.CompanyName,
                                                                                input.EmailId,
                                                                                input.FirstName,
                                                                                input.LastName,
                                                                                input.Designation,
                                                                                input.ContactPhone,
                                                                                Lutil.GetHwId(),
                                                                                input.RedirectUrl,
                                                                                userName,
                                                                                input.RecaptchaResponse,
                                                                                true,
                                                                                trialLicense,
                                                                                true)
            };

            string lmpUrl = @"https://licensing.example/api/License/Create";
            var response = await client.PostAsJsonAsync(lmpUrl, trialinput);

            var actOutput = await response.Content.ReadAsAsync<TrialLicenseRequestOut>();

            // A failed request throws with the service's message. On success the file is replaced
            // only when Content is nonempty, and Message is returned either way. For example, a
            // successful reply with empty Content leaves the current file in place and still
            // returns Message.
            if (!actOutput.IsSuccess) { throw new SelbeLixOpError("Trial License Request Error: " + actOutput.Message); }

            if (!string.IsNullOrEmpty(actOutput.Content))
            {
                BillingLicenseManager.ReplaceActivationFile(actOutput.Content);
            }


            return actOutput.Message;
        }

        /// <summary>
        /// Confirm Email
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures")]
        public async Task<TrialLicenseInfoOut> ConfirmEmailForLicense(EmailConfirmationInfoIn input, string userName)
        {
            var client = new HttpClient();

            var emailConfirmationInput = new EmailConfirmationTextOut()
            {
                EmailConfirmationText = Lutil.EmailConfirmationInputToString(input.UserId,
                                                                                input.Code,
                                                                                input.RequestId,
                                                                                userName,
                                                                                Lutil.GetHwId(),
                                                                                true)
            };

            string lmpUrl = @"https://licensing.example/api/License/ConfirmEmail";
            var response = await client.PostAsJsonAsync(lmpUrl, emailConfirmationInput);

            var actOutput = await response.Content.ReadAsAsync<TrialLicenseInfoOut>();

            // Unlike the other online actions, a failed confirmation is handed back to the caller
            // instead of thrown, so the client must check IsSuccess and Message itself.
            if (!actOutput.IsSuccess)
            {
                return actOutput;
            }

            if (!string.IsNullOrEmpty(actOutput.Content))
            {
                BillingLicenseManager.ReplaceActivationFile(actOutput.Content);
            }

            // Content is cleared after it has been written, so the license text is not sent back
            // to the caller in the response.
            actOutput.Content = null;
            return actOutput;
        }

        /// <summary>
        /// Extend Trial License Online
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetEnabledFeatures")]  
        public async Task<string> ExtendTrialLicense(ActivationInfoIn input)
        {
            var client = new HttpClient();

            // The request is built the same way as in ActivateOnline, but the reply is read as
            // TrialLicenseRequestOut and handled like RequestTrialLicense.
            var activationInput = new ActivationTextOut()
            {
                ActivationKey = Lutil.ActivationInputToString(input.LicenseKey, Lutil.GetHwId(), input.EmailId, true, input.RecaptchaResponse, true)
            };

            string lmpUrl = @"https://licensing.example/api/License/Extend";
            var response = await client.PostAsJsonAsync(lmpUrl, activationInput);

            var actOutput = await response.Content.ReadAsAsync<TrialLicenseRequestOut>();

            if (!actOutput.IsSuccess) { throw new SelbeLixOpError("Error in extending License: " + actOutput.Message); }

            if (!string.IsNullOrEmpty(actOutput.Content))
            {
                BillingLicenseManager.ReplaceActivationFile(actOutput.Content);
            }

            return actOutput.Message;
        }

        /// <summary>
        /// The raw licensed feature list is returned without the app-settings adjustments made in
        /// GetEnabledFeatures. It is cached for 86400 seconds (one day), and no action here
        /// invalidates that cache.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public ProductFeatures GetProductFeatures()
        {
            // The repository is disposed when the using block ends, after GetEnabledFeatures has
            // built its result.
            using (var repo = this.RepoFactory.Create())
            {
                var service = new ProductLicenseService(true);
                return service.GetEnabledFeatures(repo);
            }
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public ProductFeatures GetEnabledFeatures()
        {
            // Unlike GetProductFeatures, this reads through GetBillingDbContext. Its 600-second
            // cache is cleared by every action that replaces the license file.
            using (var repo = GetBillingDbContext())
            {
                var service = new ProductLicenseService(true);
                ProductFeatures features = service.GetEnabledFeatures(repo);

                var appSettings = RPSettingsService.GetAppSettings<ProductFeaturesSettings>(repo, false);
                if (appSettings.IsPricingCatalogFeatureEnabled)
                {
                    // PricingCatalog is added only when its setting is on and a "Core" feature
                    // with a license is found. It copies Core's license type and expiration, so
                    // both end at the same time.
                    var pricingcatalogFeatures = features.GetEnabledFeatureIfExists("Core");
                    if (pricingcatalogFeatures?.License != null)
                    {
                        ProductFeature pricingcatalogFeature = new ProductFeature("PricingCatalog");
                        pricingcatalogFeature.License = new ProductFeatureLicense()
                        {
                            LicenseType = pricingcatalogFeatures.License.LicenseType,
                            Expiration = pricingcatalogFeatures.License.Expiration
                        };
                        features.EnabledFeatures.Add(pricingcatalogFeature);
                    }
                }

                // Each of these three settings removes one named feature when it is false, even if
                // the license enables that feature.
                if (!appSettings.IsPaymentGatewayFeatureEnabled)
                {
                    features.RemoveEnabledFeatureIfExists("PaymentGateway");
                }

                if (!appSettings.IsUserProfileFeatureEnabled)
                {
                    features.RemoveEnabledFeatureIfExists("UserProfile");
                }

                if (!appSettings.IsCSPFeatureEnabled)
                {
                    features.RemoveEnabledFeatureIfExists("CSPIntegration");
                }

                // VACIntegration is kept only when the "IsVacServiceEnabled" license setting
                // parses as true. A missing key leaves vacService false, and the feature is
                // removed.
                bool vacService = false;
                if (features.Settings.ContainsKey("IsVacServiceEnabled"))
                {
                    vacService = features.Settings["IsVacServiceEnabled"].TryParseBool(false);
                }

                if (!vacService)
                {
                    features.RemoveEnabledFeatureIfExists("VACIntegration");
                }

                return features;
            }
        }
    }
}
