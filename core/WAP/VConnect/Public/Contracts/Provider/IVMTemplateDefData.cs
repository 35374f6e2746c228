namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines a simple virtual machine template definition contract.
    /// </summary>
    public interface IVMTemplateDefData
    {
        /// <summary>
        /// A virtual machine template and the connection it provisions on.
        /// </summary>
        int VMTemplateId { get; set; }

        /// <summary>
        /// Gets and sets the name of this virtual machine template definition.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets and sets the displayable name for this virtual machine template.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets and sets a description for this virtual machine template.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether this virtual machine template definition is enabled or not.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets and sets the <see cref="OSPlatform"/> of this virtual machine template definition.
        /// </summary>
        OSPlatform Platform { get; set; }

        /// <summary>
        /// Serialized parameter definitions for the template.
        /// </summary>
        string TemplateParamDefString { get; set; }

        /// <summary>
        /// Whether template values are stored encrypted.
        /// </summary>
        bool IsEncrypted { get; set; }

        ConnectionTypeEnum ConnectionType { get; set; }

        int ConnectionId { get; set; }

        IConnectionData Connection { get; }

        /// <summary>
        /// Null when no UI template type is set.
        /// </summary>
        UITemplateType? TemplateType { get; set; }
    }
}
