/*
 * Adapts the base SPF client to the common ICASpfClient interface. Many methods forward their
 * arguments to the base class unchanged and return its result. Those that return user roles,
 * tenants, jobs, subnets, virtual machines or performance data copy the base objects into the
 * shared Spf* model types, keeping only the fields those models need. Every virtual machine result
 * passes through GetSpfVirtualMachine, which fills defaults for null values, joins the IPv4
 * addresses into one string and asks GetVmRuntimeDevices for disk and network entries. A null
 * virtual machine or performance record maps to null rather than to an empty model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.SpfClient.SpfService;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using UserRole = SelbeLix.WAP.SpfClient.SpfService.UserRole;

namespace SelbeLix.WAP.SpfClient
{
    /// <summary>
    /// SPF Client
    /// </summary>
    public partial class CASpfClient : global::SpfService.CASpfBaseClient, Common.ICASpfClient
    {

        #region SpfUserRole
        /// <summary>
        /// Creates the user role if does not exist otherwise updates the existing one
        /// </summary>
        /// <param name="stampId">Stamp ID where user role is to be created</param>
        /// <param name="cloudId">Cloud ID where user role is to be created</param>
        /// <param name="subscriptionId">Subscription ID for this user role</param>
        /// <param name="userName">User name of the user role</param>
        /// <param name="vpnConnectionMaximum">VPN connection maximum quota value</param>
        /// <param name="newPermissionsCsv">Comma separated list of new permissions</param>
        /// <returns>Spf User Role</returns>
        public SpfUserRole CreateOrUpdateTenant(Guid stampId, Guid cloudId, Guid subscriptionId, string userName,
            int? vpnConnectionMaximum = null, string newPermissionsCsv = null)
        {
            // The optional VPN maximum and permissions list are passed to the base call as given,
            // including null. Only ID and Name of the returned UserRole are carried into
            // SpfUserRole; every other field is dropped.
            UserRole spfUserRole = base.CreateOrUpdateTenant(stampId, cloudId, subscriptionId, userName, vpnConnectionMaximum, newPermissionsCsv);
            return new SpfUserRole()
            {
                ID = spfUserRole.ID,
                Name = spfUserRole.Name
            };
        }

        /// <summary>
        /// Gets the user role objects by subscription id
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <returns>The user role or null (if not found)</returns>
        public SpfUserRole GetUserRole(Guid subscriptionId)
        {
            // The lookup is by subscription. A null from the base means no role exists and is
            // returned as null rather than as an empty model, so callers must check for null.
            var spfRole = base.GetUserRole(subscriptionId);

            return spfRole == null ? null : new SpfUserRole() { ID = spfRole.ID, Name = spfRole.Name };
        }

        /// <summary>
        /// Gets the user role by tenant name
        /// </summary>
        /// <param name="tenantName">Name of the user role</param>
        /// <returns>User role</returns>
        public SpfUserRole GetUserRole(string tenantName)
        {
            // This overload uses the same mapping as the subscription overload but looks the role
            // up by tenant name. A null from the base stays null.
            var spfRole = base.GetUserRole(tenantName);

            return spfRole == null ? null : new SpfUserRole() { ID = spfRole.ID, Name = spfRole.Name };
        }
        #endregion SpfUserRole

        /// <summary>
        /// Updates the user role's (vpn connection and permissions) and user role quota
        /// </summary>
        /// <param name="stampId">Stamp ID where user role is to be updated</param>
        /// <param name="cloudId">Cloud ID where user role is to be updated</param>
        /// <param name="subscriptionId">Subscription ID of the given user role</param>
        /// <param name="vpnConnectionMaximum">VPN connection maximum quota value</param>
        /// <param name="newPermissionsCsv">Comma separated list of new permissions</param>
        public SpfUserRole UpdateTenantUserRole(Guid stampId, Guid cloudId, Guid subscriptionId, int? vpnConnectionMaximum = null,
            string newPermissionsCsv = null)
        {
            // There is no user name argument here; the role is identified by the stamp, cloud and
            // subscription passed to the base. As with creation, the result is reduced to ID and
            // Name.
            UserRole spfUserRole = base.UpdateTenantUserRole(stampId, cloudId, subscriptionId, vpnConnectionMaximum, newPermissionsCsv);
            return new SpfUserRole()
            {
                ID = spfUserRole.ID,
                Name = spfUserRole.Name
            };
        }
        /// <summary>
        /// Deletes the user role and all associated objects of this user role
        /// </summary>
        /// <param name="tenantName">Name of the user role</param>
        public void DeleteUserRole(string tenantName)
        {
            // The deletion, including anything removed along with the role, is done entirely by
            // the base call.
            base.DeleteUserRole(tenantName);
        }

        #region SpfJob

        /// <summary>
        /// Gets the SPF job.
        /// </summary>
        /// <param name="stampId">Stamp ID of the job</param>
        /// <param name="jobId">Azure Pack jobId</param>
        /// <param name="timeout">Task timeout</param>
        /// <returns>SPF Job</returns>
        public async Task<SpfJob> GetJobWithWaitToComplete(Guid stampId, Guid subscriptionId, Guid jobId, TimeSpan timeout)
        {
            // The await completes only when the base task completes, within the given timeout; the
            // finished job is then copied into the shared model.
            var job = await base.GetJobWithWaitToComplete(stampId, subscriptionId, jobId, timeout);
            // A new SpfJobErrorInfo is built from the job's error details whatever the job's
            // status, so the returned job always carries an ErrorInfo object.
            var errorInfo = new SpfJobErrorInfo()
            {
                Problem = job.ErrorInfo.Problem,
                RecommendedAction = job.ErrorInfo.RecommendedAction
            };
            // Nullable values from the base job get fixed defaults: a null IsCompleted becomes
            // false and a null ProgressValue becomes 0. A job with no reported state therefore
            // reads as not completed, with zero progress.
            return new SpfJob()
            {
                StampId = job.StampId,
                ID = job.ID,
                Name = job.Name,
                Status = job.Status,
                IsCompleted = job.IsCompleted ?? false,
                Progress = job.Progress,
                ProgressValue = job.ProgressValue ?? 0,
                StartTime = job.StartTime,
                EndTime = job.EndTime,
                ErrorInfo = errorInfo
            };
        }

        /// <summary>
        /// Waits for the Azure Pack job completion
        /// </summary>
        /// <param name="stampId">Stamp ID of the job</param>
        /// <param name="jobId">Azure Pack jobId</param>
        /// <param name="timeout">Task timeout</param>
        public Task<bool> WaitForJobToComplete(Guid stampId,Guid subscriptionId, Guid jobId, TimeSpan timeout)
        {
            // The base task is returned without awaiting, so its boolean result and any exception
            // reach the caller unchanged.
            return base.WaitForJobToComplete(stampId, subscriptionId, jobId, timeout);
        }
        #endregion SpfJob

        #region SpfStamp
        /// <summary>
        /// Gets the available SPF VM clouds
        /// </summary>
        public List<SpfVmCloudStamp> GetSpfVmCloudStamps()
        {
            // The list from the base is returned as is, with no conversion.
            return base.GetSpfVmCloudStamps();
        }

        /// <summary>
        /// Gets the stamp id.
        /// </summary>
        /// <param name="stampName">Name of the stamp.</param>
        public string GetStampId(string stampName)
        {
            // The stamp ID is returned as a string, exactly as the base gives it.
            return base.GetStampId(stampName);
        }

        /// <summary>
        /// Determines whether [is VMM stamp and cloud exists] [the specified stamp identifier].
        /// </summary>
        /// <param name="stampId">The stamp identifier.</param>
        /// <param name="cloudId">The cloud identifier.</param>
        public void IsVmmStampAndCloudExists(Guid stampId, Guid cloudId)
        {
            // This method returns nothing, so the caller gets no true or false answer; any outcome
            // of the check comes only from what the base call does.
            base.IsVmmStampAndCloudExists(stampId, cloudId);
        }
        #endregion SpfStamp

        #region SpfTenant
        /// <summary>
        /// Assigns the stamp to tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="stampId">The stamp identifier.</param>
        public void AssignStampToTenant(Guid subscriptionId, Guid stampId)
        {
            // The subscription and stamp are passed to the base call in the same order they
            // arrive.
            base.AssignStampToTenant(subscriptionId, stampId);
        }

        /// <summary>
        /// Creates the tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="name">The name.</param>
        public void CreateTenant(Guid subscriptionId, string name)
        {
            // The tenant is created under the given subscription ID and name by the base call.
            base.CreateTenant(subscriptionId, name);
        }

        /// <summary>
        /// Gets the tenant.
        /// </summary>
        /// <param name="name">The name.</param>
        public SpfTenant GetTenant(string name)
        {
            // The base tenant is copied into SpfTenant with only its Name and ID.
            var tenant = base.GetTenant(name);
            return new SpfTenant() { Name = tenant.Name, ID = tenant.ID };
        }

        /// <summary>
        /// Deletes the tenant.
        /// </summary>
        /// <param name="name">The name.</param>
        public void DeleteTenant(string name)
        {
            base.DeleteTenant(name);
        }

        #endregion SpfTenant

        #region Cloud
        /// <summary>
        /// Gets the cloud by ID.
        /// </summary>
        /// <param name="cloudId">The cloud identifier.</param>
        public void GetCloud(Guid cloudId)
        {
            // Whatever the base GetCloud produces is not returned; this wrapper has a void return.
            base.GetCloud(cloudId);
        }
        /// <summary>
        /// Gets the clouds filtered by hardware class.
        /// </summary>
        /// <param name="xmlQuotaValue">XML value for filtering</param>
        /// <returns>Clouds</returns>
        public static Clouds GetClouds(string xmlQuotaValue)
        {
           // The method is static, so it calls the base class's static GetClouds by its full name
           // and uses no instance of the client.
           return global::SpfService.CASpfBaseClient.GetClouds(xmlQuotaValue);
        }
        #endregion Cloud

        #region VMNetwork

        /// <summary>
        /// The logical networks for the given stamp and cloud are returned as the base gives them.
        /// </summary>
        public List<SpfNetworkModel> GetLogicalNetworks(Guid stampId, Guid cloudId)
        {
            return base.GetLogicalNetworks(stampId, cloudId);
        }

        /// <summary>
        /// Creates a new virtual network or updates the existing network.
        /// </summary>
        public SpfVMNetworkOperationResponse CreateOrUpdateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input, bool isCreateMode)
        {
            // The isCreateMode flag is forwarded so that the base call decides whether to create a
            // new network or update an existing one.
            return base.CreateOrUpdateSpfVMNetwork(stampId, subscriptionId, input, isCreateMode);

        }

        public SpfVMNetworkOperationResponse CreateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input)
        {
            // This creates the network without the create-or-update flag; the input model is
            // passed through untouched.
            return base.CreateSpfVMNetwork(stampId, subscriptionId, input);
        }

        public SpfVMNetworkOperationResponse DeleteSpfVMNetwork(Guid stampId, Guid subscriptionId, Guid spfNetworkId, string tenantUserName)
        {
            // The tenant user name is forwarded together with the network ID to the base delete.
            return base.DeleteSpfVMNetwork(stampId, subscriptionId, spfNetworkId, tenantUserName);
        }

        /// <summary>
        /// Get the virtual networks details.
        /// </summary>
        public List<SpfNetworkModel> GetNetworks(Guid stampId, Guid tenantSubscriptionId, string networkName = null)
        {
            // A null networkName is passed on as null, leaving any name filtering to the base
            // call.
            return base.GetNetworks(stampId, tenantSubscriptionId, networkName);
        }

        /// <summary>
        /// Get virtual networks that are ready to be used for tenant networks
        /// </summary>
        public List<SpfNetworkModel> GetPlanNetworks(Guid stampId, Guid cloudId)
        {
            // The networks available for the given stamp and cloud are returned without
            // conversion.
            return base.GetPlanNetworks(stampId, cloudId);
        }

        /// <summary>
        /// Update the Virtual Network details.
        /// </summary>
        public SpfVMNetworkOperationResponse UpdateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input)
        {
            // The update goes straight to the base, with no create-mode flag.
            return base.UpdateSpfVMNetwork(stampId, subscriptionId, input);
        }
        #endregion VMNetwork

        #region VMSubnet

        public List<SpfSubnetModel> GetSpfVmCloudNetworkSubnets(Guid stampId, Guid cloudId, Guid networkId)
        {
            // The subnets of one network in a cloud are fetched and then converted into the shared
            // subnet model.
            List<VMSubnet> allSubnets =  base.GetSpfVmCloudNetworkSubnets(stampId, cloudId, networkId);
            return GetSpfSubnetModel(allSubnets);
        }

        public List<SpfSubnetModel> GetSpfSubnetModel(List<VMSubnet> allSubnets)
        {
            // One model is built per VMSubnet, in input order, so an empty input gives an empty
            // list. A null list is not accepted, because the foreach throws
            // NullReferenceException.
            List<SpfSubnetModel> subnetModels = new List<SpfSubnetModel>();
            foreach (var vmSubnet in allSubnets)
            {
                var cModel = new SpfSubnetModel()
                {
                    SubnetName = vmSubnet.Name,
                    SubnetId = vmSubnet.ID,
                    Address = vmSubnet.Subnet
                };
                subnetModels.Add(cModel);
            }

            return subnetModels;
        }
        #endregion VMSubnet

        #region VM
        public SpfVmOperationResponse CreateVmFromTemplate(SpfCreateVmFromTemplateInput input)
        {
            // The template-based creation is forwarded with its input model unchanged.
            return base.CreateVmFromTemplate(input);
        }

        public IEnumerable<SpfVirtualMachine> GetAllVirtualMachines()
        {
            // Every VM from the base is converted in order. A null entry maps to a null item at
            // the same position, because GetSpfVirtualMachine returns null for null.
            List<SpfVirtualMachine> spfVirtualMachines = new List<SpfVirtualMachine>();
            var virtualMachineEnumerable = base.GetAllVirtualMachines();
            foreach (VirtualMachine vm in virtualMachineEnumerable)
            {
                SpfVirtualMachine spfVm = GetSpfVirtualMachine(vm);
                spfVirtualMachines.Add(spfVm);
            }
            return spfVirtualMachines;
        }

        public List<SpfVirtualMachine> GetUserRoleVirtualMachines(string stampId, string userRole, string subscriptionId)
        {
            List<SpfVirtualMachine> spfVirtualMachines = new List<SpfVirtualMachine>();
            // This converts the same way as GetAllVirtualMachines, but only for the given stamp,
            // user role and subscription.
            var virtualMachineEnumerable = base.GetUserRoleVirtualMachines(stampId, userRole, subscriptionId);
            foreach (VirtualMachine vm in virtualMachineEnumerable)
            {
                SpfVirtualMachine spfVm = GetSpfVirtualMachine(vm);
                spfVirtualMachines.Add(spfVm);
            }
            return spfVirtualMachines;
        }

        /// <summary>
        /// Gets the virtual machine by identifier.
        /// </summary>
        /// <param name="stampId">The stamp identifier.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="vmId">The vm identifier.</param>
        public SpfVirtualMachine GetVirtualMachineById(string stampId, string subscriptionId, string vmId)
        {
            VirtualMachine spfVM = base.GetVirtualMachineById(stampId, subscriptionId, vmId);

            // A missing VM is logged and not thrown, so the method goes on to return null through
            // GetSpfVirtualMachine.
            if (spfVM == null)
            {
                EventLogLogger.LogError($"Error occured while fetching Virtual Machine containing ID '{vmId}' for subscription '{subscriptionId}'");
            }

            return GetSpfVirtualMachine(spfVM);
        }

        /// <summary>
        /// Gets the virtual machine by virtual machine name.
        /// </summary>
        /// <param name="stampId">The stamp identifier.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="vmName">Name of the vm.</param>
        public SpfVirtualMachine GetVirtualMachineByVMName(string stampId, string subscriptionId, string vmName)
        {
            VirtualMachine spfVM = base.GetVirtualMachineByVMName(stampId, subscriptionId, vmName);

            // A VM not found by name is logged and the method returns null, as in the lookup by
            // ID.
            if (spfVM == null)
            {
                EventLogLogger.LogError($"Error occured while fetching Virtual Machine '{vmName}' for subscription '{subscriptionId}'");
            }

            return GetSpfVirtualMachine(spfVM);
        }

        /// <summary>
        /// Gets the virtual machine detail.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="vmName">Name of the vm.</param>
        public List<SpfVirtualMachine> GetVirtualMachines(string subscriptionId, string vmName = null)
        {
            List<SpfVirtualMachine> spfVirtualMachines = new List<SpfVirtualMachine>();
            // The base enumeration is converted element by element. A null vmName is forwarded, so
            // name filtering is left to the base.
            foreach (VirtualMachine vm in base.GetVirtualMachines(subscriptionId, vmName))
            {
                SpfVirtualMachine spfVm = GetSpfVirtualMachine(vm);
                spfVirtualMachines.Add(spfVm);
            }
            return spfVirtualMachines;
        }

        public List<SpfVirtualMachine> GetAllUserRoleVirtualMachines(string subscriptionId, string vmName = null)
        {
            List<SpfVirtualMachine> spfVirtualMachines = new List<SpfVirtualMachine>();
            // Each VM from the base is converted with the same mapping as the other list methods.
            foreach (VirtualMachine vm in base.GetAllUserRoleVirtualMachines(subscriptionId, vmName))
            {
                SpfVirtualMachine spfVm = GetSpfVirtualMachine(vm);
                spfVirtualMachines.Add(spfVm);
            }
            return spfVirtualMachines;
        }

        public VMCountSummary GetVMCount(string subscriptionId, string vmName, out SpfVirtualMachine spfVm)
        {
            VirtualMachine vm = new VirtualMachine();
            // The VirtualMachine created above is replaced by the base call's out argument, so the
            // null check below tests what the base produced.
            VMCountSummary vmCount = base.GetVMCount(subscriptionId, vmName, out vm);
            if (vm == null)
            {
                EventLogLogger.LogError($"Error occured while fetching Virtual Machine '{vmName}' for subscription '{subscriptionId}'");
            }
            // The count summary is the return value, while the mapped VM goes out through spfVm
            // and is null when the base produced none.
            spfVm = GetSpfVirtualMachine(vm);
            return vmCount;
        }

        public List<SpfPerformanceData> GetVmPerformanceData(string stampId, string vmId, string timeFrame)
        {
            List<SpfPerformanceData> spfPerformanceData = new List<SpfPerformanceData>();
            // Each performance record is converted in order. A null record becomes a null item,
            // because GetSpfPerformanceData returns null for null.
            foreach (PerformanceData performanceData in base.GetVmPerformanceData(stampId, vmId, timeFrame))
            {
                var performanceObj = GetSpfPerformanceData(performanceData);
                spfPerformanceData.Add(performanceObj);
            }

            return spfPerformanceData;
        }

        public bool IsAnyVirtualMachineHasNetwork(Guid stampId, Guid spfNetworkId)
        {
            // The base answer about network use is returned directly.
            return base.IsAnyVirtualMachineHasNetwork(stampId, spfNetworkId);
        }

        public SpfVmOperationResponse PauseVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The pause request is forwarded with the acting tenant user name.
            return base.PauseVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse RepairVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string operation)
        {
            // The operation string is passed through, so the base call chooses which repair is
            // done.
            return base.RepairVm(stampId, subscriptionId, virtualMachineId, operation);
        }

        public SpfVmOperationResponse RestartVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The restart request and its response object come straight from the base.
            return base.RestartVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse ResumeVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The resume request is forwarded in the same way as pause.
            return base.ResumeVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse ShutdownVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The shutdown request is forwarded along with the tenant user name.
            return base.ShutdownVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse StartVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The start request is forwarded along with the tenant user name.
            return base.StartVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse StopVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            // The stop request is forwarded along with the tenant user name.
            return base.StopVm(stampId, subscriptionId, virtualMachineId, tenantUserName);
        }

        public SpfVmOperationResponse UpdateVirtualMachineTagAndDesc(Guid stampId, Guid subscriptionId, Guid vmId, string tag, string
            description)
        {
            // The tag and description are forwarded as given, including null.
            return base.UpdateVirtualMachineTagAndDesc(stampId, subscriptionId, vmId, tag, description);
        }

        public SpfVmOperationResponse UpdateVmSize(Guid stampId, Guid subscriptionId, Guid virtualMachineId, byte cpuCount, int memory, bool? dynamicMemoryEnabled,
            int? dynamicMemoryMin, int? dynamicMemoryMax, string userName)
        {
            // The CPU count is a byte, so it can only range from 0 to 255. The nullable dynamic
            // memory settings are passed on as given.
            return base.UpdateVmSize(stampId, subscriptionId, virtualMachineId, cpuCount, memory, dynamicMemoryEnabled, dynamicMemoryMin, dynamicMemoryMax, userName);
        }

        public SpfVmOperationResponse VirtualMachineOp(Guid stampId, Guid subscriptionId, Guid vmId, string operation, string tenantUserName)
        {
            // The operation string chooses the action inside the base call; this wrapper does not
            // check its value.
            return base.VirtualMachineOp(stampId, subscriptionId, vmId, operation, tenantUserName);
        }

        /// <summary>
        /// Deletes the virtual machine.
        /// </summary>
        /// <param name="stampId">The stamp identifier.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="virtualMachineId">The virtual machine identifier.</param>
        /// <param name="userName">Name of the user.</param>
        public SpfVmOperationResponse DeleteVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string userName)
        {
            // The delete request is forwarded with the acting user name.
            return base.DeleteVm(stampId, subscriptionId, virtualMachineId, userName);
        }

        public byte[] GetRdpFileForConsoleConnect(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string vmName)
        {
            // The RDP file content comes back from the base as raw bytes, ready to be sent as a
            // file.
            return base.GetRdpFileForConsoleConnect(stampId, subscriptionId, virtualMachineId, vmName);
        }

        public byte[] GetRdpFileForDesktopConnect(string ipAddress)
        {
            // The RDP file is built from the given IP address alone.
            return base.GetRdpFileForDesktopConnect(ipAddress);
        }

        private SpfVirtualMachine GetSpfVirtualMachine(VirtualMachine vm)
        {
            // A null VM maps to null. Every lookup in this class relies on this to return null for
            // a missing VM.
            if (vm == null)
            {
                return null;
            }

            // Nullable fields get fixed defaults: Memory, MemoryAssignedMB and CPUCount become 0,
            // both connect flags become false, and GuestFullName becomes "" when there is no OS
            // instance. Optional IDs such as VMTemplateId and CloudId stay null. CanVMConnect
            // feeds both IsHostAllowPowerOnOperations and IsShowRDPConnect, GuestFamily repeats
            // OperatingSystem, and VMRuntimeHostName repeats ComputerName.
            SpfVirtualMachine spfVm = new SpfVirtualMachine()
            {
                UniqueId = vm.ID.ToString(),
                Name = vm.Name,
                FullName = vm.FullName,
                VMTemplateId = vm.VMTemplateId == null ? (Guid?)null : (Guid)vm.VMTemplateId,
                TenantRoleName = vm.Owner?.RoleName,
                TenantUserName = vm.UserName,
                OwnerRoleId = vm.Owner?.RoleID,
                Status = vm.Status,
                ComputerName = vm.ComputerName,
                CloudName = vm.Cloud?.Name,
                CloudId = vm.CloudId == null ? (string)null : ((Guid)vm.CloudId).ToString(),
                StampId = vm.StampId.ToString(),
                SourcePath = vm.Path,
                Memory = vm.Memory == null ? 0 : (int)vm.Memory,
                MemoryAssignedMB = vm.MemoryAssignedMB == null ? 0 : (int)vm.MemoryAssignedMB,
                CPUCount = vm.CPUCount == null ? (byte)0 : (byte)vm.CPUCount,
                OSType = vm.OperatingSystemInstance?.OSType,
                OperatingSystem = vm.OperatingSystem,
                GuestFullName = vm.OperatingSystemInstance != null ? vm.OperatingSystemInstance.Name : "",
                GuestFamily = vm.OperatingSystem,
                VMHostName = vm.VMHostName,
                VMRuntimeHostName = vm.ComputerName,
                VMResourceGroup = vm.VMResourceGroup,
                IsHostAllowPowerOnOperations = vm.CanVMConnect == null ? false : (bool)vm.CanVMConnect,
                IsShowRDPConnect = vm.CanVMConnect == null ? false : (bool)vm.CanVMConnect,
                Location = vm.Location,
                OrganizationName = vm.OrganizationName,
                Description = vm.Description
            };

            List<string> ipList = new List<string>();
            foreach (VirtualNetworkAdapter spfVna in vm.VirtualNetworkAdapters)
            {
                if (spfVna != null)
                {
                    foreach (var ip in spfVna.IPv4Addresses)
                    {
                        ipList.Add(ip);
                        spfVm.IpAddress = string.Join(", ", ipList);
                    }
                }
            }

            List<VMRuntimeDeviceInfo> vmRuntimeDevices = GetVmRuntimeDevices(vm);
            // The device entries are appended to the RuntimeDevices list the new model already
            // holds, so that collection must exist when the model is constructed.
            spfVm.RuntimeDevices.AddRange(vmRuntimeDevices);
            return spfVm;
        }

        private List<VMRuntimeDeviceInfo> GetVmRuntimeDevices(VirtualMachine spfVm)
        {
            // One entry is built for each non-null hard disk, disk drive and network adapter, in
            // that order, and null entries are skipped.
            List<VMRuntimeDeviceInfo> vmRuntimeDevices = new List<VMRuntimeDeviceInfo>();
            foreach (VirtualHardDisk spfVhd in spfVm.VirtualHardDisks)
            {
                if (spfVhd != null)
                {
                    // Dividing by 1024 three times gives whole gigabytes and drops any remainder.
                    // For example, 42949672960 becomes 40, and 1610612736 (1.5 times 2^30) becomes
                    // 1. A null MaximumSize stays null.
                    long? size = spfVhd.MaximumSize / 1024 / 1024 / 1024;
                    // A null size becomes an empty string here, because ToString on an empty
                    // Nullable<long> returns "".
                    var dic = new Dictionary<string, string>()
                    {
                        {
                            "Size (GB)",
                            size.ToString()
                        }
                    };
                    // Hard disks and disk drives both use the Type "VirtualDisk", so their entries
                    // can be told apart only by their information keys.
                    vmRuntimeDevices.Add(new VMRuntimeDeviceInfo()
                    {
                        Name = spfVhd.Name,
                        Type = "VirtualDisk",
                        Information = dic
                    });
                }
            }

            foreach (VirtualDiskDrive spfDisk in spfVm.VirtualDiskDrives)
            {
                if (spfDisk != null)
                {
                    long? size = spfDisk.Size / 1024 / 1024 / 1024;

                    var dic = new Dictionary<string, string>();
                    // Here the null-conditional gives null instead of "", so a drive of unknown
                    // size stores a null value under "VirtualDiskSize (GB)".
                    dic.Add("VirtualDiskSize (GB)", size?.ToString());

                    // OsDiskSize is added only when the drive's attached disk has an
                    // OperatingSystem and Size has a value. It holds the Size before conversion,
                    // such as 42949672960 rather than 40.
                    string diskSize = spfDisk.VirtualHardDisk?.OperatingSystem == null ? null : spfDisk.Size.ToString();
                    if (!string.IsNullOrEmpty(diskSize))
                    {
                        dic.Add("OsDiskSize", diskSize);
                    }

                    vmRuntimeDevices.Add(new VMRuntimeDeviceInfo()
                    {
                        Name = spfDisk.Name,
                        Type = "VirtualDisk",
                        Information = dic
                    });
                }
            }

            foreach (VirtualNetworkAdapter spfNic in spfVm.VirtualNetworkAdapters)
            {
                if (spfNic != null)
                {
                    // Each adapter becomes a "Network" entry named after its VM network, with its
                    // MAC address as the only detail.
                    var dic = new Dictionary<string, string>()
                    {
                          {
                            "Physical Address",
                            spfNic.MACAddress
                        }
                    };
                    vmRuntimeDevices.Add(new VMRuntimeDeviceInfo()
                    {
                        Name = spfNic.VMNetworkName,
                        Type = "Network",
                        Information = dic
                    });
                }
            }

            return vmRuntimeDevices;
        }


        /// <summary>
        /// Gets the SPF performance data.
        /// </summary>
        /// <param name="vm">The performance data.</param>

        private SpfPerformanceData GetSpfPerformanceData(PerformanceData vm)
        {
            // A null record maps to null, which keeps null items in the list built by
            // GetVmPerformanceData.
            if (vm == null)
            {
                return null;
            }

            // Time samples and history values are copied one by one into new lists, keeping their
            // source order.
            List<DateTime> timeSamples = new List<DateTime>();
            foreach (DateTime sample in vm.TimeSamples)
            {
                timeSamples.Add(sample);
            }

            List<int> performanceHistory = new List<int>();
            foreach (int his in vm.PerformanceHistory)
            {
                performanceHistory.Add(his);
            }
            // The counter name is passed through unchanged, next to the two copied lists.
            return new SpfPerformanceData()
            {
                PerformanceCounter = vm.PerformanceCounter,
                TimeSamples = timeSamples,
                PerformanceHistory = performanceHistory
            };
        }

        public List<SpfVmCloudVmTemplate> GetVmTemplates(Guid stampId, Guid? cloudId)
        {
            // The cloudId may be null and is forwarded as is to the base template lookup.
            return base.GetVmTemplates(stampId, cloudId);
        }

        #endregion VM

        #region SpfError
        public void OnException(Exception ex)
        {
            // Exception handling is left entirely to the base class; this wrapper adds nothing.
            base.OnException(ex);
        }
        #endregion SpfError
    }
}
