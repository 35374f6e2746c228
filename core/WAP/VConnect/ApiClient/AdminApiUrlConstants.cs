/*
 * Builds the relative URL strings for an admin API from one base path supplied at construction.
 * Each property recomputes its string on every read by interpolating RegisteredPath or another
 * property, so nothing is cached and a change would show at once. Most URLs are RegisteredPath
 * plus "/" and a segment. The dashboard family is appended to UrlDashboardBase with no separator,
 * and some connection URLs nest under their parent connection URL, so editing a base property
 * moves every URL built on it.
 */
namespace SelbeLix.WAP.VConnect.ApiClient
{
    public class AdminApiUrlConstants
    {
        /// <summary>
        /// The path is stored as given, with no null check or trimming. A null path interpolates as
        /// empty, so UrlConfig would be "/Config". A path ending in "/" gives a doubled slash such
        /// as "base//Config".
        /// </summary>
        public AdminApiUrlConstants(string registeredPath)
        {
            this.RegisteredPath = registeredPath;
        }

        /// <summary>
        /// Root of nearly every URL below; only UrlUsageBase ignores it.
        /// </summary>
        public string RegisteredPath { get; }

        public string UrlVMTemplateDefs => $"{this.RegisteredPath}/vmtemplateDefs";

        /// <summary>
        /// Nests under UrlVMTemplateDefs, so a RegisteredPath of "admin/ext" gives
        /// "admin/ext/vmtemplateDefs/GetParamDef".
        /// </summary>
        public string UrlParamDefs => $"{this.UrlVMTemplateDefs}/GetParamDef";
        
        public string UrlParamSpecs => $"{this.RegisteredPath}/ParamSpecs";

        public string UrlAssets => $"{this.RegisteredPath}/Assets";

        public string UrlAuthoring => $"{this.RegisteredPath}/Authoring";

        /// <summary>
        /// Dashboard URLs add no "/" themselves because UrlDashboardBase already ends with one.
        /// With "admin/ext" this gives "admin/ext/dashboard/VSphereVMTemplates".
        /// </summary>
        public string UrlVSphereVMTemplates => $"{this.UrlDashboardBase}VSphereVMTemplates";

        public string UrlVSphereDatacenters => $"{this.UrlDashboardBase}VSphereDatacenters";

        public string UrlVirtualMachines => $"{this.UrlDashboardBase}VirtualMachines";

        public string UrlGetAllVirtualMachines => $"{this.UrlDashboardBase}GetAllVirtualMachines";

        public string UrlHostVirtualMachines => $"{this.UrlDashboardBase}HostVirtualMachines";

        public string UrlGetVMConsoleConnect => $"{this.UrlDashboardBase}GetVMConsoleConnectUrl";

        public string UrlUpdateVMConfig => $"{this.UrlDashboardBase}UpdateVMConfig";

        public string UrlGetVMDashboardDetails => $"{this.UrlDashboardBase}VMDashboardDetails";

        public string UrlGetUpdateVMOptions => $"{this.UrlDashboardBase}GetUpdateVMOptions";

        public string UrlDeleteVM => $"{this.UrlDashboardBase}DeleteVirtualMachine";

        public string UrlDownloadVMRDP => $"{this.UrlDashboardBase}downloadRDP";

        public string UrlGetAwsWindowsVMPassword => $"{this.UrlDashboardBase}GetAwsWindowsVMPassword";

        public string UrlDownloadAwsKeyPair => $"{this.UrlDashboardBase}DownloadAwsKeyPair";

        public string UrlDownloadConsoleConnect => $"{this.UrlDashboardBase}DownloadConsoleConnect";

        public string UrlVMScreenshot => $"{this.UrlDashboardBase}GetScreenShot";

        public string UrlResetVMState => $"{this.UrlDashboardBase}ResetVirtualMachineState";

        public string UrlRenewVMExpirationPeriod => $"{this.UrlDashboardBase}RenewVMExpirationPeriod";

        /// <summary>
        /// The literal segment is sent exactly as written here, including its letter case, so any
        /// edit changes the request path.
        /// </summary>
        public string UrlMigrateVmBetweenSubscriptions => $"{this.UrlDashboardBase}MigrateVmBetweenSUbscriptions";

        public string UrlVMPowerOperation => $"{this.UrlDashboardBase}VMPowerOperation";

        public string UrlExecuteCustomCommand => $"{this.UrlDashboardBase}ExecuteVMCustomCommand";

        public string UrlGetVMCustomCommandParams => $"{this.UrlDashboardBase}GetVMCustomCommandParameters";

        /// <summary>
        /// From here the URLs return to the RegisteredPath plus "/" plus segment form.
        /// </summary>
        public string UrlConfig => $"{this.RegisteredPath}/Config";

        public string UrlAdminSettings => $"{this.RegisteredPath}/settings";

        public string UrlLicense => $"{this.RegisteredPath}/license";

        public string UrlIpAddressPoolBase => $"{this.RegisteredPath}/IpAddressPool";

        public string UrlDeploymentsBase => $"{this.RegisteredPath}/deployments";

        public string UrlDiscoveryBase => $"{this.RegisteredPath}/discovery";

        public string UrlDiscoveredResourceBase => $"{this.RegisteredPath}/discoveredResources";

        public string UrlAssessmentBase => $"{this.RegisteredPath}/assessment";

        public string UrlMigrationBase => $"{this.RegisteredPath}/migration";

        public string UrlRequestManagement => $"{this.RegisteredPath}/RequestManagement";

        public string UrlResourceTemplates => $"{this.RegisteredPath}/resourceTemplates";

        public string UrlConnections => $"{this.RegisteredPath}/connections";

        public string UrlAzureConnections => $"{this.RegisteredPath}/azureConnections";

        public string UrlWindowsServerConnections => $"{this.RegisteredPath}/WindowsServerConnections";

        public string UrlAwsConnections => $"{this.RegisteredPath}/AwsConnections";

        public string UrlOpenStackConnections => $"{this.RegisteredPath}/OpenStackConnections";

        /// <summary>
        /// Builds on UrlOpenStackConnections, giving
        /// "{RegisteredPath}/OpenStackConnections/OpenStackVmTemplates".
        /// </summary>
        public string UrlOpenStackVmTemplates => $"{this.UrlOpenStackConnections}/OpenStackVmTemplates";

        public string UrlVeeamConnections => $"{this.RegisteredPath}/VeeamConnections";

        public string UrlCommvaultConnections => $"{this.RegisteredPath}/CommvaultConnections";

        public string UrlCustomConnections => $"{this.RegisteredPath}/CustomConnections";

        public string UrlDataDomainConnections => $"{this.RegisteredPath}/DataDomainConnections";

        public string UrlBackupJobs => $"{this.RegisteredPath}/Backups";

        public string UrlCallLogs => $"{this.RegisteredPath}/CallLogs";

        public string UrlOperationTemplates => $"{this.RegisteredPath}/OperationTemplates";

        public string UrlSpfVmCloudConnections => $"{this.RegisteredPath}/SpfVmCloudConnections";

        public string UrlSqlServerConnections => $"{this.RegisteredPath}/SqlServerConnections";

        /// <summary>
        /// This property and the next four all extend UrlSpfVmCloudConnections, so renaming that
        /// segment moves all five.
        /// </summary>
        public string UrlSpfVmVmmStamps => $"{this.UrlSpfVmCloudConnections}/SpfVmCloudStamps";

        public string UrlSpfVmCloudVmTemplates => $"{this.UrlSpfVmCloudConnections}/SpfVmCloudVmTemplates";

        public string UrlSpfVmCloudConnectionNetworks => $"{this.UrlSpfVmCloudConnections}/SpfVmCloudConnectionNetworks";

        public string UrlGetConfiguredSpfVmCloudNetworks => $"{this.UrlSpfVmCloudConnections}/GetConfiguredSpfVmCloudNetworks";

        public string UrlSpfVmCloudConfigureConnectionNetworks => $"{this.UrlSpfVmCloudConnections}/ConfigureSpfVmCloudNetworks";

        public string UrlAzure => $"{this.RegisteredPath}/azure";

        /// <summary>
        /// The trailing slash is what the dashboard properties rely on; removing it would fuse
        /// "dashboard" with the following segment, as in "dashboardDeleteVirtualMachine".
        /// </summary>
        public string UrlDashboardBase => $"{this.RegisteredPath}/dashboard/";

        public string UrlDataStores => $"{this.RegisteredPath}/datastores";
        
        public string UrlPolicies => $"{this.RegisteredPath}/Policies";

        /// <summary>
        /// Joins the dashboard family despite sitting among other URLs; it has the same form
        /// "{RegisteredPath}/dashboard/GetVMCustomProperties".
        /// </summary>
        public string UrlGetVMCustomProperties => $"{this.UrlDashboardBase}GetVMCustomProperties";

        public string UrlVSphereNetworks => $"{this.UrlDashboardBase}VSphereNetworks";

        /// <summary>
        /// Sits under UrlConnections, not the dashboard, while the vSphere network list two lines
        /// above comes from the dashboard base.
        /// </summary>
        public string UrlVSphereConfigureConnectionNetworks => $"{this.UrlConnections}/ConfigureNetworks";

        public string UrlVSphereDVSwitches => $"{this.UrlDashboardBase}VSphereDVSwitches";

        public string UrlVSphereConfigureConnectionDVSwitches => $"{this.UrlConnections}/ConfigureDVSwitches";

        /// <summary>
        /// This property and the next two extend UrlOpenStackConnections with a "/", unlike the
        /// dashboard form.
        /// </summary>
        public string UrlOpenStackConnectionNetworks => $"{this.UrlOpenStackConnections}/OpenStackConnectionNetworks";

        public string UrlGetConfiguredOpenStackNetworks => $"{this.UrlOpenStackConnections}/GetConfiguredOpenStackNetworks";

        public string UrlConfigureOpenStackConnectionNetworks => $"{this.UrlOpenStackConnections}/ConfigureOpenStackConnectionNetworks";

        /// <summary>
        /// This property and the next two nest under UrlAzureConnections, for example
        /// "{RegisteredPath}/azureConnections/ConfigureAzureConnectionNetworks".
        /// </summary>
        public string UrlAzureConnectionNetworks => $"{this.UrlAzureConnections}/AzureConnectionNetworks";

        public string UrlGetConfiguredAzureConnectionNetworks => $"{this.UrlAzureConnections}/GetConfiguredAzureConnectionsNetworks";

        public string UrlConfigureAzureConnectionNetworks => $"{this.UrlAzureConnections}/ConfigureAzureConnectionNetworks";

        /// <summary>
        /// Two separate subscription bases exist. This one uses the "subscriptions" segment, and
        /// the next uses "TenantSubscriptions".
        /// </summary>
        public string UrlWapSubscriptionsBase => $"{this.RegisteredPath}/subscriptions";

        public string UrlSubscriptionsBase => $"{this.RegisteredPath}/TenantSubscriptions";

        public string UrlNamedQuotas => $"{this.RegisteredPath}/NamedQuotas";

        /// <summary>
        /// A fixed root-relative path that does not use RegisteredPath, so it stays "/usage"
        /// whatever path the instance was built with.
        /// </summary>
        public string UrlUsageBase => "/usage";
    }
}
