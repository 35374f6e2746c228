/*
 * Reads per-API-key organization settings from an Azure table whose address comes from app
 * settings, either one row by key or all rows for the configured region and service instance. Both
 * lookups build the same partition key through GetPartitionKey, so rows must have been written
 * with the same provider name, region and instance to be found.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SelbeLix.Billing.Services.Trisul
{
    public class OrgApiSettingsManager
    {
        public static ServiceProviderApiOrgSetting Get(string apiKey)
        {
            string SettingsStorageConnection = ConfigurationManager.AppSettings["HybrOrgSettingsStorageConnection"];
            string region = ConfigurationManager.AppSettings["HybrRegion"];
            string serviceInstanceName = ConfigurationManager.AppSettings["HybrServiceInstance"];
            // A missing or empty storage setting returns null rather than throwing; a missing
            // region or instance still builds a partition key, with that part left empty.
            if (!string.IsNullOrEmpty(SettingsStorageConnection))
            {
                // The setting holds the table address as Base64 of UTF-8 text; a value that is not
                // valid Base64 throws FormatException here.
                byte[] data = System.Convert.FromBase64String(SettingsStorageConnection);
                CloudTable table = new CloudTable(new Uri(UTF8Encoding.UTF8.GetString(data)));
                // The partition always uses "SelbeLixBilling" plus the configured region and
                // instance, so a key stored under another provider name is never found; returns
                // null when no row matches.
                return table.CreateQuery<ServiceProviderApiOrgSetting>().Where(d => d.PartitionKey == ServiceProviderApiOrgSetting.GetPartitionKey("SelbeLixBilling", region, serviceInstanceName) && d.RowKey == apiKey).ToList().FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// Returns every row in the configured partition, an empty list when there are none, and
        /// null rather than an empty list when the storage setting is absent.
        /// </summary>
        public static List<ServiceProviderApiOrgSetting> Get()
        {
            string SettingsStorageConnection = ConfigurationManager.AppSettings["HybrOrgSettingsStorageConnection"];
            string region = ConfigurationManager.AppSettings["HybrRegion"];
            string serviceInstanceName = ConfigurationManager.AppSettings["HybrServiceInstance"];
            if (!string.IsNullOrEmpty(SettingsStorageConnection))
            {
                byte[] data = System.Convert.FromBase64String(SettingsStorageConnection);
                CloudTable table = new CloudTable(new Uri(UTF8Encoding.UTF8.GetString(data)));
                return table.CreateQuery<ServiceProviderApiOrgSetting>().Where(d => d.PartitionKey == ServiceProviderApiOrgSetting.GetPartitionKey("SelbeLixBilling", region, serviceInstanceName)).ToList();
            }
            return null;
        }
    }
    /// <summary>
    /// Table row whose partition key is built from provider, region and instance, and whose row key
    /// equals the API key.
    /// </summary>
    public class ServiceProviderApiOrgSetting : TableEntity
    {
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string DbConnectionString { get; set; }
        public string ServiceProviderName { get; set; }
        public string RegionName { get; set; }
        public string ServiceInstanceName { get; set; }
        public bool IsDisabled { get; set; }

        public ServiceProviderApiOrgSetting()
        {
        }

        public ServiceProviderApiOrgSetting(string apiKey, string serviceProviderName, string regionName, string serviceInstanceName = null)
        {
            this.PartitionKey = ServiceProviderApiOrgSetting.GetPartitionKey(serviceProviderName, regionName, serviceInstanceName);
            this.RowKey= apiKey;
            this.ApiKey = apiKey;
            this.ServiceProviderName = serviceProviderName;
            this.RegionName= regionName;
            this.ServiceInstanceName= serviceInstanceName;
        }
        /// <summary>
        /// Joins the three parts with hyphens, treating null as empty: ("SelbeLixBilling", "west",
        /// null) gives "SelbeLixBilling-west-", which is what the constructor's default instance
        /// produces.
        /// </summary>
        public static string GetPartitionKey(string serviceProviderName, string regionName, string serviceInstanceName)
        {
            return serviceProviderName+"-"+regionName+"-"+serviceInstanceName;
        }
    }
}
