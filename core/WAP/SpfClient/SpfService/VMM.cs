namespace SelbeLix.WAP.SpfClient.SpfService {
    public partial class VMM : global::System.Data.Services.Client.DataServiceContext {
        public global::System.Data.Services.Client.DataServiceQuery<VolumeSignatureCatalog> VolumeSignatureCatalog {
            get {
                if ((this._VolumeSignatureCatalog == null)) {
                    this._VolumeSignatureCatalog = base.CreateQuery<VolumeSignatureCatalog>("VolumeSignatureCatalog");
                }
                return this._VolumeSignatureCatalog;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMTemplate> VMTemplates {
            get {
                if ((this._VMTemplates == null)) {
                    this._VMTemplates = base.CreateQuery<VMTemplate>("VMTemplates");
                }
                return this._VMTemplates;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VirtualNetworkAdapter> VirtualNetworkAdapters {
            get {
                if ((this._VirtualNetworkAdapters == null)) {
                    this._VirtualNetworkAdapters = base.CreateQuery<VirtualNetworkAdapter>("VirtualNetworkAdapters");
                }
                return this._VirtualNetworkAdapters;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VirtualSCSIAdapter> VirtualSCSIAdapters {
            get {
                if ((this._VirtualSCSIAdapters == null)) {
                    this._VirtualSCSIAdapters = base.CreateQuery<VirtualSCSIAdapter>("VirtualSCSIAdapters");
                }
                return this._VirtualSCSIAdapters;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ISO> ISOs {
            get {
                if ((this._ISOs == null)) {
                    this._ISOs = base.CreateQuery<ISO>("ISOs");
                }
                return this._ISOs;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<LogicalNetwork> LogicalNetworks {
            get {
                if ((this._LogicalNetworks == null)) {
                    this._LogicalNetworks = base.CreateQuery<LogicalNetwork>("LogicalNetworks");
                }
                return this._LogicalNetworks;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<Job> Jobs {
            get {
                if ((this._Jobs == null)) {
                    this._Jobs = base.CreateQuery<Job>("Jobs");
                }
                return this._Jobs;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<CapabilityProfile> CapabilityProfiles {
            get {
                if ((this._CapabilityProfiles == null)) {
                    this._CapabilityProfiles = base.CreateQuery<CapabilityProfile>("CapabilityProfiles");
                }
                return this._CapabilityProfiles;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<Cloud> Clouds {
            get {
                if ((this._Clouds == null)) {
                    this._Clouds = base.CreateQuery<Cloud>("Clouds");
                }
                return this._Clouds;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<KPSMetaData> KPSMetaData {
            get {
                if ((this._KPSMetaData == null)) {
                    this._KPSMetaData = base.CreateQuery<KPSMetaData>("KPSMetaData");
                }
                return this._KPSMetaData;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VirtualDiskDrive> VirtualDiskDrives {
            get {
                if ((this._VirtualDiskDrives == null)) {
                    this._VirtualDiskDrives = base.CreateQuery<VirtualDiskDrive>("VirtualDiskDrives");
                }
                return this._VirtualDiskDrives;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMCheckPoint> VMCheckPoints {
            get {
                if ((this._VMCheckPoints == null)) {
                    this._VMCheckPoints = base.CreateQuery<VMCheckPoint>("VMCheckPoints");
                }
                return this._VMCheckPoints;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ServiceTemplate> ServiceTemplates {
            get {
                if ((this._ServiceTemplates == null)) {
                    this._ServiceTemplates = base.CreateQuery<ServiceTemplate>("ServiceTemplates");
                }
                return this._ServiceTemplates;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<Service> Services {
            get {
                if ((this._Services == null)) {
                    this._Services = base.CreateQuery<Service>("Services");
                }
                return this._Services;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMShieldingData> VMShieldingData {
            get {
                if ((this._VMShieldingData == null)) {
                    this._VMShieldingData = base.CreateQuery<VMShieldingData>("VMShieldingData");
                }
                return this._VMShieldingData;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ComputerTierTemplate> ComputerTierTemplates {
            get {
                if ((this._ComputerTierTemplates == null)) {
                    this._ComputerTierTemplates = base.CreateQuery<ComputerTierTemplate>("ComputerTierTemplates");
                }
                return this._ComputerTierTemplates;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ComputerTier> ComputerTiers {
            get {
                if ((this._ComputerTiers == null)) {
                    this._ComputerTiers = base.CreateQuery<ComputerTier>("ComputerTiers");
                }
                return this._ComputerTiers;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<LibraryShare> LibraryShares {
            get {
                if ((this._LibraryShares == null)) {
                    this._LibraryShares = base.CreateQuery<LibraryShare>("LibraryShares");
                }
                return this._LibraryShares;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ApplicationHost> ApplicationHosts {
            get {
                if ((this._ApplicationHosts == null)) {
                    this._ApplicationHosts = base.CreateQuery<ApplicationHost>("ApplicationHosts");
                }
                return this._ApplicationHosts;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<ApplicationHostTemplate> ApplicationHostTemplates {
            get {
                if ((this._ApplicationHostTemplates == null)) {
                    this._ApplicationHostTemplates = base.CreateQuery<ApplicationHostTemplate>("ApplicationHostTemplates");
                }
                return this._ApplicationHostTemplates;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMNetwork> VMNetworks {
            get {
                if ((this._VMNetworks == null)) {
                    this._VMNetworks = base.CreateQuery<VMNetwork>("VMNetworks");
                }
                return this._VMNetworks;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<QuotaAndUsageComponent> QuotaAndUsageComponents {
            get {
                if ((this._QuotaAndUsageComponents == null)) {
                    this._QuotaAndUsageComponents = base.CreateQuery<QuotaAndUsageComponent>("QuotaAndUsageComponents");
                }
                return this._QuotaAndUsageComponents;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<StaticIPAddressPool> StaticIPAddressPools {
            get {
                if ((this._StaticIPAddressPools == null)) {
                    this._StaticIPAddressPools = base.CreateQuery<StaticIPAddressPool>("StaticIPAddressPools");
                }
                return this._StaticIPAddressPools;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMSubnet> VMSubnets {
            get {
                if ((this._VMSubnets == null)) {
                    this._VMSubnets = base.CreateQuery<VMSubnet>("VMSubnets");
                }
                return this._VMSubnets;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<HardwareProfile> HardwareProfiles {
            get {
                if ((this._HardwareProfiles == null)) {
                    this._HardwareProfiles = base.CreateQuery<HardwareProfile>("HardwareProfiles");
                }
                return this._HardwareProfiles;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<RunAsAccount> RunAsAccounts {
            get {
                if ((this._RunAsAccounts == null)) {
                    this._RunAsAccounts = base.CreateQuery<RunAsAccount>("RunAsAccounts");
                }
                return this._RunAsAccounts;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<BasicStatistics> BasicStatistics {
            get {
                if ((this._BasicStatistics == null)) {
                    this._BasicStatistics = base.CreateQuery<BasicStatistics>("BasicStatistics");
                }
                return this._BasicStatistics;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<CloudCapacity> CloudCapacities {
            get {
                if ((this._CloudCapacities == null)) {
                    this._CloudCapacities = base.CreateQuery<CloudCapacity>("CloudCapacities");
                }
                return this._CloudCapacities;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMNetworkGateway> VMNetworkGateways {
            get {
                if ((this._VMNetworkGateways == null)) {
                    this._VMNetworkGateways = base.CreateQuery<VMNetworkGateway>("VMNetworkGateways");
                }
                return this._VMNetworkGateways;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VPNConnection> VPNConnections {
            get {
                if ((this._VPNConnections == null)) {
                    this._VPNConnections = base.CreateQuery<VPNConnection>("VPNConnections");
                }
                return this._VPNConnections;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<NATConnection> NATConnections {
            get {
                if ((this._NATConnections == null)) {
                    this._NATConnections = base.CreateQuery<NATConnection>("NATConnections");
                }
                return this._NATConnections;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<NATRule> NATRules {
            get {
                if ((this._NATRules == null)) {
                    this._NATRules = base.CreateQuery<NATRule>("NATRules");
                }
                return this._NATRules;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<BGPPeer> BGPPeers {
            get {
                if ((this._BGPPeers == null)) {
                    this._BGPPeers = base.CreateQuery<BGPPeer>("BGPPeers");
                }
                return this._BGPPeers;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VPNNetworkRoute> VPNNetworkRoutes {
            get {
                if ((this._VPNNetworkRoutes == null)) {
                    this._VPNNetworkRoutes = base.CreateQuery<VPNNetworkRoute>("VPNNetworkRoutes");
                }
                return this._VPNNetworkRoutes;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMRoleSizeProfile> VMRoleSizeProfiles {
            get {
                if ((this._VMRoleSizeProfiles == null)) {
                    this._VMRoleSizeProfiles = base.CreateQuery<VMRoleSizeProfile>("VMRoleSizeProfiles");
                }
                return this._VMRoleSizeProfiles;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudService> CloudServices {
            get {
                if ((this._CloudServices == null)) {
                    this._CloudServices = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudService>("CloudServices");
                }
                return this._CloudServices;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudResource> CloudResource {
            get {
                if ((this._CloudResource == null)) {
                    this._CloudResource = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudResource>("CloudResource");
                }
                return this._CloudResource;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRole> VMRole {
            get {
                if ((this._VMRole == null)) {
                    this._VMRole = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRole>("VMRole");
                }
                return this._VMRole;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VM> VM {
            get {
                if ((this._VM == null)) {
                    this._VM = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VM>("VM");
                }
                return this._VM;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMDisk> VMRoleVMDisk {
            get {
                if ((this._VMRoleVMDisk == null)) {
                    this._VMRoleVMDisk = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMDisk>("VMRoleVMDisk");
                }
                return this._VMRoleVMDisk;
            }
        }

        public global::System.Data.Services.Client.DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMNic> VMRoleVMNic {
            get {
                if ((this._VMRoleVMNic == null)) {
                    this._VMRoleVMNic = base.CreateQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMNic>("VMRoleVMNic");
                }
                return this._VMRoleVMNic;
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVolumeSignatureCatalog(VolumeSignatureCatalog volumeSignatureCatalog) {
            base.AddObject("VolumeSignatureCatalog", volumeSignatureCatalog);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMTemplates(VMTemplate vMTemplate) {
            base.AddObject("VMTemplates", vMTemplate);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVirtualNetworkAdapters(VirtualNetworkAdapter virtualNetworkAdapter) {
            base.AddObject("VirtualNetworkAdapters", virtualNetworkAdapter);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVirtualSCSIAdapters(VirtualSCSIAdapter virtualSCSIAdapter) {
            base.AddObject("VirtualSCSIAdapters", virtualSCSIAdapter);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToISOs(ISO iSO) {
            base.AddObject("ISOs", iSO);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToLogicalNetworks(LogicalNetwork logicalNetwork) {
            base.AddObject("LogicalNetworks", logicalNetwork);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToJobs(Job job) {
            base.AddObject("Jobs", job);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCapabilityProfiles(CapabilityProfile capabilityProfile) {
            base.AddObject("CapabilityProfiles", capabilityProfile);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToClouds(Cloud cloud) {
            base.AddObject("Clouds", cloud);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToKPSMetaData(KPSMetaData kPSMetaData) {
            base.AddObject("KPSMetaData", kPSMetaData);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVirtualDiskDrives(VirtualDiskDrive virtualDiskDrive) {
            base.AddObject("VirtualDiskDrives", virtualDiskDrive);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMCheckPoints(VMCheckPoint vMCheckPoint) {
            base.AddObject("VMCheckPoints", vMCheckPoint);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToServiceTemplates(ServiceTemplate serviceTemplate) {
            base.AddObject("ServiceTemplates", serviceTemplate);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToServices(Service service) {
            base.AddObject("Services", service);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMShieldingData(VMShieldingData vMShieldingData) {
            base.AddObject("VMShieldingData", vMShieldingData);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToComputerTierTemplates(ComputerTierTemplate computerTierTemplate) {
            base.AddObject("ComputerTierTemplates", computerTierTemplate);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToComputerTiers(ComputerTier computerTier) {
            base.AddObject("ComputerTiers", computerTier);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToLibraryShares(LibraryShare libraryShare) {
            base.AddObject("LibraryShares", libraryShare);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToApplicationHosts(ApplicationHost applicationHost) {
            base.AddObject("ApplicationHosts", applicationHost);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToApplicationHostTemplates(ApplicationHostTemplate applicationHostTemplate) {
            base.AddObject("ApplicationHostTemplates", applicationHostTemplate);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMNetworks(VMNetwork vMNetwork) {
            base.AddObject("VMNetworks", vMNetwork);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToQuotaAndUsageComponents(QuotaAndUsageComponent quotaAndUsageComponent) {
            base.AddObject("QuotaAndUsageComponents", quotaAndUsageComponent);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToStaticIPAddressPools(StaticIPAddressPool staticIPAddressPool) {
            base.AddObject("StaticIPAddressPools", staticIPAddressPool);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMSubnets(VMSubnet vMSubnet) {
            base.AddObject("VMSubnets", vMSubnet);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToHardwareProfiles(HardwareProfile hardwareProfile) {
            base.AddObject("HardwareProfiles", hardwareProfile);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToRunAsAccounts(RunAsAccount runAsAccount) {
            base.AddObject("RunAsAccounts", runAsAccount);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToBasicStatistics(BasicStatistics basicStatistics) {
            base.AddObject("BasicStatistics", basicStatistics);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudCapacities(CloudCapacity cloudCapacity) {
            base.AddObject("CloudCapacities", cloudCapacity);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMNetworkGateways(VMNetworkGateway vMNetworkGateway) {
            base.AddObject("VMNetworkGateways", vMNetworkGateway);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVPNConnections(VPNConnection vPNConnection) {
            base.AddObject("VPNConnections", vPNConnection);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToNATConnections(NATConnection nATConnection) {
            base.AddObject("NATConnections", nATConnection);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToNATRules(NATRule nATRule) {
            base.AddObject("NATRules", nATRule);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToBGPPeers(BGPPeer bGPPeer) {
            base.AddObject("BGPPeers", bGPPeer);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVPNNetworkRoutes(VPNNetworkRoute vPNNetworkRoute) {
            base.AddObject("VPNNetworkRoutes", vPNNetworkRoute);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleSizeProfiles(VMRoleSizeProfile vMRoleSizeProfile) {
            base.AddObject("VMRoleSizeProfiles", vMRoleSizeProfile);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudServices(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudService cloudService) {
            base.AddObject("CloudServices", cloudService);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudResource(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudResource cloudResource) {
            base.AddObject("CloudResource", cloudResource);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRole(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRole vMRole) {
            base.AddObject("VMRole", vMRole);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVM(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VM vM) {
            base.AddObject("VM", vM);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleVMDisk(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMDisk vMRoleVMDisk) {
            base.AddObject("VMRoleVMDisk", vMRoleVMDisk);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleVMNic(SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMNic vMRoleVMNic) {
            base.AddObject("VMRoleVMNic", vMRoleVMNic);
        }
    }
}
