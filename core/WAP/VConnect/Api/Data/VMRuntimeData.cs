using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// VMRuntimeData represents the state of an VM managed by VConnect VSphere Provider and VMware vCenter stored in VSphere
    /// VConnect cloud configuration database (PersistenceSqlDB).
    /// </summary>
    [Table("VMRuntimes")]
    public class VMRuntimeData : DataWithCustomPropertiesBase, IVSphereVMRuntimeData
    {
        /// <summary>
        /// These fields mirror the VMRuntimeHostName and VmMor custom properties so that the
        /// obsolete properties and the custom-property API agree.
        /// </summary>
        private string _vmRuntimeHostName;
        private string _vmMor;

        /// <summary>
        /// This is the same value as VMConfigDataId, to ensure if a record exists in both Vmconfig and Vm runtime then it MUST be a one to one relationship
        /// </summary>
        [Key]
        public int VMConfigDataId { get; set; }
        [ForeignKey("VMConfigDataId")]
        public virtual VMConfigData VMConfig { get; set; }

        /// <summary>
        /// Gets or sets the amount of memory allocated to the VM in MB
        /// </summary>
        public int ConfigMemoryMB { get; set; }

        /// <summary>
        /// Gets or sets the number of vCpu cores allocated to the VM
        /// </summary>
        public int ConfigNumCpu { get; set; }

        /// <summary>
        /// Gets the total memory currently being consumed by the VM in MB
        /// </summary>
        public long QuickStatUsedPrivateMemoryMB
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the VMs uptime in seconds
        /// </summary>
        public long QuickStatUptimeSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the current power state of the VM
        /// </summary>
        public ResourceRuntimeState RuntimePowerState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the current guest power state of the VM
        /// </summary>
        public string GuestGuestState
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true if the VM is ready to receive operations requests
        /// </summary>
        public bool GuestOperationsReady
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the guest OS family
        /// </summary>
        public string GuestFamily
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the guest OS full name
        /// </summary>
        public string GuestFullName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the VMs computer name
        /// </summary>
        public string ComputerName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the VMs IP address
        /// </summary>
        public string IpAddress
        {
            get;
            set;
        }

        public string VMId
        {
            get;
            set;
        }

        public int NumDisks
        {
            get;
            set;
        }

        public DateTime LastUpdatedTime
        {
            get;
            set;
        }

        public VirtualMachineToolsStatus ToolsStatus
        {
            get;
            set;
        }

        [Obsolete("Use GetExtendedProperty")]
        public string VMRuntimeHostName
        {
            get
            {
                return _vmRuntimeHostName;
            }
            set
            {
                base.SetCustomProperty("VMRuntimeHostName", value, false, null);
                _vmRuntimeHostName = value;
            }
        }

        [Obsolete("Use GetExtendedProperty")]
        public string VmMor
        {
            get
            {
                return _vmMor;
            }
            set
            {
                base.SetCustomProperty("VmMor", value, false, null);
                _vmMor = value;
            }
        }

        /// <summary>
        /// List of Devices in the VM 
        /// </summary>
        public virtual ICollection<VMRuntimeDevicesData> VMDevices
        {
            get;
            set;
        }

        #region Implement Provider IVMConfigRuntimeData

        // A runtime row is one VM, never a folder; backup jobs group it by the host it runs on.
        bool IVMRuntimeData.IsFolder { get { return false; } }
        string IVMRuntimeData.Name { get { return VMConfig?.VMName; } }
        string IVMRuntimeData.Location { get { return VMRuntimeHostName; } }

        IVMConfigData IVMRuntimeData.VMConfig
        {
            get { return VMConfig; }
        }

        #endregion

        public VMRuntimeData()
        {
            // The device list is initialized so that a newly created runtime never has a null
            // collection. When mapping is used, the mapper runs after this.
            VMDevices = new List<VMRuntimeDevicesData>();
        }

        public VMRuntimeData(IVSphereVMRuntimeData data)
            : this()
        {
            DataMapper.Map<IVSphereVMRuntimeData, VMRuntimeData>(data, this);
        }
        public VMRuntimeData(IVMRuntimeData data)
            : this()
        {
            // The vSphere mapping is preferred when the object supports it, so that
            // vSphere-specific members are copied as well.
            var vSphereVMRuntimeData = data as IVSphereVMRuntimeData;
            if (vSphereVMRuntimeData != null)
            {
                DataMapper.Map<IVSphereVMRuntimeData, VMRuntimeData>(vSphereVMRuntimeData, this);
            }
            else
            {
                DataMapper.Map<IVMRuntimeData, VMRuntimeData>(data, this);
            }
        }

        #region Implement Provider IVMConfigRuntimeData

        IEnumerable<IVMRuntimeDevicesData> IVMRuntimeData.VMDevices
        {
            get { return VMDevices; }
        }

        #endregion

        /// <summary>
        /// A non-empty stored custom property takes precedence; otherwise the legacy fields are
        /// returned for VmMor and VMRuntimeHostName.
        /// </summary>
        public override string GetCustomProperty(string name)
        {
            if (!String.IsNullOrEmpty(base.GetCustomProperty(name)))
            {
                return base.GetCustomProperty(name);
            }
            if (name.Equals("VmMor", StringComparison.OrdinalIgnoreCase))
            {
                return VmMor;
            }
            if (name.Equals("VMRuntimeHostName", StringComparison.OrdinalIgnoreCase))
            {
                return VMRuntimeHostName;
            }
            return null;
        }

        public override void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null)
        {
            if (name.Equals("VmMor", StringComparison.OrdinalIgnoreCase))
            {
                _vmMor = value;
            }
            if (name.Equals("VMRuntimeHostName", StringComparison.OrdinalIgnoreCase))
            {
                _vmRuntimeHostName = value;
            }
            // The flag and purpose passed in are not used here; runtime custom properties are
            // always stored unencrypted with no protection purpose.
            base.SetCustomProperty(name, value, false, null);
        }
    }
}
