namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery {
    using System.Collections.Generic;

    /// <summary>
    /// Input for SPF VM to Azure migration operation
    /// </summary>
    public class MigrateSpfVmToAzureMigrationInput
    {
        /// <summary>
        /// Provide the Id of this SPF Vm discovered resource
        /// </summary>
        public long SourceDiscoveredVmResourceId { get; set; }

        /// <summary>
        /// Provide the Id of the target Azure connection to use
        /// </summary>
        public int TargetPlatformConnectionId { get; set; }
    }

    /// <summary>
    /// Input for IIS Deploy operation
    /// </summary>
    public class IISToAzureWebsiteMigrationInput : AzureMigrationJobInput
    {
        /// <summary>
        /// Provide the Id of this IIS website
        /// </summary>
        public long SourceDiscoveredWebsiteResourceId { get; set; }

        /// <summary>
        /// Provide the new of this IIS website; if not provided; the target website name
        /// will be derived from the IIS website name
        /// </summary>
        public string TargetWebsiteName { get; set; }

        /// <summary>
        /// Provide the name of the Azure App Service Plan to which this website will be hosted
        /// </summary>
        public string TargetServerFarmName { get; set; }

        /// <summary>
        /// Provide the Sku name of the Azure App Service Plan to which this website will be hosted
        /// </summary>
        public string TargetServerFarmSkuName { get; set; }

        /// <summary>
        /// Provide the tier name of the Azure App Service Plan to which this website will be hosted
        /// </summary>
        public string TargetServerFarmTierName { get; set; }

        /// <summary>
        /// The Database linked to this Website with all the database connection details
        /// NOTE: A DiscoveredLinkedDbResource object must be configured in the target connection which maps
        /// to this source DiscoveredLinkedDbResource object
        /// </summary>
        public DatabaseToAzureMigrationJobConfig DiscoveredLinkedDbResource { get; set; }
    }

    /// <summary>
    /// Input for IIS Deploy operation
    /// </summary>
    public class IISToAzureWebsiteBulkMigrationInput : AzureMigrationJobInput
    {
        /// <summary>
        /// Provide the name of the default Azure App Service Plan to which the websites are going be hosted
        /// </summary>
        public string DefaultTargetServerFarm { get; set; }

        /// <summary>
        /// Provide the name of the Azure SQL Server to deploy the Database to
        /// </summary>
        public string DefaultTargetSqlServer { get; set; }

        /// <summary>
        /// Provide the Sku name of the ServerFarm; if not provided then the default from HostingEnviroment will be used
        /// </summary>
        public string DefaultSkuName { get; set; }

        /// <summary>
        /// Provide the Sku tier of the ServerFarm; if not provided then the default from HostingEnviroment will be used
        /// </summary>
        public string DefaultSkuTier { get; set; }

        /// <summary>
        /// Provide the username for the target platform. This username will be used for Azure SQL database for migration process.
        /// </summary>
        public string DefaultSqlServerUsername { get; set; }

        /// <summary>
        /// Provide the password for the target platform. This password will be used for Azure SQL database for migration process.
        /// </summary>
        public string DefaultSqlServerPassword { get; set; }

        /// <summary>
        /// Provide the target platform connection IP Address to be whitelisted in Azure SQL database to allow incoming connection
        /// </summary>
        public List<FirewallIpConfig> TargetDbFirewallConfig { get; set; }

        /// <summary>
        /// A list of discovered websites to deploy to Azure with their database
        /// </summary>
        public List<IISWebsiteAzureMigrationDef> Websites { get; set; }

        /// <summary>
        /// Both collections are created here so a bulk input built in code or deserialized without
        /// them reads as empty, not null. An empty Websites list means the job has no sites to
        /// move. An empty TargetDbFirewallConfig means no addresses are listed for the target
        /// database firewall. The Default* server farm, SQL server, SKU and credential values apply
        /// across every website in the list, while each IISWebsiteAzureMigrationDef may still give
        /// its own target name and connection id.
        /// </summary>
        public IISToAzureWebsiteBulkMigrationInput() {
            this.Websites = new List<IISWebsiteAzureMigrationDef>();
            this.TargetDbFirewallConfig = new List<FirewallIpConfig>();
        }
    }

    /// <summary>
    /// Input for IIS Migration with Custom Target Website Name.
    /// </summary>
    public class IISWebsiteAzureMigrationDef {
        /// <summary>
        /// Provide the target platform connection id for this migration job
        /// </summary>
        public string TargetPlatformConnectionId { get; set; }

        /// <summary>
        /// Provide the Id of this IIS website.
        /// </summary>
        public long DiscoveredWebsiteId { get; set; }

        /// <summary>
        /// Provide the name to this IIS to be seen as Azure Website. If not provided; the target website name
        /// will be derived from the IIS website name.
        /// </summary>
        public string TargetWebsiteName { get; set; }

        /// <summary>
        /// App Setting to be configured in target app. Leave empty if want to deploy with source app setting configuration.
        /// </summary>
        public List<KeyValuePair<string, string>> AppSettings { get; set; }

        /// <summary>
        /// The Database linked to this Website with all the database connection details
        /// NOTE: A DiscoveredLinkedDbResource object must be configured in the target connection which maps
        /// to this source DiscoveredLinkedDbResource object
        /// </summary>
        public List<DatabaseToAzureMigrationJobConfig> DiscoveredLinkedDbResources { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public IISWebsiteAzureMigrationDef() {
            // Both lists start empty so callers can add linked databases and settings without a
            // null check. An empty AppSettings list is the signal to deploy with the source app
            // settings, so leaving it empty is a meaningful choice and not a missing value. An
            // empty DiscoveredLinkedDbResources list means the website is moved without any linked
            // database. Unlike the single-site input, which holds at most one linked database,
            // this definition can carry several.
            this.DiscoveredLinkedDbResources = new List<DatabaseToAzureMigrationJobConfig>();
            this.AppSettings = new List<KeyValuePair<string, string>>();
        }

    }
}
