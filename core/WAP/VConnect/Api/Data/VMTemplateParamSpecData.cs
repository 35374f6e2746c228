/*
 * Joins a VM template definition to a parameter spec in VMTemplateParamSpec, one row per pairing,
 * through the VMTemplateId and ParamSpecId foreign keys. IVMTemplateParamSpecData sees the two
 * navigation properties only as IVMTemplateDefData and IParamSpecData. These explicit read-only
 * implementations return the concrete entities.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("VMTemplateParamSpec")]
    public class VMTemplateParamSpecData : IVMTemplateParamSpecData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public int VMTemplateId { get; set; }

        public int ParamSpecId { get; set; }

        [ForeignKey("VMTemplateId")]
        public virtual VMTemplateDefData VMTemplateDef { get; set; }
        [ForeignKey("ParamSpecId")]
        public virtual ParamSpecData ParamSpec { get; set; }

        /// <summary>
        /// NotMapped keeps this interface view out of the mapping. It returns the same object as
        /// the concrete VMTemplateDef property.
        /// </summary>
        [NotMapped]
        IVMTemplateDefData IVMTemplateParamSpecData.VMTemplateDef
        {
            get { return VMTemplateDef; }
        }

        [NotMapped]
        IParamSpecData IVMTemplateParamSpecData.ParamSpec
        {
            get { return ParamSpec; }
        }

        public VMTemplateParamSpecData()  : base()
        {
        }

        public VMTemplateParamSpecData(IVMTemplateParamSpecData data) : this()
        {
            SelbeLix.Operations.Common.DataMapper.Map(data, this);
        }
    }
}
