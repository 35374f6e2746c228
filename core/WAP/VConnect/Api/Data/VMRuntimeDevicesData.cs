using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// VMDeviceData represents a Device of a VM managed by VConnect VSphere Provider stored in VSphere
    /// VConnect cloud configuration database (PersistenceSqlDB).
    /// </summary>
    [Table("VMRuntimeDevices")]
    public class VMRuntimeDevicesData : DataWithCustomPropertiesBase, IVMRuntimeDevicesData, IVMRuntimeDevices
    {
        /// <summary>
        /// Gets or sets the unique VConnect ID for the disk.
        /// </summary>
        /// <remarks>
        /// This is unique identifier of a VM disk across all VConnect resources and only
        /// used inside the VConnect database.
        /// </remarks>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id
        {
            get;
            set;
        }
        
        /// <summary>
        /// Navigational Property defining the many-to-one relation, wherein many VM Config Devices can be associated with one VM Runtime
        /// </summary>
        public int VMConfigDataId
        { get; set; }

        /// <summary>
        /// The foreign key column is VMConfigDataId because VMRuntimeData is keyed by its VM
        /// config's id. Each device therefore hangs off the runtime row that shares the VM config
        /// key.
        /// </summary>
        [ForeignKey("VMConfigDataId")]
        public virtual VMRuntimeData VMRuntime
        { get; set; }

        /// <summary>
        /// Name of the Device
        /// </summary>
        [MaxLength(300)]
        public string DeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the the type of the device.
        /// </summary>
        [MaxLength(300)]
        public string DeviceType
        {
            get;
            set;
        }

        public VMRuntimeDevicesData()
        {
        }

        public VMRuntimeDevicesData(IVMRuntimeDevicesData data)
            : this()
        {
            // Copies the contract's members onto this instance.
            DataMapper.Map<IVMRuntimeDevicesData, VMRuntimeDevicesData>(data, this);
        }
    }
}
