/*
 * Puts a VM configuration record's values behind one object along with a business unit. VM name,
 * subscription id, VM id and business unit are copied once in the constructor and do not follow
 * later changes. Most other properties read and write straight through to the wrapped
 * IVMConfigData, many through a cast to IVMConfig. A set on those properties therefore changes the
 * caller's configuration record, not a copy held here.
 */
using System;
using System.Collections.Generic;




using SelbeLix.WAP.VConnect.Public.Contracts;

using SelbeLix.WAP.VConnect.Public.Contracts.Provider;


namespace SelbeLix.WAP.VConnect.DataContracts.Email
{
    public class VMReplacementTokens
    {
        /// <summary>
        /// Assigned only by the constructor and dereferenced by every pass-through property, so it
        /// must be non-null; the constructor already reads vmConfig before storing it.
        /// </summary>
        private IVMConfigData _vmConfig { get; set; }

        public string VMName { get; set; }

        public string SubscriptionId { get; set; }

        public string VMId { get; set; }

        public string ExtendedExpirationMonth { get; set; }

        public string NewVmExpiryDate { get; set; }

        public string RemainingVmExpiryDays { get; set; }

        public string RemainingVmDecommissionDays { get; set; }

        public string BusinessUnit { get; set; }

        /// <summary>
        /// Reads the live value from the wrapped config, while VMId keeps the value copied at
        /// construction, so after a set here the two can differ.
        /// </summary>
        public string UniqueId
        {
            get { return _vmConfig.UniqueId; }

            set 
            {
                _vmConfig.UniqueId = value;
            }
        }

        /// <summary>
        /// Read-only pass-through; there is no setter.
        /// </summary>
        public IComputeInstanceData ComputeInstance
        {
            get { return _vmConfig.ComputeInstance; }
        }

        public long? ResourceGroupId
        {
            get 
            {
                return _vmConfig.ResourceGroupId;
            }
            set 
            {
                _vmConfig.ResourceGroupId = value;
            }
        }

        /// <summary>
        /// Each of these casts the stored IVMConfigData to IVMConfig on every access, so the object
        /// given to the constructor must also implement IVMConfig or the first access throws
        /// InvalidCastException.
        /// </summary>
        public int Id { get => ((IVMConfig)_vmConfig).Id; set => ((IVMConfig)_vmConfig).Id = value; }
        public int? VMTemplateId { get => ((IVMConfig)_vmConfig).VMTemplateId; set => ((IVMConfig)_vmConfig).VMTemplateId = value; }
        public int ConnectionId { get => ((IVMConfig)_vmConfig).ConnectionId; set => ((IVMConfig)_vmConfig).ConnectionId = value; }
        public ConnectionTypeEnum ConnectionType { get => ((IVMConfig)_vmConfig).ConnectionType; set => ((IVMConfig)_vmConfig).ConnectionType = value; }
        public int ComputeInstanceId { get => ((IVMConfig)_vmConfig).ComputeInstanceId; set => ((IVMConfig)_vmConfig).ComputeInstanceId = value; }
        public string CustomPropertiesString { get => ((IVMConfig)_vmConfig).CustomPropertiesString; set => ((IVMConfig)_vmConfig).CustomPropertiesString = value; }
        public ResourceConfigState CurrentState { get => ((IVMConfig)_vmConfig).CurrentState; set => ((IVMConfig)_vmConfig).CurrentState = value; }
        public ResourceConfigState DesiredState { get => ((IVMConfig)_vmConfig).DesiredState; set => ((IVMConfig)_vmConfig).DesiredState = value; }
        public ResourceConfigOperationStatus OperationStatus { get => ((IVMConfig)_vmConfig).OperationStatus; set => ((IVMConfig)_vmConfig).OperationStatus = value; }
        public long LastOperationId { get => ((IVMConfig)_vmConfig).LastOperationId; set => ((IVMConfig)_vmConfig).LastOperationId = value; }
        public string LastOperationMessage { get => ((IVMConfig)_vmConfig).LastOperationMessage; set => ((IVMConfig)_vmConfig).LastOperationMessage = value; }
        public string UpdatedByUser { get => ((IVMConfig)_vmConfig).UpdatedByUser; set => ((IVMConfig)_vmConfig).UpdatedByUser = value; }
        public DateTime CreateTime { get => ((IVMConfig)_vmConfig).CreateTime; set => ((IVMConfig)_vmConfig).CreateTime = value; }
        public DateTime LastConfigUpdatedTime { get => ((IVMConfig)_vmConfig).LastConfigUpdatedTime; set => ((IVMConfig)_vmConfig).LastConfigUpdatedTime = value; }
        public DateTime LastOperationTime { get => ((IVMConfig)_vmConfig).LastOperationTime; set => ((IVMConfig)_vmConfig).LastOperationTime = value; }
        /// <summary>
        /// Unlike its neighbours, Tags is not forwarded to the config and stays null unless
        /// assigned.
        /// </summary>
        public List<IVMConfigTag> Tags { get; set; }

        /// <summary>
        /// businessUnit is taken only from the argument and defaults to null; it is never read from
        /// the config.
        /// </summary>
        public VMReplacementTokens(IVMConfigData vmConfig, string businessUnit = null)
        {
            VMName = vmConfig.VMName;

            SubscriptionId = vmConfig.SubscriptionId;

            VMId = vmConfig.UniqueId;
            
            _vmConfig = vmConfig;

            BusinessUnit = businessUnit;
        }

        /// <summary>
        /// Forwards the lookup to the wrapped config; what a missing name returns depends on that
        /// implementation.
        /// </summary>
        public string GetCustomProperty(string name)
        {
            return _vmConfig.GetCustomProperty(name);
        }
    }
}
