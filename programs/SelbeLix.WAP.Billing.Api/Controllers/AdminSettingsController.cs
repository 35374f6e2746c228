/*
 * Serves the admin settings endpoints of the billing API: reading and saving settings groups with
 * their UI definitions, the resource-provider database settings and upgrade, and per-area settings
 * updates. Settings-group calls go through a SettingsGroupService built on each access from the
 * inherited RepoFactory and the request's output-cache provider. The per-area update methods
 * forward to one SettingsService that is created on first use and kept for the controller
 * instance. Saving the InvoicePdfSettings group first pushes currency and monthly-fee changes to
 * existing users and subscriptions, then saves.
 */
using SelbeLix.WAP.Billing.Api.Global;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Services.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebAPI.OutputCache;
using WebApi.OutputCache.Core.Cache;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AdminSettingsController : BillingCommonApiController
    {
        /// <summary>
        /// Backing field for the SettingsService property at the end of the class; null until that
        /// property is first read.
        /// </summary>
        private SettingsService _settingsService;
        /// <summary>
        /// Each read builds a fresh service, so one request that reads this several times uses
        /// several instances sharing the same RepoFactory and CacheProvider.
        /// </summary>
        private SelbeLix.Billing.WAP.Services.Settings.SettingsGroupService SGService {
            get {
                return new SelbeLix.Billing.WAP.Services.Settings.SettingsGroupService(this.RepoFactory, this.CacheProvider);
            }
        }

        private UserProfileService UPService {
            get {
                return new UserProfileService(this.RepoFactory);
            }
        }

        /// <summary>
        /// Looks up the output-cache provider registered in the Web API configuration for the
        /// current request and passes it to the services built here.
        /// </summary>
        private IApiOutputCache CacheProvider {
            get {
                return this.Configuration.CacheOutputConfiguration().GetCacheOutputProvider(this.Request);
            }
        }

        /// <summary>
        /// The server keeps this response for 600 seconds, so calls within that window return the
        /// cached list without running the loop below.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<SettingsGroupOut> GetSettingGroups()
        {
            // Keeps a repository context open for the whole loop and disposes it afterwards, even
            // when a lookup throws.
            using (this.RepoFactory.Create())
            {
                List<SettingsGroupOut> settingsGroupOutList = new List<SettingsGroupOut>();
                // For each group name, its details are fetched and only the Wizard part of its UI
                // definition is attached before the group is added to the list.
                foreach (string settingName in this.SGService.GetGroups())
                {
                    SettingsGroupOut groupDetails = this.SGService.GetGroupDetails(settingName);
                    SettingsGroupUIDef uiDefinition = this.SGService.GetUIDefinition(settingName);
                    groupDetails.SetUIDefinition(uiDefinition.Wizard);
                    settingsGroupOutList.Add(groupDetails);
                }
                return settingsGroupOutList;
            }
        }

        [HttpGet]
        public SettingsGroupUIDef GetSettingsGroupUIDefn(
          string groupName)
        {
            // A null, empty or whitespace-only name is rejected with 400 before the service is
            // called.
            if (string.IsNullOrWhiteSpace(groupName))
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NullInput);
            return this.SGService.GetUIDefinition(groupName);
        }

        [HttpGet]
        public string GetSettingGroupEntity(
          string groupName)
        {
            if (string.IsNullOrWhiteSpace(groupName))
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NullInput);
            // Returns the group's entity as a JSON string, not as a typed object.
            return this.SGService.GetEntityJson(groupName);
        }

        [HttpPut]
        public async Task SaveSettingsGroup(
          SettingsGroupIn settings)
        {
            if (settings == null)
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NullInput);

            // Only the InvoicePdfSettings group has side effects. Existing users' currency codes
            // and existing subscriptions' monthly fees are updated from the incoming settings
            // before anything is saved.
            if (settings.GroupName == "InvoicePdfSettings")
            {
                this.UPService.SetCurrencyCodeForExistingUsers(settings);

                this.UPService.UpdateMonthlyFeeExistingSubscriptions(settings);

                // Round-trips the entity through the typed class so that ApplyCurrencyCode is
                // stored as false whatever the client sent; the saved JSON is the class's
                // serialized form.
                var pdfSettings = JsonConvert.DeserializeObject<SelbeLix.WAP.Billing.Common.Settings.InvoicePdfSettings>(settings.EntityJson);

                pdfSettings.ApplyCurrencyCode = false;
                settings.EntityJson = JsonConvert.SerializeObject(pdfSettings);
            }
            await this.SGService.Save(settings);
        }

        [HttpGet]
        public SettingsUpdateOut GetDynamicUISettings(
          string settingsId)
        {
            if (string.IsNullOrWhiteSpace(settingsId))
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NullInput);
            // A new DynamicUISettingsService is built on each call, using the same repository
            // factory and cache provider as the group service.
            return new DynamicUISettingsService(this.RepoFactory, this.CacheProvider).GetDynamicUISettings(settingsId);
        }

        [HttpGet]
        public RPSettings GetRPDBSettings()
        {
            return DBSettingsHelper.GetDBSettings(this.RepoFactory);
        }

        [HttpPut]
        public RPSettings UpdateRPDBSettings(
          RPSettings newSettings)
        {
            // The deployment check runs before the null check, so outside a WAP deployment even a
            // null body gets NonWapDeploymentError.
            if (!RPSettingsService.IsWapDeployment())
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NonWapDeploymentError);
            if (newSettings == null)
                throw Utility.ThrowResponseException(this.Request, HttpStatusCode.BadRequest, ErrorMessages.NullInput);
            // Writes the new values to the default key-value store, then returns settings read
            // back through DBSettingsHelper instead of echoing the input.
            RPSettingsService.UpdateRPSettingsToDefaultKeyValueStore(newSettings);
            return DBSettingsHelper.GetSafeRPDBSettings();
        }

        [HttpGet]
        public UpgradeDBResult UpgradeRPDB()
        {
            // Initializes the context with automatic migration and seed data. Success and the
            // error text are taken from the context's flags after initialization.
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                context.Initialize(isAutoMigrate: true, isSeedData: true);
                return new UpgradeDBResult()
                {
                    IsSuccess = context.IsFullyInitialized,
                    ErrorMessage = context.InitializationErrorMessage
                };
            }
        }

        [HttpGet]
        public AdminSettingsGroup GetAdminSettingsGroup()
        {
            return SettingsService.GetAdminSettingsGroup();
        }

        /// <summary>
        /// After the update, the cached GetEnabledFeatures responses of AdminLicenseController and
        /// TenantController are dropped, so they reflect the new feature settings.
        /// </summary>
        [HttpPut]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(AdminLicenseController))]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(TenantController))]
        public void UpdateProductFeaturesSettings(ProductFeaturesSettings productFeaturesSettings)
        {
            SettingsService.UpdateProductFeaturesSettings(productFeaturesSettings);
        }

        [HttpPut]
        public void UpdateInvoicePdfSettings(InvoicePdfSettings invoicePdfSettings)
        {
            SettingsService.UpdateInvoicePdfSettings(invoicePdfSettings);
        }

        [HttpPut]
        public void UpdateNotificationsSettings(NotificationsSettings notificationsSettings)
        {
            SettingsService.UpdateNotificationsSettings(notificationsSettings);
        }

        [HttpPut]
        public void UpdateCspSettings(CspSettings cspSettings)
        {
            SettingsService.UpdateCspSettings(cspSettings);
        }

        [HttpPut]
        public void UpdateCspUsageRecordProcessorSettings(CspUsageRecordSettings cspUsageRecordProcessorSettings)
        {
            SettingsService.UpdateCspUsageRecordProcessorSettings(cspUsageRecordProcessorSettings);
        }

        [HttpPut]
        public void UpdateStripeSettings(StripeSettings stripeSettings)
        {
            SettingsService.UpdateStripeSettings(stripeSettings);
        }

        [HttpPut]
        public void UpdateDomainUserSettings(DomainUserSettings domianUserSettings)
        {
            SettingsService.UpdateDomainUserSettings(domianUserSettings);
        }

        [HttpPut]
        public void UpdateMiscSettings(MiscSettings miscSettings)
        {
            SettingsService.UpdateMiscSettings(miscSettings);
        }

        [HttpPut]
        public void UpdateAzureStackUsageCollectorSettings(AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
        {
            SettingsService.UpdateAzureStackUsageCollectorSettings(azureStackUsageCollectorSettings);
        }

        /// <summary>
        /// Adds an application setting through the shared SettingsService; as with the updates
        /// above, the controller does no validation of its own.
        /// </summary>
        [HttpPut]
        public void AddAppSetting(AppSettingInfo input)
        {
            SettingsService.AddAppSetting(input);
        }

        /// <summary>
        /// Created on the first read and reused for the rest of this controller instance. There is
        /// no locking here, unlike the lazy members of the base class.
        /// </summary>
        private SettingsService SettingsService
        {
            get
            {
                if (_settingsService == null)
                {
                    _settingsService = new SettingsService(RepoFactory);
                }
                return _settingsService;
            }
        }
    }
}
