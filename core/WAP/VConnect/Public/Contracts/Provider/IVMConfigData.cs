/*
 * Extends IVMConfig with a unique id and template parameter values as a string. It also adds the
 * linked compute instance, a row version, an optional resource group and tags. Custom properties
 * can be read or written singly, in bulk or as a dictionary.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines a simple virtual machine resource configuration contract.
    /// </summary>
    public interface IVMConfigData : IVMConfig
    {
        string UniqueId { get; set; }

        string TemplateDefParamValuesString { get; set; }

        IComputeInstanceData ComputeInstance { get; }

        byte[] RowVersion { get; set; }

        Dictionary<string, string> GetCustomProperties(bool isEncrypted, string protectPurpose = null);

        string GetCustomProperty(string name);

        void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null);

        void SetCustomProperties(Dictionary<string, string> ep, bool isEncrypted = false, string protectPurpose = null);

        /// <summary>
        /// Nullable here, while IResourceConfigData.ResourceGroupId is a plain long.
        /// </summary>
        long? ResourceGroupId { get; set; }

        IEnumerable<IVMConfigTag> GetTags();
    }
}
