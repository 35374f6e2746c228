/*
 * Creates one resource configuration and one network deployment record for each input, using
 * construction delegates supplied by the caller. For each input it looks up the operation
 * template, resource template and VM template definition, then saves all new deployments with one
 * SaveChanges on a single repository. If that save fails, the deployments are detached and each
 * configuration is marked Error and saved one by one before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Security;
using SelbeLix.WAP.Common.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class NetworkDeploymentsCreator
    {
        private static bool _isLogScript;

        /// <summary>
        /// Reads the flag once, when the type is first used.
        /// </summary>
        static NetworkDeploymentsCreator()
        {
            _isLogScript = SelbeLix.WAP.Common.Utils.IsLogScript;
        }

        public NetworkDeploymentsCreator()
        {

        }

        /// <summary>
        /// Returns the deployment entities in the same order as Inputs. With no inputs, SaveChanges
        /// still runs and an empty list is returned.
        /// </summary>
        public ICollection<IDeploymentData> CreateNetworkDeployments(IVConnectRepositoryFactory repositoryFactory, CreateNetworkDeploymentParams deploymentParams)
        {
            var subscriptionId = deploymentParams.SubscriptionId;

            var deploymentDataList = new List<IDeploymentData>();
            var resourceConfigList = new List<IResourceConfigData>();

            using (var repository = repositoryFactory.Create())
            {
                foreach (var input in deploymentParams.Inputs)
                {
                    // The operation template is always looked up as a VSphere connection type, per
                    // input connection.
                    var opTemplate = repository.GetOperationTemplatesDir(input.ConnectionId, ConnectionTypeEnum.VSphere);

                    var resourceConfig = deploymentParams.CreateResourceConfigFn(subscriptionId, input, deploymentParams.UserName, repositoryFactory);
                    resourceConfigList.Add(resourceConfig);

                    // The same ResourceTemplateId is used on every pass, so each deployment shares
                    // one resource template.
                    var resourceTemplateData = repository.GetResourceTemplate(deploymentParams.ResourceTemplateId);

                    var templateDef = repository.GetVMTemplateDef(input.NetworkTemplateId);
                    // The repository is passed as the operations context, so the new deployment
                    // stays pending on it until the SaveChanges below.
                    var deploymentData = deploymentParams.AddNetworkDeploymentFn(deploymentParams.UserName, resourceConfig, opTemplate, false, (IOperationsDBContext)repository, input.NetworkTemplateId, deploymentParams.ResourceTemplateId, resourceTemplateData, templateDef);
                    deploymentDataList.Add(deploymentData);
                }

                try
                {
                    repository.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Every configuration built in this call is marked failed, even the ones whose
                    // entries may not have caused the error. The failed batch's deployment entries
                    // are detached first, so SaveChanges writes only the failure state.
                    foreach (var deploymentData in deploymentDataList)
                        ((IOperationsDBContext)repository).Entry(deploymentData).State = EntityState.Detached;
                    // The two lists grow together, one entry per input, so every detached
                    // deployment has a configuration here.
                    foreach (var builtConfig in resourceConfigList)
                    {
                        // The configuration is built through a context of its own, so this
                        // repository's copy of it is the one marked and saved.
                        var resourceConfig = repository.GetResourceConfig(builtConfig.Id);
                        resourceConfig.CurrentState = ResourceConfigState.Error;
                        resourceConfig.LastOperationMessage = "Failed to create NetworkDeployment entry. Error " + ex.Message;
                        resourceConfig.LastOperationTime = DateTime.UtcNow;
                        // Each configuration is saved on its own, so a failure partway through
                        // leaves the earlier ones already marked Error.
                        repository.SaveChanges();
                    }

                    // Both lists are empty only when there were no inputs; then the save error is
                    // swallowed and an empty list is returned.
                    if (resourceConfigList.Count > 0)
                        throw;
                }

                return deploymentDataList;
            }
        }

        /// <summary>
        /// The last two parameters are optional and default to null.
        /// </summary>
        public delegate IDeploymentData AddNetworkDeploymentDelegate(string userName, IResourceConfigData resourceConfig, string opTemplate,
            bool isOperationsTemplateJson, IOperationsDBContext operationsDbContext, 
            int networkTemplateId, long resourceTemplateId,
            IResourceTemplateData networkResourceTemplateData = null, IVSphereVMTemplateDefData templateDef = null);

        public delegate IResourceConfigData CreateResourceConfigDelegate(string subscriptionId, NetworkInput input, string userName, IVConnectRepositoryFactory repositoryFactory);
    }
}
