namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Output / Input parameter specification for an operation.
    /// </summary>
    public interface IParamSpecData
    {
        /// <summary>
        /// Identity for this data.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Name of this spec.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// JSON that needs to be parsed to ParamSpecDefinition.
        /// </summary>
        string ParamDefJson { get; set; }

        /// <summary>
        /// How the outputs of this paramspec applicable only for global or admins.
        /// </summary>
        SpecScopeType Scope { get; set; }

        /// <summary>
        /// Scope in string format.
        /// </summary>
        string ScopeString { get; set; }

        /// <summary>
        /// The scopeid, which is a tenant individual subscription id.
        /// </summary>
        string ScopeId { get; set; }

        /// <summary>
        /// Connection type hint to the UI on the connection type
        /// that this wizard belongs to.
        /// </summary>
        string ConnectionTypeHint { get; set; }

        /// <summary>
        /// Gets or sets the os type hint to UI, which allows UI to display the correct OS specific UI elements.
        /// </summary>
        string OsTypeHint { get; set; }

        /// <summary>
        /// Gets or sets the VM template hint to UI, which allows UI to display the correct OS specific UI elements.
        /// </summary>
        string VMTemplateHint { get; set; }
    }
}
