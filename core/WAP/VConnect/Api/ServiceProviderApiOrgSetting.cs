/*
 * Maps one API key's organization settings to an Azure table row. The partition key groups rows by
 * provider, region and instance, and the row key is the API key, so each key is unique within a
 * partition. TableEntity writes and reads the public get/set properties as table columns, and the
 * parameterless constructor lets the storage client build instances when reading rows.
 */
using SelbeLix.WAP.VConnect.DataContracts;
using Microsoft.WindowsAzure.Storage.Table;

namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// This class has ServiceProvider to the Azure Table storage mapping
    /// </summary>
    public class ServiceProviderApiOrgSetting : TableEntity
    {
        private string _apiKey;      

        private string _apiSecret;

        private string _dbConnectionString;

        private string _serviceProviderName;

        private string _regionName;

        private string _serviceInstanceName;

        private bool _isDisabled;

        /// <summary>
        /// Required by the table client, which creates the entity first and then fills its
        /// properties from the returned row.
        /// </summary>
        public ServiceProviderApiOrgSetting()
        {

        }

        /// <summary>
        /// Sets PartitionKey and RowKey together with the matching properties, but only once. Later
        /// changes to ApiKey or to the name properties do not update the keys, so the stored row
        /// would still use the original values.
        /// </summary>
        public ServiceProviderApiOrgSetting(string apiKey, string serviceProviderName, string regionName, string serviceInstanceName = null)
        {
            PartitionKey = GetPartitionKey(serviceProviderName, regionName, serviceInstanceName);
            RowKey = apiKey;
            this.ApiKey = apiKey;

            ServiceProviderName = serviceProviderName;
            RegionName = regionName;
            ServiceInstanceName = serviceInstanceName;
        }


        public string ApiKey
        {
            get
            {
                return _apiKey;
            }
            set
            {
                _apiKey = value;
            }
        }

        public string ApiSecret
        {
            get
            {
                return _apiSecret;
            }
            set
            {
                _apiSecret = value;
            }
        }

        public string DbConnectionString
        {
            get
            {
                return _dbConnectionString;
            }
            set
            {
                _dbConnectionString = value;
            }
        }

        public string ServiceProviderName
        {
            get
            {
                return _serviceProviderName;
            }
            set
            {
                _serviceProviderName = value;
            }
        }

        public string RegionName
        {
            get
            {
                return _regionName;
            }
            set
            {
                _regionName = value;
            }
        }

        public string ServiceInstanceName
        {
            get
            {
                return _serviceInstanceName;
            }
            set
            {
                _serviceInstanceName = value;
            }
        }

        /// <summary>
        /// Stored with the row, but neither Get overload in the manager filters on it; callers
        /// decide what a disabled entry means.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }
            set
            {
                _isDisabled = value;
            }
        }

        /// <summary>
        /// Joins the three parts with hyphens: ("ServiceProvider", "east", "a") gives
        /// "ServiceProvider-east-a". A null instance interpolates as empty and gives
        /// "ServiceProvider-east-". Writers and queries must use this same formula, or lookups will
        /// miss the rows.
        /// </summary>
        public static string GetPartitionKey(string serviceProviderName, string regionName, string serviceInstanceName)
        {
            return $"{serviceProviderName}-{regionName}-{serviceInstanceName}";
        }
    }


}
