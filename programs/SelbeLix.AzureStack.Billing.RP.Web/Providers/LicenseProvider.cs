/*
 * Wraps licensing operations against the billing main RP endpoint. An admin client is created once
 * in the constructor. A tenant client is rebuilt on every read of tenantClient, taking its tenant
 * id from the x-ms-client-principal-name header of the current HTTP request. The feature queries
 * return the client's result directly and let exceptions propagate. The upload, activation,
 * extension and trial calls catch every exception and report it in a ResponseInfo with status 500.
 * On success they return status 200, with either "success" or the client's returned string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using System.Net;
using SelbeLix.WAP.Billing.Common;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    class LicenseProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;
        /// <summary>
        /// A new client is built on each access and depends on HttpContext.Current, which is null
        /// outside a request thread. If the header is absent GetValues returns null and the tenant
        /// id passed on is null.
        /// </summary>
        private SelbeLixBillingTenantClient tenantClient
        {
            get
            {

                var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
                var tenantId = System.Web.HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name")?.FirstOrDefault();
                return new SelbeLixBillingTenantClient(baseUri,
                    BillingRpConfiguration.BillingMainRpEndpointUsername,
                    BillingRpConfiguration.BillingMainRpEndpointPassword, tenantId);
            }
        }
        internal LicenseProvider()
        {
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            adminClient = new SelbeLixBillingAdminClient(baseUri,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<ProductFeatures> GetEnabledFeaturesAsync()
        {
            return await adminClient.GetEnabledFeatures();
        }

        public async Task<ProductFeatures> GetEnabledFeaturesForTenantAsync(string subscriptionId,string userId)
        {
            return await tenantClient.GetEnabledFeaturesForTenant(subscriptionId,userId);
        }

        /// <summary>
        /// Both arguments default to null and travel unchanged in an ActivationInfoIn.
        /// </summary>
        public async Task<ActivationTextOut> GenerateActivationTextAsync(string licenseKey = null, string mailId = null)
        {
            return await adminClient.GenerateActivationText(new ActivationInfoIn{LicenseKey=licenseKey,EmailId=mailId});
        }

        public async Task<ResponseInfo> UploadActivationFileAsync(Dictionary<string, sbyte> fileContents)
        {
            var response=new ResponseInfo();
            // Going through object lets the runtime treat the sbyte array as a byte array with the
            // same bits, so -1 reads as 255. Bytes follow the dictionary's value enumeration order
            // and the keys are ignored.
            var content =(byte[])(object) fileContents.Values.ToArray();
            try
            {
                await adminClient.UploadActivationFile(new UploadFileContent{Content=content});
                // On success the caller sees the literal "success" with 200; on failure the
                // exception message with 500.
                response.ResponseString = "success";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                response.ResponseString = ex.Message;
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        public async Task<ResponseInfo> ActivateLicenseOnlineAsync(ActivationInfoIn licenseInfo)
        {
            var response=new ResponseInfo();
            try
            {
                await adminClient.ActivateOnline(licenseInfo);
                response.ResponseString = "success";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                response.ResponseString = ex.Message;
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        public async Task<ResponseInfo> ExtendLicenseAsync(ActivationInfoIn licenseInfo)
        {
            var response = new ResponseInfo();
            try
            {
                // Unlike upload and online activation, the success text here is whatever string
                // the client returns.
                response.ResponseString = await adminClient.ExtendTrialLicense(licenseInfo);
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                response.ResponseString = ex.Message;
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        public async Task<ResponseInfo> RequestTrialLicenseAsync(TrialLicenseRequestIn requestInfo, string username)
        {
            var response = new ResponseInfo();
            try
            {
                // The username is passed to the client alongside the request; the response mirrors
                // ExtendLicenseAsync.
                response.ResponseString = await adminClient.RequestTrialLicense(requestInfo, username);
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                response.ResponseString = ex.Message;
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }
    }
}
