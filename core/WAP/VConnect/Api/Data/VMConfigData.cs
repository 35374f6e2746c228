using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// VMConfigData represents the configuration of an VM managed by VConnect VSphere Provider stored in VSphere
    /// VConnect cloud configuration database (PersistenceSqlDB).
    /// </summary>
    [Table("VMConfigs")]
    public class VMConfigData : DataWithCustomPropertiesBase, IVSphereVMConfigData
    {
        /// <summary>
        /// The fields for the obsolete properties below mirror custom properties of the same name,
        /// so old callers and the custom-property API see the same value.
        /// </summary>
        private string _resourcePoolName;
        private string _folderName;
        private string _vmPathName;

        /// <summary>
        /// Gets or sets the unique VConnect ID for the VM.
        /// </summary>
        /// <remarks>
        /// This is unique identifier of a VM configuration across all VConnect resources and only
        /// used inside the VConnect database.
        /// </remarks>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the ID of the WAP subscription associated the this VM resource.
        /// </summary>
        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the name of this VM as chosen by the user.
        /// </summary>
        public string VMName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of this VM on the hypervisor (VMware).
        /// </summary>
        /// <remarks>
        /// On VSphere provider, UniqueId is equal to MOR ID of VM.
        /// </remarks>
        [MaxLength(200)]
        public string UniqueId { get; set; }

        public int? VMTemplateId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastConfigUpdatedTime { get; set; }

        public DateTime LastOperationTime { get; set; }
        public string LastOperationMessage { get; set; }
        public long LastOperationId { get; set; }

        public ResourceConfigState CurrentState { get; set; }
        public ResourceConfigState DesiredState { get; set; }
        public ResourceConfigOperationStatus OperationStatus { get; set; }

        /// <summary>
        /// Specify id of the VConnect connection this VM belongs to.
        /// </summary>
        public int ConnectionId { get; set; }

        /// <summary>
        /// The foreign key for ComputeInstance; it is a non-nullable int, so every VM config must
        /// reference a compute instance.
        /// </summary>
        public int ComputeInstanceId { get; set; }

        [ForeignKey("ComputeInstanceId")]
        public virtual ComputeInstanceData ComputeInstance { get; set; }

        /// <remarks>
        /// One-to-one relation with VMRuntimeData
        /// </remarks>
        public virtual VMRuntimeData VMRuntime { get; set; }

        /// <summary>
        /// The platform user id of the user creating the VM.
        /// </summary>
        public string CreatedByUser { get; set; }

        /// <summary>
        /// The platform user id of the user updating the VM .
        /// </summary>
        public string UpdatedByUser { get; set; }

        /// <summary>
        /// Gets/Sets string containing comma seperated VM Template Deployment Parameters and their values as passed by user.
        /// </summary>
        public string TemplateDefParamValuesString
        {
            get;
            set;
        }

        [Obsolete("Use GetCustomProperty or SetCustomProperty")]
        public string ResourcePoolName
        {
            get
            {
                return _resourcePoolName;
            }
            set
            {
                // Writes the custom property first and then the field. Calling base here skips the
                // override, which would otherwise set the field a second time.
                base.SetCustomProperty("ResourcePoolName", value, false, null);
                _resourcePoolName = value;
            }
        }

        [MaxLength(128)]
        [Obsolete("Use GetCustomProperty or SetCustomProperty")]
        public string FolderName
        {
            get
            {
                return _folderName;
            }
            set
            {
                base.SetCustomProperty("FolderName", value, false, null);
                _folderName = value;
            }
        }

        [Obsolete("Use GetCustomProperty or SetCustomProperty")]
        public string VMPathName
        {
            get
            {
                return _vmPathName;
            }
            set
            {
                base.SetCustomProperty("VMPathName", value, false, null);
                _vmPathName = value;
            }
        }
        /// <summary>
        /// List of Tags support by VM Config.
        /// </summary>
        public virtual ICollection<VmConfigTagData> Tags
        {
            get;
            set;
        }


        /// <summary>
        /// Id of the Resource Group to which this VM is assigned.
        /// </summary>
        public long? ResourceGroupId
        {
            get;
            set;
        }

        /// <summary>
        /// Navigation Property representing the Resource Group object the VM is assigned too.
        /// </summary>
        [ForeignKey("ResourceGroupId")]
        public virtual ResourceGroupData ResourceGroup
        {
            get
            {
                return _resourceGroup;
            }
            set
            {
                // A resource group may only be attached when its SubscriptionId equals this VM's.
                // Assigning null is always allowed and detaches the group.
                if (value != null && value.SubscriptionId != SubscriptionId)
                {
                    throw new InvalidOperationException(string.Format("Resource Group '{0} (Id: {1})' with Subscription Id: '{2}' can not be assigned to VM '{3} (Id: {4})' with Subscription Id: '{5}' as they both belong to different subscriptions.",
                        value.Name, value.Id, value.SubscriptionId, VMName, Id, SubscriptionId));
                }
                _resourceGroup = value;
            }
        }

        /// <summary>
        /// Used for concurrency control on the row.
        /// </summary>
        public byte[] RowVersion { get; set; }

        private ResourceGroupData _resourceGroup;

        /// <summary>
        /// Gets or sets the <see cref="ConnectionTypeEnum"/> of this VM.
        /// </summary>
        public ConnectionTypeEnum? ConnectionType
        {
            get
            {
                // The getter never returns null; an unset value reads as Unknown, so
                // ConnectionType.Value cannot throw.
                return _connectionTypeValue ?? ConnectionTypeEnum.Unknown;
            }
            set
            {
                _connectionTypeValue = value;
            }
        }

        private ConnectionTypeEnum? _connectionTypeValue;

        public string ConnectionTypeString
        {
            get
            {
                return ConnectionType.ToString();
            }
            set
            {
                // Null or unparsable text is ignored and leaves the current connection type
                // unchanged.
                if (value != null)
                {
                    ConnectionTypeEnum typeValue;

                    if (Enum.TryParse(value, out typeValue))
                    {
                        // Assignment only happens when the value differs, so re-reading the same
                        // value does not touch the property.
                        if (ConnectionType != typeValue)
                        {
                            ConnectionType = typeValue;
                        }
                    }
                }
            }
        }

        #region Implement Provider IVMConfigData
        [NotMapped]
        IComputeInstanceData IVMConfigData.ComputeInstance
        {
            get { return ComputeInstance; }
        }

        [NotMapped]
        ConnectionTypeEnum IVMConfig.ConnectionType
        {
            // Safe to unwrap because the getter substitutes Unknown for null.
            get { return ConnectionType.Value; }
            set { ConnectionType = value; }
        }

        [NotMapped]
        IVSphereVMRuntimeData IVSphereVMConfigData.VMRuntime
        {
            get { return VMRuntime; }
        }

        #endregion

        public VMConfigData()
        {
        }

        public VMConfigData(IVSphereVMConfigData data)
            : this()
        {
            DataMapper.Map<IVSphereVMConfigData, VMConfigData>(data, this);
        }

        public VMConfigData(IVMConfigData data)
            : this()
        {
            // The vSphere mapping is preferred when the runtime object supports it, so that
            // vSphere-specific members are copied as well.
            var vSphereVMConfigData = data as IVSphereVMConfigData;
            if (vSphereVMConfigData != null)
            {
                DataMapper.Map<IVSphereVMConfigData, VMConfigData>(vSphereVMConfigData, this);
            }
            else
            {
                DataMapper.Map<IVMConfigData, VMConfigData>(data, this);
            }
        }

        /// <summary>
        /// Returns the text between a leading bracket and the first ']'. For example, "[ds1]
        /// vm/vm.vmx" gives "ds1".
        /// </summary>
        public string GetVMPathDataStoreName()
        {
            string vmPathName = GetCustomProperty("VMPathName");
            if (String.IsNullOrWhiteSpace(vmPathName))
            {
                return null;
            }

            var index = vmPathName.IndexOf("]");
            // When ']' is missing or is the first character, the method returns null instead of an
            // empty or broken substring.
            if (index > 0)
            {
                // The code assumes the first character is '['. Whatever character is there is
                // skipped without checking.
                return vmPathName.Substring(1, index - 1);
            }

            return null;
        }

        /// <summary>
        /// A non-empty stored custom property takes precedence. For the three legacy names, the
        /// method falls back to the mirrored fields. All other names return null.
        /// </summary>
        public override string GetCustomProperty(string name)
        {
            if (!String.IsNullOrEmpty(base.GetCustomProperty(name)))
            {
                return base.GetCustomProperty(name);
            }
            if (name.Equals("ResourcePoolName", StringComparison.OrdinalIgnoreCase))
            {
                return ResourcePoolName;
            }
            if (name.Equals("FolderName", StringComparison.OrdinalIgnoreCase))
            {
                return FolderName;
            }
            if (name.Equals("VMPathName", StringComparison.OrdinalIgnoreCase))
            {
                return VMPathName;
            }
            return null;
        }

        public override Dictionary<string, string> GetCustomProperties(bool isEncrypted, string protectPurpose = null)
        {
            return base.GetCustomProperties(isEncrypted, protectPurpose);
        }
        public override void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null)
        {
            // The name checks ignore case and keep the legacy fields in step before the value is
            // stored through the base class.
            if (name.Equals("ResourcePoolName", StringComparison.OrdinalIgnoreCase))
            {
                _resourcePoolName = value;
            }
            if (name.Equals("FolderName", StringComparison.OrdinalIgnoreCase))
            {
                _folderName = value;
            }
            if (name.Equals("VMPathName", StringComparison.OrdinalIgnoreCase))
            {
                _vmPathName = value;
            }
            base.SetCustomProperty(name, value, isEncrypted, protectPurpose);
        }

        public override void SetCustomProperties(Dictionary<string, string> ep, bool isEncrypted = false, string protectPurpose = null)
        {
            base.SetCustomProperties(ep, isEncrypted, protectPurpose);
        }

        public IEnumerable<IVMConfigTag> GetTags()
        {
            return Tags;
        }
    }
}
