namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

    /// <summary>
    /// Public interface for VMTemplateParamSpecData.
    /// </summary>
    public interface IVMTemplateParamSpecData
    {
        /// <summary>
        /// Id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// VMTemplateId.
        /// </summary>
        int VMTemplateId { get; set; }

        /// <summary>
        /// ParamSpecId.
        /// </summary>
        int ParamSpecId { get; set; }

        /// <summary>
        /// VMTemplateDef.
        /// </summary>
        IVMTemplateDefData VMTemplateDef { get; }

        /// <summary>
        /// ParamSpec.
        /// </summary>
        IParamSpecData ParamSpec { get; }
    }
}
