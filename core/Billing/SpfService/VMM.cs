namespace SelbeLix.Billing.SpfService
{
    public partial class VMM : global::System.Data.Services.Client.DataServiceContext
    {
        /// <summary>
        /// There are no comments for LogicalNetworks in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToLogicalNetworks(LogicalNetwork logicalNetwork)
        {
            // AddObject only starts tracking the entity in the Added state. Nothing is sent to the
            // service until SaveChanges is called on this context. Passing null, or an entity this
            // context already tracks, throws instead of adding it a second time.
            base.AddObject("LogicalNetworks", logicalNetwork);
        }
        /// <summary>
        /// There are no comments for Jobs in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToJobs(Job job)
        {
            // A Job added here is posted to the "Jobs" set on the next SaveChanges. Until then,
            // its server-generated values are not filled in.
            base.AddObject("Jobs", job);
        }
        /// <summary>
        /// There are no comments for CapabilityProfiles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToCapabilityProfiles(CapabilityProfile capabilityProfile)
        {
            base.AddObject("CapabilityProfiles", capabilityProfile);
        }
        /// <summary>
        /// There are no comments for Clouds in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToClouds(Cloud cloud)
        {
            // Adding a Cloud does not add any related entities reachable from it. Each related
            // entity needs its own AddTo call, or a link, before SaveChanges.
            base.AddObject("Clouds", cloud);
        }
        /// <summary>
        /// There are no comments for VirtualDiskDrives in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVirtualDiskDrives(VirtualDiskDrive virtualDiskDrive)
        {
            base.AddObject("VirtualDiskDrives", virtualDiskDrive);
        }
        /// <summary>
        /// There are no comments for VMCheckPoints in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMCheckPoints(VMCheckPoint vMCheckPoint)
        {
            base.AddObject("VMCheckPoints", vMCheckPoint);
        }
        /// <summary>
        /// There are no comments for ServiceTemplates in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToServiceTemplates(ServiceTemplate serviceTemplate)
        {
            base.AddObject("ServiceTemplates", serviceTemplate);
        }
        /// <summary>
        /// There are no comments for Services in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToServices(Service service)
        {
            base.AddObject("Services", service);
        }
        /// <summary>
        /// There are no comments for ComputerTierTemplates in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToComputerTierTemplates(ComputerTierTemplate computerTierTemplate)
        {
            base.AddObject("ComputerTierTemplates", computerTierTemplate);
        }
        /// <summary>
        /// There are no comments for ComputerTiers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToComputerTiers(ComputerTier computerTier)
        {
            base.AddObject("ComputerTiers", computerTier);
        }
        /// <summary>
        /// There are no comments for LibraryShares in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToLibraryShares(LibraryShare libraryShare)
        {
            base.AddObject("LibraryShares", libraryShare);
        }
        /// <summary>
        /// There are no comments for ApplicationHosts in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToApplicationHosts(ApplicationHost applicationHost)
        {
            base.AddObject("ApplicationHosts", applicationHost);
        }
        /// <summary>
        /// There are no comments for ApplicationHostTemplates in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToApplicationHostTemplates(ApplicationHostTemplate applicationHostTemplate)
        {
            base.AddObject("ApplicationHostTemplates", applicationHostTemplate);
        }
        /// <summary>
        /// There are no comments for VMNetworks in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMNetworks(VMNetwork vMNetwork)
        {
            base.AddObject("VMNetworks", vMNetwork);
        }
        /// <summary>
        /// There are no comments for QuotaAndUsageComponents in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToQuotaAndUsageComponents(QuotaAndUsageComponent quotaAndUsageComponent)
        {
            // Quota and usage components are added in the same way as other entities. Billing
            // figures derived from them reach the service only once SaveChanges succeeds.
            base.AddObject("QuotaAndUsageComponents", quotaAndUsageComponent);
        }
        /// <summary>
        /// There are no comments for StaticIPAddressPools in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToStaticIPAddressPools(StaticIPAddressPool staticIPAddressPool)
        {
            base.AddObject("StaticIPAddressPools", staticIPAddressPool);
        }
        /// <summary>
        /// There are no comments for VMSubnets in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMSubnets(VMSubnet vMSubnet)
        {
            base.AddObject("VMSubnets", vMSubnet);
        }
        /// <summary>
        /// There are no comments for HardwareProfiles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToHardwareProfiles(HardwareProfile hardwareProfile)
        {
            base.AddObject("HardwareProfiles", hardwareProfile);
        }
        /// <summary>
        /// There are no comments for RunAsAccounts in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToRunAsAccounts(RunAsAccount runAsAccount)
        {
            // A RunAsAccount is tracked in memory until it is saved. Whatever values it carries
            // are serialised into the request that SaveChanges sends.
            base.AddObject("RunAsAccounts", runAsAccount);
        }
        /// <summary>
        /// There are no comments for BasicStatistics in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToBasicStatistics(BasicStatistics basicStatistics)
        {
            // "BasicStatistics" is both the set name and the type name. Its set name is not
            // pluralised further.
            base.AddObject("BasicStatistics", basicStatistics);
        }
        /// <summary>
        /// There are no comments for CloudCapacities in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudCapacities(CloudCapacity cloudCapacity)
        {
            // CloudCapacities holds CloudCapacity entities. Keep the set name plural and the type
            // singular, as the service schema defines them.
            base.AddObject("CloudCapacities", cloudCapacity);
        }
        /// <summary>
        /// There are no comments for VMNetworkGateways in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMNetworkGateways(VMNetworkGateway vMNetworkGateway)
        {
            base.AddObject("VMNetworkGateways", vMNetworkGateway);
        }
        /// <summary>
        /// There are no comments for VPNConnections in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVPNConnections(VPNConnection vPNConnection)
        {
            base.AddObject("VPNConnections", vPNConnection);
        }
        /// <summary>
        /// There are no comments for NATConnections in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToNATConnections(NATConnection nATConnection)
        {
            base.AddObject("NATConnections", nATConnection);
        }
        /// <summary>
        /// There are no comments for NATRules in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToNATRules(NATRule nATRule)
        {
            base.AddObject("NATRules", nATRule);
        }
        /// <summary>
        /// There are no comments for BGPPeers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToBGPPeers(BGPPeer bGPPeer)
        {
            base.AddObject("BGPPeers", bGPPeer);
        }
        /// <summary>
        /// There are no comments for VPNNetworkRoutes in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVPNNetworkRoutes(VPNNetworkRoute vPNNetworkRoute)
        {
            base.AddObject("VPNNetworkRoutes", vPNNetworkRoute);
        }
        /// <summary>
        /// There are no comments for VMRoleSizeProfiles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleSizeProfiles(VMRoleSizeProfile vMRoleSizeProfile)
        {
            base.AddObject("VMRoleSizeProfiles", vMRoleSizeProfile);
        }
        /// <summary>
        /// There are no comments for CloudServices in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudServices(MicrosoftCompute.CloudService cloudService)
        {
            // CloudServices takes MicrosoftCompute.CloudService. Keep the namespace-qualified
            // type, because another type with a similar name may exist in a different namespace.
            base.AddObject("CloudServices", cloudService);
        }
        /// <summary>
        /// There are no comments for CloudResource in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudResource(MicrosoftCompute.CloudResource cloudResource)
        {
            // The set name here is singular ("CloudResource"), unlike most sets in this class. The
            // string must match the entity set name the service exposes, so do not pluralise it to
            // match the others. A wrong name fails only when changes are sent to the service, not
            // when the entity is added.
            base.AddObject("CloudResource", cloudResource);
        }
        /// <summary>
        /// There are no comments for VMRole in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRole(MicrosoftCompute.VMRole vMRole)
        {
            // "VMRole" is also a singular set name and is passed through unchanged. The same
            // applies to "VM", "VMRoleVMDisk" and "VMRoleVMNic" below. All of these take types
            // from the MicrosoftCompute namespace rather than this one.
            base.AddObject("VMRole", vMRole);
        }
        /// <summary>
        /// There are no comments for VM in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVM(MicrosoftCompute.VM vM)
        {
            // Only the entity set string decides where the new VM is posted. The method name and
            // parameter type do not. A typo in this literal still compiles but targets a set the
            // service does not have.
            base.AddObject("VM", vM);
        }
        /// <summary>
        /// There are no comments for VMRoleVMDisk in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleVMDisk(MicrosoftCompute.VMRoleVMDisk vMRoleVMDisk)
        {
            base.AddObject("VMRoleVMDisk", vMRoleVMDisk);
        }
        /// <summary>
        /// There are no comments for VMRoleVMNic in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoleVMNic(MicrosoftCompute.VMRoleVMNic vMRoleVMNic)
        {
            // This is the last AddTo method in the class. Each method follows the same pattern:
            // one entity set name per entity type, passed unchanged to AddObject. Any new entity
            // type should follow that pattern, with the name copied exactly from the service
            // schema.
            base.AddObject("VMRoleVMNic", vMRoleVMNic);
        }
    }
}
