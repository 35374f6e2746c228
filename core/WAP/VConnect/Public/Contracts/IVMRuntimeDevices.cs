namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System.Collections.Generic;

    /// <summary>
    /// IVMRuntimeDevices.
    /// </summary>
    public interface IVMRuntimeDevices
    {
        /// <summary>
        /// Id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets VMConfigDataId.
        /// </summary>
        int VMConfigDataId { get; set; }

        /// <summary>
        /// Gets or sets DeviceName.
        /// </summary>
        string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets DeviceType.
        /// </summary>
        string DeviceType { get; set; }
    }

    /// <summary>
    /// Public interface for VMRuntimeDevicesData.
    /// </summary>
    public interface IVMRuntimeDevicesData : IVMRuntimeDevices
    {
        /// <summary>
        /// Gets or sets CustomPropertiesString.
        /// </summary>
        string CustomPropertiesString { get; set; }

        /// <summary>
        /// Get custom properties.
        /// </summary>
        /// <returns>Dictionary of properties.</returns>
        Dictionary<string, string> GetCustomProperties();
    }
}
