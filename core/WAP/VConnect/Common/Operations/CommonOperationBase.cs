/*
 * Holds the inputs shared by VM operations (subscription, user, resource group, template, size,
 * minimum cores and memory) and picks a compute instance for a template. The public
 * GetComputeInstance takes the candidate list from the Azure provider for Azure templates, or from
 * the VM controller's create options for other connection types. A named size is then matched by
 * name or description; without a name, the first instance meeting the CPU and memory minima is
 * taken, else "s1", else the first candidate.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    /// <summary>
    /// Derived operations set these properties before calling GetComputeInstance, which reads
    /// ComputeInstanceSize, CpuCores and MemoryMb.
    /// </summary>
    public abstract class CommonOperationBase : VConnectOperation
    {
        public CommonOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        #region op specific parameters

        /// <summary>
        /// Subscription Id
        /// </summary>
        private string subscriptionId;
        /// <summary>
        /// Username
        /// </summary>
        private string userName;
        /// <summary>
        /// ResourceGroup
        /// </summary>
        private string resourceGroupName;
        /// <summary>
        /// VM Template Name
        /// </summary>
        private string vmTemplateName;
        /// <summary>
        /// VM ComputeInstanceSze
        /// </summary>
        private string computeInstanceSize;
        /// <summary>
        /// CPU Cores
        /// </summary>
        private int cpuCores;
        /// <summary>
        /// Memory Mb
        /// </summary>
        private int memoryMb;

        public string SubscriptionId { get { return subscriptionId; } set { subscriptionId = value; } }
        public string UserName { get { return userName; } set { userName = value; } }
        public string ResourceGroupName { get { return resourceGroupName; } set { resourceGroupName = value; } }
        public string VmTemplateName { get { return vmTemplateName; } set { vmTemplateName = value; } }
        public string ComputeInstanceSize { get { return computeInstanceSize; } set { computeInstanceSize = value; } }
        /// <summary>
        /// CpuCores and MemoryMb matter only when ComputeInstanceSize is null or empty, as minima
        /// for the best match.
        /// </summary>
        public int CpuCores { get { return cpuCores; } set { cpuCores = value; } }
        public int MemoryMb { get { return memoryMb; } set { memoryMb = value; } }

        #endregion

        /// <summary>
        /// this method looks for a compute instance in the following order
        /// 1. if user provided a compute instance then try that
        /// 2. if user didn't provide one, then pick an instance that meets the requested configuration,
        /// else the "s1" size, else the first available instance
        /// </summary>
        public ComputeInstanceOut GetComputeInstance(VMTemplateDef vmTemplate, IVSphereVMTemplateDefData vmTemplateData, ITenantVirtualMachineManager vmController, ISubscriptionConnectionsData subscriptionConnection, IVConnectOpsProviderRepository context)
        {
            ComputeInstanceOut computeInstance = null;
            // For Azure the candidates come from the template data and repository; other
            // connection types ask the controller for its create-VM options.
            if (vmTemplate.ConnectionType == ConnectionTypeEnum.Azure)
            {
                var computeInstances = AzureConnectionProvider.GetAvailableComputeInstanceOuts(vmTemplateData, context);
                computeInstance = GetComputeInstance(computeInstances);
            }
            else
            {
                var createVmOptions = vmController.GetCreateVMOptions(SubscriptionId, UserName, subscriptionConnection);
                computeInstance = GetComputeInstance(createVmOptions.ComputeInstances);
            }

            return computeInstance;
        }


        private ComputeInstanceOut GetComputeInstance(List<ComputeInstanceOut> computeInstances)
        {
            // A null or empty size means no size was named, so the requested cores and memory
            // decide the choice.
            if (string.IsNullOrEmpty(ComputeInstanceSize))
            {
                return FindBestMatchComputeInstance(computeInstances);
            }

            return GetComputeInstance(computeInstances, ComputeInstanceSize);
        }

        /// <summary>
        /// With CpuCores 4 and MemoryMb 8192, candidates of 2/4096 and 4/16384 pick the second;
        /// with both left at 0, the first candidate with non-negative values passes.
        /// </summary>
        private ComputeInstanceOut FindBestMatchComputeInstance(List<ComputeInstanceOut> computeInstances)
        {
            //Go find other vm which meets the reqution, alwyas the first 
            var computeInstance = computeInstances.FirstOrDefault(IsComputeInstanceHaveRequiredConfig);

            if (computeInstance != null)
                return computeInstance;

            // "s1" is matched ignoring case.
            computeInstance = computeInstances.FirstOrDefault(x => x.Name.Equals("s1", System.StringComparison.InvariantCultureIgnoreCase));

            if (computeInstance != null)
                return computeInstance;

            // Null only when the candidate list is empty.
            return computeInstances.FirstOrDefault();
        }

        private static ComputeInstanceOut GetComputeInstance(List<ComputeInstanceOut> computeInstances, string computeInstanceName)
        {
            // Name is tried first, then Description, both ignoring case; null means neither
            // matched.
            var computeInstance = computeInstances.FirstOrDefault(x => x.Name.Equals(computeInstanceName, System.StringComparison.InvariantCultureIgnoreCase));
            if (computeInstance == null)
                computeInstance = computeInstances.FirstOrDefault(x => string.Equals(x.Description, computeInstanceName, System.StringComparison.InvariantCultureIgnoreCase));

            if (computeInstance == null)
                computeInstance = computeInstances.FirstOrDefault(x => x.Name.Equals(computeInstanceName, System.StringComparison.InvariantCultureIgnoreCase));

            return computeInstance;
        }

        private bool IsComputeInstanceHaveRequiredConfig(ComputeInstanceOut computeInstance)
        {
            // Both minima are inclusive: exactly 4 cores and 8192 MB meet a request for 4 and
            // 8192.
            return computeInstance.CPUCores >= CpuCores && computeInstance.MemoryMB >= MemoryMb;
        }

    }
}
