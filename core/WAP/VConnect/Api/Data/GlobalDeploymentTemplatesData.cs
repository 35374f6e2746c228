/*
 * Entity that assigns a stored operations template to a deployment template type without any
 * connection, unlike ConnectionDeploymentTemplatesData. OperationTemplateId is the foreign key
 * behind the virtual OperationsTemplate navigation.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("GlobalDeploymentTemplates")]
    public class GlobalDeploymentTemplatesData : IGlobalDeploymentTemplatesData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public DeploymentTemplateTypeEnum DeploymentTemplateType { get; set; }

        public int OperationTemplateId { get; set; }
        /// <summary>
        /// The ForeignKey name must match the OperationTemplateId property exactly, or Entity
        /// Framework will not pair the two.
        /// </summary>
        [ForeignKey("OperationTemplateId")]
        public virtual OperationsTemplateStoreData OperationsTemplate { get; set; }

        public GlobalDeploymentTemplatesData() { }

        public GlobalDeploymentTemplatesData(IGlobalDeploymentTemplatesData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
