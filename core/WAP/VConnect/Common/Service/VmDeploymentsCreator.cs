/*
 * Builds VM configurations and their operation deployments for a batch of inputs inside one
 * repository context and saves them together. For each input it finalizes the VM name, then
 * creates the config and the deployment through caller-supplied delegates, so the creation logic
 * comes from the caller. A single SaveChanges commits the batch; if it throws, the configs are
 * marked as failed and the exception propagates to the caller.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class VmDeploymentsCreator
    {
        /// <summary>
        /// Caller-supplied factory for a deployment record; it receives the same context twice, as
        /// the VConnect repository and as the operations database context.
        /// </summary>
        public delegate IDeploymentData AddVmDeploymentDelegate(string userName, IVMConfigData vmConfig, string opTemplatesLookupPath,
            bool isOperationsTemplateJson,
            IVConnectRepository vConnectRepository, IOperationsDBContext deploymentsContext);

        public delegate IVMConfigData CreateVmConfigDelegate(IVConnectRepository context, string subscriptionId, 
            CreateVMConfigInput input, string currentUserName);

        /// <summary>
        /// Read once from Utils.IsLogScript by the static constructor when the type is first used.
        /// </summary>
        private static bool isLogScript;
        static VmDeploymentsCreator()
        {
            isLogScript = SelbeLix.WAP.Common.Utils.IsLogScript;
        }

        public VmDeploymentsCreator()
        { 
        }

        public ICollection<IDeploymentData> CreateVmDeployments(IVConnectRepositoryFactory repositoryFactory, CreateVmDeploymentsParams paramz)
        {
            string subscriptionId = paramz.SubscriptionId;
            List<IDeploymentData> deploymentDatas = new List<IDeploymentData>();
            List<IVMConfigData> vmConfigs = new List<IVMConfigData>();
            using (var context = repositoryFactory.Create())
            {
                foreach (CreateVMConfigInput input in paramz.Inputs)
                {
                    // The final name is written back onto the input itself before the config is
                    // built, so the config delegate sees the finalized name.
                    input.VMName = new VmNameScriptsHelper(repositoryFactory).FinalizeAndGetVMName(subscriptionId, input, context);
                    IVMConfigData vmConfig = (IVMConfigData)paramz.CreateVmConfigFn(context, subscriptionId, input, paramz.UserName);
                    vmConfigs.Add(vmConfig);

                    string operationsTemplatesDir = context.GetOperationTemplatesDir(vmConfig.ConnectionId, vmConfig.ConnectionType);
                    // The cast requires the repository context to also implement
                    // IOperationsDBContext; false is passed for isOperationsTemplateJson.
                    IDeploymentData operationDeploymentData = paramz.AddVmDeploymentFn(paramz.UserName, vmConfig, operationsTemplatesDir, false, context, (IOperationsDBContext)context);
                    deploymentDatas.Add(operationDeploymentData);
                }

                try
                {
                    context.SaveChanges();
                    return deploymentDatas;
                }
                catch (Exception ex)
                {
                    // The failed batch's deployment entries are detached first, so the saves below
                    // write only the configs' failure state; every config is marked before the
                    // original exception is rethrown.
                    foreach (IDeploymentData deploymentData in deploymentDatas)
                        ((IOperationsDBContext)context).Entry(deploymentData).State = EntityState.Detached;
                    foreach (IVMConfigData vmConfigData in vmConfigs)
                    {
                        // Each config gets Error state, a message carrying the exception text and
                        // a UTC timestamp, and SaveChanges runs after each one.
                        vmConfigData.CurrentState = ResourceConfigState.Error;
                        vmConfigData.LastOperationMessage = "Couldn't save the VMConfig to database. Exception:" + ex.Message;
                        vmConfigData.LastOperationTime = DateTime.UtcNow;
                        context.SaveChanges();
                    }
                    throw;
                }
            }
        }
    }
}
