/*
 * Submits an SPF virtual machine deployment from a template and tracks it as an asynchronous job.
 * Execute loads the VM configuration and settles its CPU and memory size, persisting a compute
 * instance when tenants cannot pick one. It then turns the template's network parameters into SPF
 * network names and calls CreateVmFromTemplate. The returned job and VM ids are kept as async
 * state and written to the VM configuration. GetAsyncResult later reads job progress through the
 * base class and updates the same configuration.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    /// <summary>
    /// DeploySpfVmOp
    /// </summary>
    public class DeploySpfVmOp : SpfVmCloudVmOperationBase
    {
        private const string NetworkNameParam = "NetworkName";

        public string VmName { get; set; }
        public string ComputerName { get; set; }
        public string AdminAccount { get; set; }
        public string Password { get; set; }
        public string ProductKey { get; set; }
        /// <summary>
        /// SSH key to initialize the linux VM.
        /// </summary>
        public string SshKey { get; set; }
        public string SourceTemplateId { get; set; }
        /// <summary>
        /// optional param
        /// </summary>
        public bool IsSkipOwnerAssignment { get; set; }

        public string UserEmailId { get; set; }

        public int CpuCores { get; set; }
        public int MemoryMB { get; set; }

        public override string OpDescription
        {
            get
            {
                return nameof(DeploySpfVmOp);
            }
        }

        /// <param name="repository"></param>
        /// <param name="inputParameters"></param>
        public DeploySpfVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) :
            base (repository, inputParameters)
        {
            
        }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                IVMConfigData vm = null;
                try
                {
                    vm = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    IVMTemplateDefData vmDefTemplate = VmTemplateDef;
                    // With no template definition the expression yields null, so the OS type falls
                    // back to "Windows".
                    string osType = vmDefTemplate?.Platform.ToString() ?? "Windows";
                    IComputeInstanceData computeInstance = context.GetComputeInstances(c => c.Id == VmConfig.ComputeInstanceId).FirstOrDefault();

                    // When tenants cannot choose a compute instance and the config's instance is
                    // named "Unknown", the size must come from the CpuCores and MemoryMB inputs. A
                    // zero in either is rejected before anything is saved.
                    if (context.IsHideCpuAndMemoryInputFieldForTenants() && vm.ComputeInstance.Name == "Unknown")
                    {
                        if(CpuCores==0 || MemoryMB==0)
                        {
                            string reason = "The Compute Instance field while creating the vm is disabled for the tenants. Valid values are not provided for CpuCores and MemoryMB during "+ 
                                "the deployment of the vm";
                            return FinishCreateSpfVmOp.OnError(OpDescription, context, vm, reason, null, false);
                        }

                        // An existing instance with this size under "SpfVmCloudDefault" is reused;
                        // only if none exists is a custom one added.
                        computeInstance = context.GetComputeInstance(CpuCores, MemoryMB, "SpfVmCloudDefault");
                        if (computeInstance == null)
                        {
                            computeInstance = context.AddCustomComputeInstanceIfNotExists(CpuCores, MemoryMB);
                        }

                        // Saved before deployment so the VM config already points at the chosen
                        // size if the SPF call later fails.
                        vm.ComputeInstanceId = computeInstance.Id;
                        context.SaveChanges();
                    }


                    var tenant = context.GetSubscriptionData(SubscriptionId);
                    // Defaults of 1 CPU and 1024 MB apply only when no compute instance was found.
                    byte cpuCount = 1;
                    int memoryMB = 1024;
                    if (computeInstance != null)
                    {
                        cpuCount = (byte)computeInstance.CPUCores;
                        memoryMB = (int)computeInstance.MemoryMB;
                    }

                    // ComputerName falls back to VmName and AdminAccount to "administrator". A
                    // malformed SourceTemplateId, stamp, cloud or subscription id makes Guid.Parse
                    // throw, which is reported through OnError.
                    var inputModel = new SpfCreateVmFromTemplateInput
                    {
                        SubscriptionId = Guid.Parse(SubscriptionId),
                        UserName = UserEmailId,
                        OsType = osType,
                        Networks = ConstructNetworkDetails(GetParamValues(), context, vm),
                        StampId = Guid.Parse(Connection.VmmStampId),
                        ComputerName = (ComputerName ?? VmName),
                        VmName = VmName,
                        CloudId = Guid.Parse(Connection.VmmCloudId),
                        AdminAccount = AdminAccount ?? "administrator",
                        TemplateId = Guid.Parse(SourceTemplateId),
                        Password = Password,
                        ProductKey = ProductKey,
                        SshKey = SshKey,
                        CPUCount = cpuCount,
                        MemoryMb = memoryMB,
                        IsSkipOwnerAssignment = IsSkipOwnerAssignment
                    };

                    SpfVmOperationResponse response = SpfClient.CreateVmFromTemplate(inputModel);

                    // VirtualMachine may be null in the response, which leaves the Status part
                    // empty.
                    var reasonString = $"{"Successfully submited Spf VM deployment"} " +
                       $"RequestIDd:{response.JobId}," +
                       $"Status:{response.VirtualMachine?.Status}";
                    EventLogLogger.LogInfo("Submited Create VM From Spf VM Template.: {0}{1}", Environment.NewLine, reasonString);
                    // This state holds what polling needs to find the job again: subscription,
                    // stamp, cloud and job id. It starts as "Running" with the new VM's id as the
                    // resource.
                    var asyncstate = new SpfVmCloudOperationAsyncResult
                    {
                        SubscriptionId = inputModel.SubscriptionId,
                        StampId = inputModel.StampId,
                        CloudId = inputModel.CloudId,
                        JobId = response.JobId,
                        UpdateTime = DateTime.UtcNow,
                        ResourceId = response.VirtualMachineId.ToString(),
                        ResourceType = "VirtualMachine",
                        JobStatus = "Running"
                    };
                    OperationResult opRes = GetOpResult(asyncstate, context);
                    // The new VM id is passed here so the config record is tied to the SPF machine
                    // as soon as the job is submitted.
                    UpdateVMConfigStatus(context, opRes, response.VirtualMachineId);

                    return opRes;
                }
                catch (Exception ex)
                {
                    string reason = "Exception: " + ex.Message;
                    return FinishCreateSpfVmOp.OnError(OpDescription, context, vm, reason, ex.ToString(), false);
                }
            }
        }


        /// <summary>
        /// Polling path: the job status comes from the base class and is copied onto the VM config.
        /// The VM id is passed as null because Execute already supplied it at submission.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (var context = RepositoryFactory.Create())
            {
                OperationResult res = base.GetAsyncResult(asyncState);
                UpdateVMConfigStatus(context, res, null);

                return res;
            }
        }

        /// <summary>
        /// A parameter named exactly "NetworkName" wins, and only its value is used. Otherwise
        /// NetworkName1 to NetworkNameN are read, where N counts the names starting with
        /// "NetworkName". For example, NetworkName1 and NetworkName3 give N = 2, so only
        /// NetworkName1 is found and NetworkName3 is dropped.
        /// </summary>
        public List<string> ConstructNetworkDetails(ParameterValues templateParams, IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            var templateParamValues = templateParams.Values;
            int count = templateParamValues.Count(t => t.Name.StartsWith(NetworkNameParam));

            List<string> networkNameList = new List<string>();
            // Exists and StartsWith match case-sensitively, but the lookups below ignore case.
            if (!templateParamValues.Exists(t => t.Name == NetworkNameParam))
            {
                for (int i = 1; i <= count; i++)
                {
                    ParamVal paramVal = templateParamValues.FirstOrDefault(p => p.Name.Equals(NetworkNameParam + i, StringComparison.OrdinalIgnoreCase));
                    if (paramVal != null)
                    {
                        networkNameList.Add(paramVal.Value);
                    }
                }
            }
            else
            {
                ParamVal paramVal = templateParamValues.FirstOrDefault(p => p.Name.Equals(NetworkNameParam, StringComparison.OrdinalIgnoreCase));
                if (paramVal != null)
                {
                    networkNameList.Add(paramVal.Value);
                }
            }
            networkNameList = ConstructNetworkNames(networkNameList, context, v);

            return networkNameList;
        }

        /// <summary>
        /// Produces one name per input, in order. A case-insensitive match among the connection's
        /// stored networks supplies its stored spelling. Otherwise SPF is asked for a network named
        /// "subscriptionId:name", and if none exists the raw name is kept.
        /// </summary>
        private List<string> ConstructNetworkNames(List<string> networkDetails, IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            List<string> networkNameList = new List<string>();
            var networks = new List<SpfNetworkInfo>();
            SpfNetworkInfo spfNetworkInfo = null;

            var connection = context.GetConnectionNetworksJson(v.ConnectionId, ConnectionTypeEnum.SpfVmCloud);
            if (!string.IsNullOrEmpty(connection))
            {
                // An empty or missing JSON string leaves an empty list, so every name goes to the
                // SPF lookup.
                networks = JsonConvert.DeserializeObject<List<SpfNetworkInfo>>(connection);
            }

            foreach (var networkName in networkDetails)
            {
                var name = networkName;

                if (networks != null)
                {
                    // Reassigned on every pass, so a match from one name never carries over to the
                    // next.
                    spfNetworkInfo = networks.FirstOrDefault(n => n.Name.Equals(networkName, StringComparison.OrdinalIgnoreCase));
                }
                if (spfNetworkInfo == null)
                {
                    string tenantNetworkName = $"{v.SubscriptionId}:{networkName}";

                    // The network list is fetched from SPF once for each name not found in the
                    // stored JSON.
                    var tenantNetwork = SpfClient.GetNetworks(Guid.Parse(Connection.VmmStampId), Guid.Parse(SubscriptionId)).FirstOrDefault(n => n.Name == tenantNetworkName);
                    if (tenantNetwork != null)
                    {
                        name = tenantNetwork.Name;
                    }
                }
                else
                {
                    name = spfNetworkInfo.Name;
                }
                networkNameList.Add(name);
            }

            return networkNameList;
        }
    }
}
