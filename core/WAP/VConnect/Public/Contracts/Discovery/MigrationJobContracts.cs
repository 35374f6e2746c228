namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    // The migration job contracts the discovery models and the API client name. Only members a
    // caller reads are here; the job-specific inputs add theirs (DiscoverySchema, DiscoveryPublicModels).

    /// <summary>
    /// Base of every migration job input.
    /// </summary>
    public class MigrationJobInput
    {
    }

    /// <summary>
    /// Base of the migration jobs whose target is Azure.
    /// </summary>
    public class AzureMigrationJobInput : MigrationJobInput
    {
    }

    /// <summary>
    /// One virtual machine of a migration job: the names it gets on the target.
    /// </summary>
    public class VmMigrationJobConfig
    {
        public string TargetVmName { get; set; }

        public string OsDiskName { get; set; }
    }

    /// <summary>
    /// One SPF (Hyper-V) virtual machine of a migration job.
    /// </summary>
    public class SpfVmMigrationJobConfig : VmMigrationJobConfig
    {
    }

    /// <summary>
    /// A discovered database linked to a website, moved with it to Azure SQL.
    /// </summary>
    public class DatabaseToAzureMigrationJobConfig
    {
    }

    /// <summary>
    /// An address let through the target database's firewall.
    /// </summary>
    public class FirewallIpConfig
    {
    }

    /// <summary>
    /// The Azure network a migrated virtual machine joins.
    /// </summary>
    public class AzureNetworkParameters
    {
    }

    /// <summary>SPF (Hyper-V) virtual machines to Azure.</summary>
    public class SpfToAzureMigrationJobInput : AzureMigrationJobInput
    {
    }

    /// <summary>vCenter virtual machines to Azure.</summary>
    public class VCenterToAzureMigrationJobInput : AzureMigrationJobInput
    {
    }

    /// <summary>Discovered databases to Azure SQL.</summary>
    public class DatabaseToAzureMigrationJobInput : AzureMigrationJobInput
    {
    }

    /// <summary>A WAP website to an Azure website.</summary>
    public class WapToAzureWebsiteMigrationInput : AzureMigrationJobInput
    {
    }
}
