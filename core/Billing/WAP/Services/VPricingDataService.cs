/*
 * Service over the billing repository for metered resource prices and pricing profiles, covering
 * listing, create, update, delete, clone and JSON import and export. Every method creates its own
 * repository from the factory and disposes it at the end of a using block, and write paths call
 * SaveChanges before returning. When the build configuration reports WAP, construction loads app
 * settings from the repository and initialises WAPAdminHelper. DeletePricingProfile later gets a
 * helper from WAPAdminHelper to check plan quotas. Adding, cloning and importing a profile each
 * run the quota email check after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Constants = SelbeLix.WAP.Billing.Common.Settings.Constants;
using Microsoft.WindowsAzure.Management.Models;
using Newtonsoft.Json;

namespace SelbeLix.Billing.WAP.Services
{
    public class VPricingDataService
    {
        public static readonly string LogSourceName = "Service";
        /// <summary>
        /// Each method uses this factory to open a repository for the length of that one call.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _factory;

        public VPricingDataService(ISelbeLixBillingRepositoryFactory factory)
        {
            _factory = factory;

            // The settings read runs on every construction in a WAP build, so creating this
            // service opens a repository even when no method is called afterwards.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                InitWAPAdminHelper();
            }
        }

        void InitWAPAdminHelper()
        {
            IList<IAppSettingData> appSettings;

            using (var db = _factory.Create())
            {
                // ToList reads the settings while the repository is still open, because the using
                // block disposes it before CoreSettings is built.
                appSettings = db.GetAppSettings().ToList();
            }

            var settings = new CoreSettings(new SettingsReader(appSettings));

            if (settings != null)
            {
                WAPAdminHelper.InitWAPHelper(settings);
            }
        }

        public QueryResult<IMeteredResourcePricingData> ListPaginatedMeteredPricingData(int profileId, string providerName, bool isOnlyEnabled, Query gridOptions)
        {
            using (var db = _factory.Create())
            {
                // gridOptions is passed through unchanged, and the result is returned as the
                // repository produced it, with no ToList.
                return db.ListPaginatedMeteredPricingData(profileId, providerName, isOnlyEnabled, gridOptions);
            }
        }

        public IList<IMeteredResourcePricingData> ListMeteredPricingData()
        {
            using (var db = _factory.Create())
            {
                // The results are turned into a list inside the using block so they are read
                // before the repository is disposed; the overloads below do the same.
                return db.ListMeteredPricingData().ToList();
            }
        }

        public IList<IMeteredResourcePricingData> ListMeteredPricingData(string providerName, string serviceType)
        {
            using (var db = _factory.Create())
            {
                return db.ListMeteredPricingData(providerName, serviceType).ToList();
            }
        }

        public IList<IMeteredResourcePricingData> ListMeteredPricingData(string providerName, string serviceType, string meteredResourceName)
        {
            using (var db = _factory.Create())
            {
                return db.ListMeteredPricingData(providerName, serviceType, meteredResourceName).ToList();
            }
        }

        public IList<IMeteredResourcePricingData> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType)
        {
            using (var db = _factory.Create())
            {
                return db.ListFixedFeeAddOnMeterdPricing(profileId, serviceType).ToList();
            }
        }

        public IMeteredResourcePricingData GetMeteredPricingData(long id)
        {
            using (var db = _factory.Create())
            {
                return db.GetMeteredPricingData(id);
            }
        }

        public IMeteredResourcePricingData AddMeteredPricingData(IMeteredResourcePricingData pricingData)
        {
            using (var db = _factory.Create())
            {
                var data = db.AddMeteredPricingData(pricingData);
                db.SaveChanges();
                return data;
            }
        }

        public IMeteredResourcePricingData UpdateMeteredPricingData(IMeteredResourcePricingData pricingData)
        {
            using (var db = _factory.Create())
            {
                var data = db.UpdateMeteredPricingData(pricingData);
                db.SaveChanges();
                return data;
            }
        }

        public void UpdateAzureStackMeters(ImportMeterResourceIn pricingData)
        {
            using (var db = _factory.Create())
            {
                // If JsonContent is not valid JSON, the exception is thrown here, before the
                // import. SaveChanges is then never reached, so nothing is written.
                var meterResources = JsonConvert.DeserializeObject<List<MeteredResourcePriceJson>>(pricingData.JsonContent);
                db.ImportMeteredResources(pricingData.PricingprofileId, meterResources);
                db.SaveChanges();
            }
        }

        public void DeleteMeteredPricingData(long id)
        {
            using (var db = _factory.Create())
            {
                db.DeleteMeteredPricingData(id);
                db.SaveChanges();
            }
        }

        public IMeteredResourcePricingData CloneMeteredPricingData(long id)
        {
            using (var db = _factory.Create())
            {
                // The clone is built from the stored record through the MeteredResourcePricing
                // copy constructor.
                var original = db.GetMeteredPricingData(id);
                var newCopy = new MeteredResourcePricing(original);
                
                //this is clone, so make it new
                newCopy.Id = 0;
                // The name gets a suffix so the copy can be told apart, for example "Storage"
                // becomes "Storage_ChangeThis".
                newCopy.MeteredResourceDisplayName = newCopy.MeteredResourceDisplayName + "_ChangeThis";
                
                var data = db.AddMeteredPricingData(newCopy);
                db.SaveChanges();
                return data;
            }
        }

        public bool UpdateCSPMeteredPricingData(int pricingProfileId, List<CSPMeteredPricingDataIn> mrpData)
        {
            using (var db = _factory.Create())
            {
                var data = db.UpdateCSPMeteredPricingData(pricingProfileId, mrpData);
                db.SaveChanges();
                // The repository's boolean result is returned after SaveChanges has run.
                return data;
            }
        }

        public IList<IPricingProfileData> ListPricingProfileData()
        {
            using (var db = _factory.Create())
            {
                return db.ListPricingProfileData().ToList();
            }
        }

        public IPricingProfileData GetPricingProfileById(int id)
        {
            using (var db = _factory.Create())
            {
                return db.GetPricingProfileById(id);
            }
        }

        public IPricingProfileData AddPricingProfile(IPricingProfileData pricingData)
        {
            using (var db = _factory.Create())
            {
                var data = db.AddPricingProfile(pricingData);
                db.SaveChanges();

                // The quota check runs on the same repository after SaveChanges, so the new
                // profile is already stored when it runs.
                SendEmailNotificationForQuotaConsumption(db);
                return data;
            }
        }

        private void SendEmailNotificationForQuotaConsumption(ISelbeLixBillingRepository db)
        {
            //Check if email notification needs to be sent for maxusage for pricingprofiles
            var helper = new LicenseEmailNotificationHelper(db);
            // The check is for the quota named "MaxPricingProfiles", with null as its second
            // argument.
            helper.SendEmailNotificationForConsumedQuota("MaxPricingProfiles", null);
        }

        /// <summary>
        /// Runs three steps in order, each followed by its own SaveChanges. The profile update
        /// comes first, then minimum monthly fees are worked out from the updated profile the
        /// repository returned, and then one-time fees are updated only when
        /// AddOneTimeFeeForExistingSubs is true (it defaults to false).
        /// </summary>
        public IPricingProfileData UpdatePricingProfile(IPricingProfileData pricingData, bool AddOneTimeFeeForExistingSubs = false)
        {
            using (var db = _factory.Create())
            {
                var updatedPricingProfileData = db.UpdatePricingProfile(pricingData);
                db.SaveChanges();

                //Create subscription minimum monthly fees for all affected marketplace subscriptions
                db.AddOrUpdateMinimumMonthlyFeeForSubscriptions(updatedPricingProfileData);
                db.SaveChanges();

                if (AddOneTimeFeeForExistingSubs)
                {
                    //Update subscription since there can be a update of OneTime fee
                    db.UpdateOneTimeFeeForSubscriptions(updatedPricingProfileData);
                    db.SaveChanges();
                }

                return updatedPricingProfileData;
            }
        }

        public void SetExpiryDateForSubscription(int pricingProfileId)
        {
            using (var db = _factory.Create())
            {
                // The matching subscriptions are turned into a list first, so the loop runs over a
                // fixed set while each one is changed. A single SaveChanges then stores every new
                // expiry date together.
                var subscriptions = db.GetSubscriptions(s => s.PricingProfileId == pricingProfileId).ToList();
                foreach (var subscription in subscriptions)
                {
                    db.SetExpiryDateForSubscription(subscription);
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Deletion is blocked by either of two checks, and each throws SelbeLixOpError. The first
        /// is any subscription still using the profile. The second, in a WAP deployment, is any WAP
        /// plan whose "PricingProfileId" quota equals this id. Only after both checks pass are the
        /// profile and its base profile mappings removed in one save.
        /// </summary>
        public async Task DeletePricingProfile(int id)
        {
            using (var db = _factory.Create())
            {
                var associatedSubs = db.GetNumberOfSubscriptionsAssociatedWithPricingProfile(id);
                if (associatedSubs > 0)
                {
                    throw new SelbeLixOpError("Pricing Profile cannot be deleted. " +
                        $"{associatedSubs} subscriptions are associated with this Pricing Profile.");
                }

                if (RPSettingsService.IsWapDeployment())
                {
                    var helper = WAPAdminHelper.GetWAPHelper();
                    // All plan quotas named "PricingProfileId" for the registered service are
                    // fetched, then filtered here by comparing each value with the id.
                    var allPricingProfileRefs = await helper.GetPlanServiceQuotas(Constants.RegisteredServiceName,
                        "PricingProfileId");

                    var usedPlans = allPricingProfileRefs
                        .Where(p => p.QuotaValue.TryParseInt() == id)
                        .ToList();

                    if (usedPlans.Count > 0)
                    {
                        string errorMessageTemplate = "Pricing Profile cannot be deleted. " +
                            "{0} WAP Plans or Add-Ons are associated with this Pricing Profile. Plan Names: {1}";
                        string planNames = string.Join(", ", usedPlans.Select(p => p.PlanName));

                        // With id 7 used by plans Gold and Silver, the message ends "2 WAP Plans
                        // or Add-Ons are associated with this Pricing Profile. Plan Names: Gold,
                        // Silver".
                        throw new SelbeLixOpError(string.Format(errorMessageTemplate, usedPlans.Count, planNames));
                    }
                }

                db.DeletePricingProfile(id);
                // The profile's base profile mappings are removed in the same SaveChanges as the
                // profile itself.
                db.RemoveAllBaseProfiles(id);
                db.SaveChanges();
            }
        }

        public IPricingProfileData ClonePricingProfile(int id, string newDisplayName)
        {
            using (var db = _factory.Create())
            {
                var newPricingProfileId = db.ClonePricingProfile(id, newDisplayName);
                db.SaveChanges();

                // Cloning adds a profile, so the same quota email check as AddPricingProfile runs
                // after the save.
                SendEmailNotificationForQuotaConsumption(db);
                return newPricingProfileId;
            }
        }

        public List<string> GetPricingProfileProviderNames(int id)
        {
            using (var db = _factory.Create())
            {
                return db.GetPricingProfileProviderNames(id);
            }
        }

        /// <summary>
        /// The Id from the file is reset to 0 so the import always creates a new profile, and the
        /// supplied name replaces the one in the file. The profile and its resources are saved
        /// together. Any failure is logged and rethrown as SelbeLixOpError with the original
        /// message.
        /// </summary>
        public string ImportPricingProfile(PricingProfileImportIn input)
        {
            using (var db = _factory.Create())
            {
                try
                {
                    // JsonContent holds raw bytes, which are decoded as UTF-8 before being
                    // deserialized.
                    var jsonString = Encoding.UTF8.GetString(input.JsonContent);
                    var ppJsonData = JsonConvert.DeserializeObject<PricingProfileJson>(jsonString);

                    ((IPricingProfileData)ppJsonData).Id = 0;
                    ppJsonData.ProfileName = input.ProfileName;
                    var pricingData = db.AddPricingProfile(ppJsonData);

                    var meteredResources = ppJsonData.Resources;
                    var totalResourcesCreated = db.ImportMeteredResources(pricingData.Id, meteredResources);

                    db.SaveChanges();
                    SendEmailNotificationForQuotaConsumption(db);
                    // For example, "Imported Pricing Profile Retail (Id: 12) and its 30 Metered
                    // Resource Pricings." The count is the value ImportMeteredResources returned.
                    return $"Imported Pricing Profile {pricingData.ProfileName} (Id: {pricingData.Id}) " +
                            $"and its {totalResourcesCreated} Metered Resource Pricings.";
                }
                catch (Exception ex)
                {
                    var errorMessageTemplate = "Exception when importing Pricing Profile's Metered Resources from JSON.\n" +
                                                    "Exception:\n{0}";
                    // The full exception is logged, but the SelbeLixOpError thrown below carries
                    // only its message.
                    Log.WriteError(LogSourceName, errorMessageTemplate, ex);
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Mirrors ImportPricingProfile but keeps input.Id, so the existing profile is overwritten
        /// from the file and its resources are imported into it, all in one save. No quota email is
        /// sent. Failures are logged and rethrown the same way, with the same message text.
        /// </summary>
        public void UpdateImportedPricingProfile(PricingProfileImportIn input)
        {
            using (var db = _factory.Create())
            {
                try
                {
                    var jsonString = Encoding.UTF8.GetString(input.JsonContent);
                    var ppJsonData = JsonConvert.DeserializeObject<PricingProfileJson>(jsonString);

                    ((IPricingProfileData)ppJsonData).Id = input.Id;
                    ppJsonData.ProfileName = input.ProfileName;

                    db.UpdatePricingProfile(ppJsonData);

                    var meteredResources = ppJsonData.Resources;
                    db.ImportMeteredResources(input.Id, meteredResources);

                    db.SaveChanges();
                    return;
                }
                catch (Exception ex)
                {
                    var errorMessageTemplate = "Exception when importing Pricing Profile's Metered Resources from JSON.\n" +
                                                    "Exception:\n{0}";
                    Log.WriteError(LogSourceName, errorMessageTemplate, ex);
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a PricingProfileJson from the profile, its metered resources and its linked base
        /// profiles, serializes it, and returns it as UTF-8 bytes together with the profile's Id
        /// and name. Any exception, including the not-found SelbeLixOpError thrown inside the try,
        /// is caught below and rethrown as ApplicationException.
        /// </summary>
        public PricingProfileExportOut ExportPricingProfile(int id)
        {
            using (var db = _factory.Create())
            {
                try
                {
                    var pricingData = db.GetPricingProfileById(id);

                    if (pricingData == null)
                    {
                        throw new SelbeLixOpError("No such Pricing Profile found with Id: " + id);
                    }

                    // Each stored pricing record is converted to MeteredResourcePriceJson so it
                    // can be placed in the exported document.
                    var meteredResources = db.ListMeteredPricingData(id)
                                                .Select(p => new MeteredResourcePriceJson(p))
                                                .ToList();

                    // The base profiles are serialized to a JSON string on their own, so
                    // LinkedBaseProfiles is a string inside the exported JSON rather than a nested
                    // array.
                    var linkedBaseProfiles = JsonConvert.SerializeObject(db.GetBaseProfilesForId(id));

                    var ppJsonData = new PricingProfileJson(pricingData)
                    {
                        Resources = meteredResources,
                        LinkedBaseProfiles = linkedBaseProfiles
                    };
                    var jsonString = JsonConvert.SerializeObject(ppJsonData);

                    byte[] bytes = Encoding.UTF8.GetBytes(jsonString);
                    
                    return new PricingProfileExportOut()
                    {
                        Id = pricingData.Id,
                        Name = pricingData.ProfileName,
                        JsonContent = bytes
                    };
                }
                catch (Exception ex)
                {
                    var errorMessage = $"Exception when exporting Pricing Profile with Id {id}.\n" +
                                        $"Exception:\n{ex.Message}";
                    // The log gets the full exception text, while the ApplicationException thrown
                    // to the caller gets only errorMessage, which holds the exception's message.
                    var errorMessageWithException = $"{errorMessage}\nFull Exception:\n{ex}";

                    Log.WriteError(LogSourceName, errorMessageWithException);
                    throw new ApplicationException(errorMessage);
                }
            }
        }

        public List<BasePricingProfileMappingDataOut> GetAllActivePricingProfilesWithMapping()
        {
            using (var db = _factory.Create())
            {
                return db.GetAllActivePricingProfilesWithMapping(false);
            }
        }

        public List<BasePricingProfileDataOut> ShowEligiblePricingProfilesForId(int id)
        {
            using (var db = _factory.Create())
            {
                return db.ShowEligiblePricingProfilesForId(id);
            }
        }
    }
}
