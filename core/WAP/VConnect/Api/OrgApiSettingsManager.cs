/*
 * Looks up per-API-key organization settings in an Azure table whose address comes from app
 * configuration. Both Get overloads read the same three app settings and base64-decode one of them
 * into a table URI. They then filter rows by a partition key built from the constant provider name
 * plus the configured region and instance; the keyed overload also matches the row key. A missing
 * setting or a non-fatal failure yields null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Storage.Table;
using SelbeLix.WAP.VConnect.Api;
using System.Security.Cryptography;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Configuration;
using Microsoft.WindowsAzure.Storage;

namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// This class reads the API organization settings from table storage
    /// </summary>
    public class OrgApiSettingsManager
    {
        /// <summary>
        /// Used as the first partition-key segment in both queries in place of the configured
        /// service-provider setting, so rows must be stored under this literal name to be found.
        /// </summary>
        private const string DefaultServiceProviderName = "ServiceProvider";

        public OrgApiSettingsManager()
        {
        }

        /// <summary>
        /// Returns the first entity whose row key equals apiKey. Returns null when nothing matches,
        /// when the setting is missing or empty, or when a non-fatal exception occurs.
        /// </summary>
        public static ServiceProviderApiOrgSetting Get(string apiKey)
        {
            try
            {
                var serviceProviderName = ConfigurationManager.AppSettings[Constants.Settings.ServiceProviderName];
                var regionName = ConfigurationManager.AppSettings[Constants.Settings.RegionName];
                var serviceInstanceName = ConfigurationManager.AppSettings[Constants.Settings.ServiceInstanceName];

                if (!string.IsNullOrEmpty(serviceProviderName))
                {
                    // The setting must hold base64 text of a UTF-8 URI. Invalid base64 throws
                    // FormatException and a malformed URI throws UriFormatException; the catch
                    // turns either into a null result.
                    var settingsEncoded = Convert.FromBase64String(serviceProviderName);

                    var accountBlobUrl = new Uri(Encoding.UTF8.GetString(settingsEncoded));

                    var account = new CloudTable(accountBlobUrl);

                    var queryResult = account.CreateQuery<ServiceProviderApiOrgSetting>();

                    // ToList sends the filtered query to storage and buffers the rows, and
                    // FirstOrDefault then picks from that in-memory list.
                    return queryResult.Where(q => q.PartitionKey == ServiceProviderApiOrgSetting.GetPartitionKey(DefaultServiceProviderName, regionName, serviceInstanceName) &&
                                                  q.RowKey == apiKey).ToList().FirstOrDefault();

                }
            }
            catch (Exception ex)
            {
                // Only exceptions for which IsFatal returns true propagate; every other exception
                // is swallowed and control falls through to the null return.
                if (ex.IsFatal())
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns every entity in the partition, which is an empty list when the partition has no
        /// rows. Returns null when the setting is missing or a non-fatal error occurs, so callers
        /// must handle both cases.
        /// </summary>
        public static List<ServiceProviderApiOrgSetting> Get()
        {
            try
            {
                var serviceProviderName = ConfigurationManager.AppSettings[Constants.Settings.ServiceProviderName];
                var regionName = ConfigurationManager.AppSettings[Constants.Settings.RegionName];
                var serviceInstanceName = ConfigurationManager.AppSettings[Constants.Settings.ServiceInstanceName];

                if (!string.IsNullOrEmpty(serviceProviderName))
                {
                    var settingsEncoded = Convert.FromBase64String(serviceProviderName);

                    var accountBlobUrl = new Uri(Encoding.UTF8.GetString(settingsEncoded));

                    var account = new CloudTable(accountBlobUrl);

                    var queryResult = account.CreateQuery<ServiceProviderApiOrgSetting>();

                    return queryResult.Where(q => q.PartitionKey == ServiceProviderApiOrgSetting.GetPartitionKey(DefaultServiceProviderName, regionName, serviceInstanceName)).ToList();

                }
            }
            catch (Exception ex)
            {
                if (ex.IsFatal())
                {
                    throw;
                }
            }

            return null;
        }
    }


}
