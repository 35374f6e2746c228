/*
 * Turns a named cloud template into stored VM configuration records for a vConnect provider.
 * Execute checks that the context holds a VConnectCloudProvider and a CloudTemplate of the given
 * name, and returns a failure result if either check fails. For each role it then stages one
 * VMConfigData per instance in the provider's data context and saves them together.
 * DeploymentTemplateName selects the template, and TenantResourcePoolName becomes each record's
 * SubscriptionId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Common;

namespace SelbeLix.WAP.VConnect.CafeTasks
{
    /// <summary>
    /// The class to
    /// Create VMs
    /// </summary>
    public class VConnectCloudTemplateDeployTask : Cafe.Common.CloudTaskFlow.TaskImplBase
    {

        /// <summary>
        /// Provides a zero-param constructor
        /// </summary>
        /// <param name="taskName">The name to assign for this task (optional)</param>
        public VConnectCloudTemplateDeployTask(string taskName = null)
            : base(new CafeTask(typeof(VConnectCloudTemplateDeployTask).Name, taskName))
        {
            Flatten();
        }

        /// <summary>
        /// Provides a constructor for deserialization
        /// </summary>
        public VConnectCloudTemplateDeployTask(CafeTask task) : base(task)
        {
        }

        /// <summary>
        /// Backing field for DeploymentTemplateName; it is set through the property so that the
        /// change notification fires.
        /// </summary>
        private string deploymentTemplateName;

        [TaskParameterMetadata(Description = "TemplateName")]
        public string DeploymentTemplateName
        {
            get { return deploymentTemplateName; }
            set
            {
                deploymentTemplateName = value;
                // The string passed must match the property name exactly, or listeners keyed on
                // that name will not see the change.
                NotifyPropertyChanged("DeploymentTemplateName");
            }
        }

        private string tenantResourcePoolName;

        [TaskParameterMetadata(Description = "Tenant Resource Pool name")]
        public string TenantResourcePoolName
        {
            get { return tenantResourcePoolName; }
            set
            {
                tenantResourcePoolName = value;
                NotifyPropertyChanged("TenantResourcePoolName");
            }
        }

        private string deploymentName;

        [TaskParameterMetadata(Description = "Deployment Name")]
        public string DeploymentName
        {
            get { return deploymentName; }
            set
            {
                deploymentName = value;
                NotifyPropertyChanged("DeploymentName");
            }
        }

        /// <summary>
        /// Wrong input gives a failure result rather than an exception; on success one VMConfigData
        /// per role instance has been saved, and the result is Completed.
        /// </summary>
        public override Cafe.Common.CloudTaskFlow.TaskResult Execute(Cafe.Common.CloudTaskFlow.ExecutionContext context)
        {
            var vconnectProvider = context.CloudProvider as VConnectCloudProvider;
            // Only a VConnectCloudProvider has the DataContext and Connection used below, so any
            // other provider type stops the task before the template lookup.
            if (vconnectProvider == null)
            {
                return new Cafe.Common.CloudTaskFlow.TaskResult
                {
                    TaskName = TaskFlowTask.Name,
                    Status = ExecutionStatus.CompletedWithFailure,
                    Error = "Invalid cloud provider type : " + context.CloudProvider.GetType().Name + ", " + typeof(VConnectCloudProvider).Name + " expected"
                };
            }

            // The template is looked up by DeploymentTemplateName and cast with "as", so a missing
            // template or one of another type leaves this null and ends the task as a failure.
            var deploymentTemplate = context.GetTemplate(DeploymentTemplateName) as CloudTemplate;
            if (deploymentTemplate == null)
            {
                return new Cafe.Common.CloudTaskFlow.TaskResult
                {
                    TaskName = TaskFlowTask.Name,
                    Status = ExecutionStatus.CompletedWithFailure,
                    Error = "Template " + DeploymentTemplateName + " not found or not a " + typeof(CloudTemplate).Name
                };
            }

            var vms = new List<IVMConfigData>();
            foreach (var role in deploymentTemplate.Roles)
            {
                // Each instance's index is appended to the role's ComputerNamePrefix, so prefix
                // "web" with InstanceCount 3 gives web0, web1 and web2; a count of zero adds
                // nothing for that role.
                for (int i = 0; i < role.InstanceCount; i++)
                {
                    // The size is found by matching InstanceSize against the names of the data
                    // context's compute instances, taking the first match; both lookups repeat for
                    // every instance, though they depend only on the role.
                    var size = vconnectProvider.DataContext.ComputeInstances.FirstOrDefault(ins => ins.Name == role.InstanceSize);
                    var vmTemplate = vconnectProvider.DataContext.GetVMTemplateDef(role.VMTemplate);
                    // Each record starts Uninitialized with desired state Present, carries the
                    // provider connection's id and type, and uses the tenant resource pool name as
                    // its subscription id.
                    var vmConfigData = new VMConfigData
                    {
                        ComputeInstanceId = size.Id,
                        ConnectionId = vconnectProvider.Connection.ConnectionId,
                        ConnectionType = vconnectProvider.Connection.ConnectionType,
                        CreateTime = DateTime.UtcNow,
                        CurrentState = ResourceConfigState.Uninitialized,
                        VMTemplateId = vmTemplate.VMTemplateId,
                        VMName = role.Config.ComputerNamePrefix + i,
                        SubscriptionId = TenantResourcePoolName,
                        DesiredState = ResourceConfigState.Present,
                        LastConfigUpdatedTime = DateTime.UtcNow,
                        LastOperationTime = DateTime.UtcNow,
                    };

                    vms.Add(vmConfigData);

                    // Adding to VMConfigDatas only stages the record; nothing is stored until
                    // SaveChanges below.
                    vconnectProvider.DataContext.VMConfigDatas.Add(vmConfigData);
                }
            }

            // SaveChanges runs once, after every role has been processed, so an exception inside
            // the loop means it is never reached.
            vconnectProvider.DataContext.SaveChanges();


            return new Cafe.Common.CloudTaskFlow.TaskResult
            {
                TaskName = TaskFlowTask.Name,
                Status = ExecutionStatus.Completed
            };
        }

    }
}
