using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    /// <summary>
    /// Routes are attribute-based and all sit under the SelbeLix.Billing.Admin provider namespace;
    /// the subscriptionId and location segments are bound but most actions do not use them.
    /// </summary>
    public class AdminPricingProfilesController : System.Web.Http.ApiController
    {
        private readonly AdminPricingProfileProvider pricingProfileProvider;

        /// <summary>
        /// The constructor is internal, so instances have to be created by code inside this
        /// assembly that supplies the provider.
        /// </summary>
        internal AdminPricingProfilesController( AdminPricingProfileProvider pricingProfileProvider)
        {

            this.pricingProfileProvider = pricingProfileProvider;
 
        }

        /// <summary>
        /// Lists all pricing profiles.
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="location">String name of the location.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles")]
        public async Task<HttpResponseMessage> ListPricingProfilesAsync(string subscriptionId, string location)
        {
            // The subscriptionId and location from the route are not passed on, so the same list
            // is returned for every subscription and location.
            var pricingProfileList =  await pricingProfileProvider.ListPricingProfilesAsync().ConfigureAwait(false); 
            return Request.CreateResponse(HttpStatusCode.OK, pricingProfileList);
        }

        /// <summary>
        /// Lists the available ISO currency symbols.
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="location">String name of the location.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/getAvailableIsoCurrencyList")]
        public async Task<HttpResponseMessage> GetAvailableIsoCurrencySymbolsAsync(string subscriptionId, string location)
        {
            var pricingProfileList = await pricingProfileProvider.GetAvailableIsoCurrencySymbolsAsync().ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, pricingProfileList);
        }

        /// <summary>
        /// Gets the pricing profiles keyed by service type.
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="location">String name of the location.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/getPricingProfilesToServiceTypeDict")]
        public HttpResponseMessage GetPricingProfilesToServiceTypeDictAsync(string subscriptionId, string location)
        {
            // This call is not awaited, so whatever the provider method returns is what gets
            // serialized into the response.
            var pricingProfileList =  pricingProfileProvider.GetPricingProfilesToServiceTypeDictAsync();
            return Request.CreateResponse(HttpStatusCode.OK, pricingProfileList);
        }


        /// <summary>
        /// Gets an existing pricing profile.
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="location">String name of the location.</param>
        /// <param name="pricingProfileId">Pricing profile identifier.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}")]
        public async Task<HttpResponseMessage> GetPricingProfileAsync(string subscriptionId, string location, int pricingProfileId)
        {
            var responseBody = await pricingProfileProvider.GetPricingProfileWithId(pricingProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, responseBody);
        }


        /// <summary>
        /// Deletes an existing pricing profile.
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="locationName">String name of the location.</param>
        /// <param name="pricingProfileId">String that represents the pricing profile id.</param>
        /// <returns>Async task.</returns>
        [System.Web.Http.HttpDelete]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/pricingProfiles/{pricingProfileId}/deletePricingProfile")]
        public async Task<HttpResponseMessage> DeletePricingProfileAsync(string subscriptionId, string locationName, string pricingProfileId)
        {
            // The subscription, location and profile id are passed to the provider as raw strings;
            // no conversion or validation happens in this method.
            await pricingProfileProvider.DeletePricingProfileAsync(subscriptionId, locationName, pricingProfileId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Exports an existing pricing profile to a JSON file
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="pricingProfileId">Pricing profile identifier.</param>
        /// <returns>Async task.</returns>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/ExportToJson")]
        public async Task<HttpResponseMessage> ExportPricingProfileAsync(string subscriptionId, int pricingProfileId)
        {
            var pricingProfileExportData = await pricingProfileProvider.ExportPricingProfileAsync(pricingProfileId);
 
            // The exported JSON bytes are sent as they are, so the content type has to be set by
            // hand further down.
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(pricingProfileExportData.JsonContent)
            };

            // The file name is built from the exported Id and Name, for example Id 7 and Name
            // "Gold" give "PricingProfile-7-Gold.json".
            string profilePdfName = $"PricingProfile-{pricingProfileExportData.Id}-{pricingProfileExportData.Name}.json";
            // An attachment disposition makes a browser save the JSON as a file under that name
            // instead of showing it.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = profilePdfName };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return response;
        }

        /// <summary>
        /// Imports pricing profile from a JSON file
        /// </summary>
        /// <param name="subscriptionId">String guid that represents the subscription id of the current tenant.</param>
        /// <param name="pricingProfileId">Pricing profile identifier.</param>
        /// <returns>Async task.</returns>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/Import")]
        public async Task<HttpResponseMessage> ImportPricingProfile(string subscriptionId, string location, int pricingProfileId, string profileName)
        {
            // The upload is read outside the try block, so a 415 or 400 from
            // ReadBytesFromFileUpload reaches the client as that status and is not turned into
            // 500.
            var profileContent = await ReadBytesFromFileUpload();
            try
            {
                var response = await pricingProfileProvider.ImportProfileAsync(profileName, profileContent);
                return Request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch (Exception e)
            {
                // Any failure in the import is returned as 500 carrying only the exception
                // message; the pricingProfileId route value is not passed to the provider.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }


        [System.Web.Http.HttpPut]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/UpdateDetails")]
        public async Task<HttpResponseMessage> UpdateProfileDetails(string subscriptionId, string location, int pricingProfileId, PricingProfileIn pricingData)
        {
            // Only the body is passed on, so the pricingProfileId in the route does not pick which
            // profile is updated.
            await pricingProfileProvider.UpdateProfileDetailsAsync(pricingData);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// This route has a literal "mappedProfiles" segment where the single-profile route has
        /// {pricingProfileId}; it only works because the int parameter of GetPricingProfileAsync
        /// cannot bind that text.
        /// </summary>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/mappedProfiles")]
        public async Task<HttpResponseMessage> GetAllActivePricingProfileMappings(string subscriptionId, string location)
        {
            var activeProfiles = await pricingProfileProvider.GetAllActivePricingProfilesWithMappingAsync().ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, activeProfiles);
        }


        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/mappedProfiles")]
        public async Task<HttpResponseMessage> GetEligiblePricingProfilesForId(string subscriptionId, string location, int pricingProfileId)
        {
            // Returns the profiles that the provider considers eligible for the given profile id.
            var availableProfileList = await pricingProfileProvider.GetEligiblePricingProfilesForIdAsync(pricingProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, availableProfileList);
        }


        [System.Web.Http.HttpPut]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/linkBaseProfile/{baseProfileId}")]
        public async Task<HttpResponseMessage> LinkBaseProfile(string subscriptionId, string location, int pricingProfileId, int baseProfileId)
        {
            // The plain-text confirmation is sent only after the provider call finishes; if the
            // call throws, that text is never returned.
            await pricingProfileProvider.LinkBaseProfileAsync(pricingProfileId, baseProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, "Linked To Base Profile");
        }

        [System.Web.Http.HttpPut]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/unlinkBaseProfile/{baseProfileId}")]
        public async Task<HttpResponseMessage> UnlinkBaseProfile(string subscriptionId, string location, int pricingProfileId, int baseProfileId)
        {
            // Like linking, a confirmation string is returned with 200 once the provider call
            // completes.
            await pricingProfileProvider.UnlinkBaseProfileAsync(pricingProfileId, baseProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, "Unlinked Base Profile");
        }


        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/cloneProfile")]
        public async Task<HttpResponseMessage> ClonePricingProfile(string subscriptionId, string location, int pricingProfileId)
        {
            // Cloning is exposed through GET, so anything that repeats or prefetches this URL
            // creates another clone each time.
            var clonedPricingProfile = await pricingProfileProvider.ClonePricingProfileAsync(pricingProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, clonedPricingProfile);
        }

        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/pricingProfiles/{pricingProfileId}/UpdateMeteredResources")]
        public async Task<HttpResponseMessage> UpdateMeteredResources(string subscriptionId, string location, int pricingProfileId, List<string> meteredResourcesList)
        {
            // The list comes from the request body and is passed to the provider together with the
            // route's profile id.
            await pricingProfileProvider.UpdateMeteredResourcesAsync(pricingProfileId, meteredResourcesList);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Reads the uploaded file bytes from the multi-part MIME request.
        /// </summary>
        /// <returns>Task to read bytes from the MIME request.</returns>
        private async Task<byte[]> ReadBytesFromFileUpload()
        {
            // The upload must be multipart MIME; any other body is refused with 415 before
            // anything is buffered or sent to the provider.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new System.Web.Http.HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            // MultipartMemoryStreamProvider buffers every part in memory, so the whole upload is
            // held in memory before the first file part is picked out.
            MultipartMemoryStreamProvider provider = new MultipartMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            // Only the first part that carries a file name is returned; later file parts are
            // ignored.
            foreach (HttpContent content in provider.Contents)
            {
                // If the Content-Disposition is declared for the content part, check if the file name is specified. This is where the actual file's
                // bytes are available.
                if (!string.IsNullOrEmpty(content.Headers.ContentDisposition.FileName))
                {
                    return await content.ReadAsByteArrayAsync();
                }
            }

            // Reached when no part declares a file name, so a multipart body with only form fields
            // is answered with 400.
            throw new System.Web.Http.HttpResponseException(HttpStatusCode.BadRequest);
        }

    }

}
