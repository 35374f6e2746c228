/*
 * Builds WCF REST clients for the web sites admin and cloud services of a Windows Azure Pack
 * deployment. The user-and-password overloads first get an ADFS token. They then use that token
 * with the admin management API to list resource providers and take the instance id of the
 * provider named "webspaces". The cloud id and token are passed on to the overloads that take them
 * directly. Each client address is the management URL, then the webspaces path, then the cloud id,
 * with "/webadmin" added for the admin client. Getting a token also replaces the process-wide
 * certificate validation callback.
 */
using Microsoft.Web.Hosting.Administration;
using Microsoft.Web.Hosting.Administration.Client;
using Microsoft.WindowsAzurePack.Samples;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Wap.ApiClient.Websites {
    public class WebsitesHelper {
        /// <summary>
        /// Path segment that sits between the endpoint URL and the cloud id in every client
        /// address.
        /// </summary>
        private const string AntaresRegisteredPath = "/services/webspaces/";

        public static WebAdminClient CreateWebAdminClient(string endpointUrl, string adfsEndpoint, string domainName, string userName, string password) {
            string token;
            string CloudId;
            GetAdfsTokenAndCloudId(endpointUrl, adfsEndpoint, domainName, userName, password, out token, out CloudId);
            return CreateWebAdminClient(endpointUrl, CloudId, token);
        }

        public static WebCloudClient CreateWebCloudClient(string endpointUrl, string adfsEndpoint, string domainName, string userName, string password) {
            string token;
            string CloudId;
            GetAdfsTokenAndCloudId(endpointUrl, adfsEndpoint, domainName, userName, password, out token, out CloudId);
            return CreateWebCloudClient(endpointUrl, CloudId, token);
        }



        public static WebAdminClient CreateWebAdminClient(string endpointUrl, string cloudId, string token) {
            var contract = ContractDescription.GetContract(typeof(IWebAdminService));
            var serviceEndpoint = GetServiceEndpoint(endpointUrl, contract, string.Format("{0}/webadmin", cloudId), token);
            return new WebAdminClient(serviceEndpoint);
        }

        public static WebCloudClient CreateWebCloudClient(string endpointUrl, string cloudId, string token) {
            var contract = ContractDescription.GetContract(typeof(IWebCloudService));
            var serviceEndpoint = GetServiceEndpoint(endpointUrl, contract, cloudId, token);
            return new WebCloudClient(serviceEndpoint);
        }

        /// <summary>
        /// Returns the instance ids of all matching providers, which may be an empty list. The
        /// token is already set by the time the list is fetched.
        /// </summary>
        public static List<string> GetAdfsTokenAndCloudIds(string endpointUrl, string adfsEndpoint, string domainName, string userName, string password, out string token) {
            token = GetAdfsToken(adfsEndpoint, domainName, userName, password);
            var client = new AdminManagementClient(new Uri(endpointUrl), new TokenMessageProcessingHandler(token));
            // Result blocks until the provider list arrives. ToLower makes the name match
            // case-insensitive, so "WebSpaces" also matches.
            var resources = client.ListResourceProvidersAsync(false).Result.Where(r => r.Name.ToLower() == "webspaces");
             List<string> CloudIds = new List<string>();
            CloudIds.AddRange( resources.Select(r => r.InstanceId));
            return CloudIds;
        }


        private static void GetAdfsTokenAndCloudId(string endpointUrl, string adfsEndpoint, string domainName, string userName, string password, out string token, out string cloudid) {
            token = GetAdfsToken(adfsEndpoint, domainName, userName, password);
            var client = new AdminManagementClient(new Uri(endpointUrl), new TokenMessageProcessingHandler(token));
            var resources = client.ListResourceProvidersAsync(false).Result.Where(r => r.Name.ToLower() == "webspaces");
             // Only the first matching provider is used, and any later matches are ignored.
             cloudid = resources.FirstOrDefault().InstanceId;
        }

        public static string GetAdfsToken(string adfsEndpoint, string domainName, string userName, string password) {
            // The callback is static on ServicePointManager, so it applies to every later HTTPS
            // connection in the process, not just the token request.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            return TokenIssuer.GetAdfsAuthToken(adfsEndpoint, domainName, userName, password);
        }

        #region Helper methods
        private static ServiceEndpoint GetServiceEndpoint(string endpointUrl, ContractDescription contractDescription, string addressPostfix, string token) {
            // Fails before any binding is built when the URL is null or empty.
            if (String.IsNullOrEmpty(endpointUrl)) {
                throw new InvalidOperationException("Endpoint is not specified.");
            }

            // Transport mode requires an https address. No client credential is set here because
            // the bearer token is added through the endpoint behaviors instead. Message size and
            // string content are both capped at 4096000.
            var binding = new WebHttpBinding {
                MaxReceivedMessageSize = 4096000,
                ReaderQuotas = { MaxStringContentLength = 4096000 },
                Security = {
                    Mode = WebHttpSecurityMode.Transport,
                    Transport = { ClientCredentialType = HttpClientCredentialType.None }
                }
            };

            // WebHttpBehavior makes the contract calls REST-style, and the inspector is given the
            // token.
            return new ServiceEndpoint(contractDescription, binding, new EndpointAddress(endpointUrl + AntaresRegisteredPath + addressPostfix)) { Behaviors = { new WebHttpBehavior(), new BearerTokenMessageInspector(token) } };
        }
        #endregion

        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
            // A certificate is accepted only when the SSL policy check reports no errors.
            return errors == SslPolicyErrors.None;
        }

    }

}
