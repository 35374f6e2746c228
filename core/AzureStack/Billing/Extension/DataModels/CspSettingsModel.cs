/*
 * Holds the CSP connection settings as plain strings: service, authority and Graph endpoints,
 * application id, domain, resource and redirect URLs, user credentials, application secret, and
 * market, language and culture values. No value is checked or converted here.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(CspSettingsModel), "BillingExtension.DataModels")]
    public sealed class CspSettingsModel
    {
        public string AuthenticationType { get; set; }

        public string DefaultAuthenticationType { get; set; }

        public string PartnerServiceApiEndpoint { get; set; }

        public string AuthenticationAuthorityEndpoint { get; set; }

        public string AzureActiveDirectoryGraphApiEndpoint { get; set; }

        public string AuthenticationApplicationId { get; set; }

        public string Domain { get; set; }

        public string ResourceUrl { get; set; }

        public string RedirectUrl { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Password and ApplicationSecret are stored as given, with no masking or encoding in this
        /// class.
        /// </summary>
        public string Password { get; set; }

        public string ApplicationSecret { get; set; }

        public string Market { get; set; }

        public string Language { get; set; }

        public string Culture { get; set; }
    }
}
