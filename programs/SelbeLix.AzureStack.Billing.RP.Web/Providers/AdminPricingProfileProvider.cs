/*
 * Gives the admin screens their pricing profile operations: listing, export, import, update,
 * delete, clone, and linking or unlinking base profiles. Most methods pass their arguments to one
 * admin client that the constructor builds from configuration and return its result. Some methods
 * combine several steps. GetPricingProfileWithId maps the matching profile into a view model and
 * then adds base profile data. UpdateMeteredResourcesAsync fetches meters over HTTP, keeps those
 * that match the selected provider and service pairs, and sends them as JSON. Two lookups use
 * their own HttpClient against the pricing repository endpoint rather than the admin client.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;    
    using System.Threading.Tasks;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    using System.Net.Http;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using SelbeLix.WAP.Billing.Common;
    using Newtonsoft.Json;
    using System.Data;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;

    internal class AdminPricingProfileProvider
    {
        /// <summary>
        /// Created once per provider instance and reused by every call that goes through the
        /// billing admin API.
        /// </summary>
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Reads the base URI, user name and password from BillingRpConfiguration when the provider
        /// is created, so each new provider picks up the current configuration values.
        /// </summary>
        internal AdminPricingProfileProvider()
        {
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            this.adminClient = new SelbeLixBillingAdminClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<CreatedOrUpdatedEntity<ResourceDefinition<GroupWideResourceIdentifier>>> CreateOrUpdatePricingProfileAsync(
           string subscriptionId,
           string location,
           string name,
           ResourceDefinition<GroupWideResourceIdentifier> resource)
        {
            var createdOrUpdatedEntity = new CreatedOrUpdatedEntity<ResourceDefinition<GroupWideResourceIdentifier>>() { Value = resource };
            return createdOrUpdatedEntity;
        }

        public async Task<List<PricingProfile>> ListPricingProfilesAsync()
        {
            return (await this.adminClient.ListPricingProfile()).ToList();
        }
        /// <summary>
        /// Collects the currency symbol of every listed profile and removes repeats, keeping
        /// first-seen order; for example, profiles in USD, EUR and USD give [USD, EUR].
        /// </summary>
        public async Task<List<string>> GetAvailableIsoCurrencySymbolsAsync()
        {  
            List<PricingProfile> pricingProfileList = await ListPricingProfilesAsync().ConfigureAwait(false);
            return pricingProfileList.Select(p => (p.ISOCurrencySymbol)).Distinct().ToList();
        }

        /// <summary>
        /// Blocks on the GET request and then on reading the body, and returns a dictionary whose
        /// values are lists of strings, parsed from the response content.
        /// </summary>
        public Dictionary<string, List<string>> GetPricingProfilesToServiceTypeDictAsync()
        {
            var client = new HttpClient();
            string get_meter_uri = "http://pricing-repository.example/api/MeteredResources/GetPricingProfilesWithServiceTypes";
            var response = client.GetAsync(get_meter_uri);
            response.Wait();
            return response.Result.Content.ReadAsAsync<Dictionary<string, List<string>>>().Result;
        }

        /// <summary>
        /// Loads all profiles and maps the first one whose Id equals pricingProfileId into a new
        /// model. UpdateBaseProfileInfoAsync then reads the model's BasePricingProfileIds, so it
        /// must run after the mapping step.
        /// </summary>
        public async Task<PricingProfileModel> GetPricingProfileWithId(int pricingProfileId)
        {
            var viewModel = new PricingProfileModel();
            List<PricingProfile> pricingProfileList = await ListPricingProfilesAsync().ConfigureAwait(false);
            DataMapper.Map(pricingProfileList.FirstOrDefault(pp => pp.Id == pricingProfileId), viewModel);
            await UpdateBaseProfileInfoAsync(viewModel, pricingProfileId);
            return viewModel;
        }

        public async Task<PricingProfileExportOut> ExportPricingProfileAsync(int pricingProfileId)
        {
            return await this.adminClient.ExportPricingProfileAsync(pricingProfileId);
        }

        /// <summary>
        /// Sends Id 0 with the name and raw file bytes as an import request, and returns the string
        /// the admin client gives back; UpdateProfileAsync sends the same request shape with an
        /// existing id instead.
        /// </summary>
        public async Task<string> ImportProfileAsync(string profileName, byte[] fileData)
        {
            var profileImportRequest = new PricingProfileImportIn
            {
                Id = 0,
                ProfileName = profileName,
                JsonContent = fileData
            };
            var stream = await this.adminClient.ImportPricingProfileAsync(profileImportRequest);
            return stream;
        }
        
         /// <summary>
         /// Takes entries in the form provider, separator, service type. It fetches the full meter
         /// list, keeps only the meters matching those pairs, serializes them to a JSON string and
         /// sends that with the profile id.
         /// </summary>
         public async Task UpdateMeteredResourcesAsync(int pricingProfileId, List<string> meteredResourcesList)   
        {
            var meteredResourcePriceJsonData = GetAllMetersFromCARepo();
            string meteredResourcePriceJson = JsonConvert.SerializeObject(FilterSelectedMeters(meteredResourcePriceJsonData, meteredResourcesList));
            var meteredResourceInput = new ImportMeterResourceIn()
            {
                PricingprofileId = pricingProfileId,
                JsonContent = meteredResourcePriceJson
            };
            await this.adminClient.UpdateAzureStackMeters(meteredResourceInput);
        }

        /// <summary>
        /// Runs synchronously: it waits on the GET request and then on parsing the body into
        /// MeteredResourcePriceJson items.
        /// </summary>
        private List<MeteredResourcePriceJson> GetAllMetersFromCARepo()
        {
            var client = new HttpClient();
            string get_meter_uri = "http://pricing-repository.example/api/MeteredResources/GetAllMeters";
            var response = client.GetAsync(get_meter_uri);
            response.Wait();
            return response.Result.Content.ReadAsAsync<List<MeteredResourcePriceJson>>().Result;
        }

        /// <summary>
        /// Output is grouped in the order of meteredResourcesList. If an entry appears twice, its
        /// matching meters are added twice, and an empty selection gives an empty list.
        /// </summary>
        private List<MeteredResourcePriceJson> FilterSelectedMeters(List<MeteredResourcePriceJson> meters, List<string> meteredResourcesList)
        {
            var meteredResourcePriceJsonList = new List<MeteredResourcePriceJson>();
            foreach (var mrp in meteredResourcesList)
            {
                // Each entry must give at least two parts when split on " _ ": part 0 is the
                // provider name and part 1 the service type. For example, "Compute _
                // VirtualMachines" matches meters with ProviderName "Compute" and ServiceType
                // "VirtualMachines".
                var splitResourceProvider = mrp.SplitX(new string[] { " _ " }).ToList();
                var providerName = splitResourceProvider[0];
                var serviceType = splitResourceProvider[1];
                var filteredMeters = meters.Where(p => p.ProviderName == providerName && p.ServiceType == serviceType).Select(p => p).ToList();
                meteredResourcePriceJsonList.AddRange(filteredMeters);
            }
            return meteredResourcePriceJsonList;
        }

        public async Task UpdateProfileAsync(int profileId, string profileName, byte[] fileData)
        {
            var profileUpdateRequest = new PricingProfileImportIn()
            {
                Id = profileId,
                ProfileName = profileName,
                JsonContent = fileData
            };
            await this.adminClient.UpdateImportedPricingProfileAsync(profileUpdateRequest);
        }

        /// <summary>
        /// Sets BasePricingProfileIds to null on the caller's own object before sending, so the
        /// request carries no base profile ids and the caller sees the cleared value afterwards.
        /// </summary>
        public async Task UpdateProfileDetailsAsync(PricingProfileIn pricingData)
        {
            pricingData.BasePricingProfileIds = null;
            await this.adminClient.UpdatePricingProfile(pricingData);
        }

        /// <summary>
        /// Only id is used: it is converted with TryParseInt and passed to the admin client, while
        /// subscriptionId and location are not read.
        /// </summary>
        public async Task DeletePricingProfileAsync(string subscriptionId, string location, string id)
        {
            await this.adminClient.DeletePricingProfile(id.TryParseInt());
        }
        
        /// <summary>
        /// Wraps each mapping record in a BasePricingProfileMappingDataModel, keeping the order of
        /// the list; an empty result gives an empty list.
        /// </summary>
        public async Task<List<BasePricingProfileMappingDataModel>> GetAllActivePricingProfilesWithMappingAsync()
        {
            List<BasePricingProfileMappingDataOut> basePricingProfileList = await adminClient.GetAllActivePricingProfilesWithMapping();
            List<BasePricingProfileMappingDataModel> basePricingProfileModelList = new List<BasePricingProfileMappingDataModel>();
            foreach (var basePricingProfile in basePricingProfileList)
            {
                var basePricingProfileModel = new BasePricingProfileMappingDataModel(basePricingProfile);
                basePricingProfileModelList.Add(basePricingProfileModel);
            }
            return basePricingProfileModelList;
        }

        public async Task<List<BasePricingProfileDataOut>> GetEligiblePricingProfilesForIdAsync(int profileId)
        {
            return await this.adminClient.ShowEligiblePricingProfilesForId(profileId);
        }

        /// <summary>
        /// LinkBaseProfileAsync and UnlinkBaseProfileAsync build the same profile and base profile
        /// mapping and differ only in the admin call they send it to.
        /// </summary>
        public async Task LinkBaseProfileAsync(int profileId, int baseProfileId)
        {
            var mapping = new BasePricingProfileMappingDataIn();
            mapping.ProfileId = profileId;
            mapping.BaseProfileId = baseProfileId;
            await this.adminClient.SetBaseProfile(mapping);
        }

        public async Task UnlinkBaseProfileAsync(int profileId, int baseProfileId)
        {
            var mapping = new BasePricingProfileMappingDataIn();
            mapping.ProfileId = profileId;
            mapping.BaseProfileId = baseProfileId;
            await this.adminClient.RemoveBaseProfile(mapping);
        }

        /// <summary>
        /// Passes the fixed name string "Change_Profile_Name" with the source id, and returns the
        /// profile the admin client creates.
        /// </summary>
        public async Task<PricingProfile> ClonePricingProfileAsync(int id)
        {
            return await this.adminClient.ClonePricingProfile(id, "Change_Profile_Name");
        }

        /// <summary>
        /// Chooses which base profile data to show. With no base ids on the model, it loads the
        /// eligible profiles and enables the selector. Otherwise it loads the already linked base
        /// data and disables the selector. In both cases Helper then copies the chosen list into
        /// the model.
        /// </summary>
        private async Task UpdateBaseProfileInfoAsync(PricingProfileModel pricingProfileModel, int pricingProfileId)
        {
            List<BasePricingProfileDataOut> dataOut = new List<BasePricingProfileDataOut>();
            if (pricingProfileModel.BasePricingProfileIds.IsNullOrEmpty())
            {
                var eligibleBaseProfileDataOut = await this.adminClient.ShowEligiblePricingProfilesForId(pricingProfileId);
                dataOut = eligibleBaseProfileDataOut;
                pricingProfileModel.IsDisableBaseProfileSelectOption = false;
            }
            else
            {
                var baseProfileDataOut = await this.adminClient.GetBaseProfileDataForId(pricingProfileId);
                dataOut = baseProfileDataOut;
                pricingProfileModel.IsDisableBaseProfileSelectOption = true;
            }
            Helper.GetBasePricingProfileDataOutModel(dataOut, pricingProfileModel);
            
        }
    }
}
