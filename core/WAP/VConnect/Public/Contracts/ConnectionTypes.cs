namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Connection Type
    /// </summary>
    public enum ConnectionTypeEnum
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// VCenter.
        /// </summary>
        VCenter = 100,

        /// <summary>
        /// Azure.
        /// </summary>
        Azure = 200,

        /// <summary>
        /// SpfVm cloud
        /// </summary>
        SpfVmCloud = 300,

        /// <summary>
        /// AWS
        /// </summary>
        Aws = 400,

        /// <summary>
        /// OpenStack
        /// </summary>
        OpenStack = 500,

        /// <summary>
        /// Veeam
        /// </summary>
        Veeam = 600,

        /// <summary>
        /// Commvault
        /// </summary>
        Commvault = 700,

        /// <summary>
        /// Data Domain
        /// </summary>
        DataDomain = 800,

        /// <summary>
        /// SQL Server
        /// </summary>
        SqlServer = 900,

        /// <summary>
        /// WindowsServer
        /// </summary>
        WindowsServer = 15000,

        /// <summary>
        /// WAP Websites
        /// </summary>
        WapWebsites = 25100,

        /// <summary>
        /// File share (Isilon OneFS)
        /// </summary>
        FileShare = 26000,

        /// <summary>
        /// Any other connection type.
        /// </summary>
        Custom = 100000,

        /// <summary>
        /// Names the connection code also uses: vSphere is the vCenter connection, Spf the SPF VM cloud.
        /// </summary>
        VSphere = VCenter,

        Spf = SpfVmCloud,

        /// <summary>
        /// Cloudian object storage (the Azure VMs' backup target).
        /// </summary>
        Cloudian = 1000,

        /// <summary>
        /// The local connection CSP subscriptions are deployed through.
        /// </summary>
        CspSubscription = 28000
    }

    /// <summary>
    /// Deployment Template Type.
    /// </summary>
    public enum DeploymentTemplateTypeEnum
    {
        /// <summary>
        /// Create VM.
        /// </summary>
        CreateVm = 10,

        /// <summary>
        /// Delete VM.
        /// </summary>
        DeleteVm = 20,

        /// <summary>
        /// Create roles.
        /// </summary>
        CreateRoles = 30,

        /// <summary>
        /// Create multiple VMs.
        /// </summary>
        CreateBatchVms = 50,

        /// <summary>
        /// Any other deployment template type.
        /// </summary>
        Custom = 1000
    }

    /// <summary>
    /// Connection types of the Commvault platform connections (ProductLicenseService): the parent
    /// platform is the Commvault connection type; a backup-only connection has a type of its own.
    /// </summary>
    public enum PlatformType
    {
        CommVaultParentPlatform = ConnectionTypeEnum.Commvault,

        CommVaultBackupOnly = 701
    }
}
