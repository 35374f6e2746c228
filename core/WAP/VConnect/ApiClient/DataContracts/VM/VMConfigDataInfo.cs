/*
 * Carries a VM config record to callers and implements IVMConfig. It is built empty, or filled
 * from IVMConfigData by DataMapper after the empty constructor has run. Besides identity,
 * connection, compute instance and template values, it holds the current and desired state, the
 * status and id of the last operation, and timestamps. The trailing group of properties describes
 * one workflow step, with its operation id, parameters, step id and step name.
 */
using System;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class VMConfigDataInfo : IVMConfig
    {
        public int Id { get; set; }

        public string VMName { get; set; }

        public string SubscriptionId { get; set; }

        public int? VMTemplateId { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public int ComputeInstanceId { get; set; }

        public string CustomPropertiesString { get; set; }

        public ResourceConfigState CurrentState { get; set; }

        public ResourceConfigState DesiredState { get; set; }

        public ResourceConfigOperationStatus OperationStatus { get; set; }

        public long LastOperationId { get; set; }

        public string LastOperationMessage { get; set; }

        public string UpdatedByUser { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastConfigUpdatedTime { get; set; }

        public DateTime LastOperationTime { get; set; }

        public string UniqueId { get; set; }

        public string TemplateDefParamValuesString { get; set; }

        public IComputeInstanceData ComputeInstance { get; set; }

        /// <summary>
        /// Kept as raw bytes and carried through unchanged with the rest of the record.
        /// </summary>
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Here the resource group id is a nullable long, while the VM update and delete inputs use
        /// int, so values must be converted between them.
        /// </summary>
        public long? ResourceGroupId { get; set; }

        // A workflow step that creates the VM config.
        public string Name { get; set; }
        /// <summary>
        /// Together with Name, these four properties describe the step rather than the VM itself.
        /// </summary>
        public CustomCommandOperationId OperationId { get; set; }
        public CustomCommandParametersDataWithNameValue Parameters { get; set; }
        public int StepId { get; set; }
        public string StepName { get; set; }

        public VMConfigDataInfo()
        {
        }

        /// <summary>
        /// Chaining to this() runs the empty constructor before DataMapper copies the record into
        /// this instance.
        /// </summary>
        public VMConfigDataInfo(IVMConfigData data) : this()
        {
            DataMapper.Map<IVMConfigData, VMConfigDataInfo>(data, this);
        }
    }
}
