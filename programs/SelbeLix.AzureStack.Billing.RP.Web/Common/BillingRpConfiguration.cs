/*
 * Exposes the billing resource provider's settings as static properties. Each one reads a single
 * key prefixed "BillingRp." through ConfigurationReader and gets its type from the reader method
 * it calls: GetString, GetUri or GetTimeSpan. Most properties call the reader on every access, so
 * they return whatever the reader yields at that moment. The two password properties are the
 * exception: they are read, passed through Base64Helpers.Decode once when the class is
 * initialized, and the result is kept.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    using System;
    using Microsoft.AzureStack.Configuration;

    public static class BillingRpConfiguration
    {
        public static string UsageStorageTableConnectionString
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.UsageStorageTableConnectionString");
            }
        }

        public static string UsageStorageQueueConnectionString
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.UsageStorageQueueConnectionString");
            }
        }

        public static Uri AdminAuthenticationMetadataEndpoint
        {
            get
            {
                return ConfigurationReader.GetUri("BillingRp.AdminAuthenticationMetadataEndpoint");
            }
        }

        public static Uri TenantAuthenticationMetadataEndpoint
        {
            get
            {
                return ConfigurationReader.GetUri("BillingRp.TenantAuthenticationMetadataEndpoint");
            }
        }

        /// <summary>
        /// Parsed by GetTimeSpan on each access, so the interval is never cached here.
        /// </summary>
        public static TimeSpan UsageDataCollectionInterval
        {
            get
            {
                return ConfigurationReader.GetTimeSpan("BillingRp.UsageDataCollectionInterval");
            }
        }

        public static string BillingMasRpEndpointUri
        {
            get {
                return ConfigurationReader.GetString("BillingRp.BillingMasRpEndpointUri");
            }
        }

        public static string BillingMainRpEndpointBaseUri
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.BillingMainRpEndpointBaseUri");
            }
        }

        public static string BillingMainRpEndpointUsername
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.BillingMainRpEndpointUsername");
            }
        }

        /// <summary>
        /// Unlike the getters above, this initializer runs only once, in the type initializer,
        /// before the class is first used. If reading or decoding throws, the runtime raises
        /// TypeInitializationException, and every later access to any member of
        /// BillingRpConfiguration then fails the same way, not just this property.
        /// </summary>
        public static string BillingMainRpEndpointPassword { get; } = Base64Helpers.Decode(ConfigurationReader.GetString("BillingRp.BillingMainRpEndpointPassword"));

        public static string AdminArmEndpoint
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.AdminArmEndpoint");
            }
        }

        public static string PortalEndpointSuffix
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.PortalEndpointSuffix");
            }
        }

        public static string AadTenantDirectoryName
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.AadTenantDirectoryName");
            }
        }

        public static string AadAdminUsername
        {
            get
            {
                return ConfigurationReader.GetString("BillingRp.AadAdminUsername");
            }
        }

        /// <summary>
        /// Initialized once alongside BillingMainRpEndpointPassword, and the stored value is the
        /// decoded setting. A failure here also breaks the whole class.
        /// </summary>
        public static string AadAdminPassword { get; } = Base64Helpers.Decode(ConfigurationReader.GetString("BillingRp.AadAdminPassword"));
    }
}
