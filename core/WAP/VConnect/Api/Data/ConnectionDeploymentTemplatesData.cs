/*
 * Entity linking one platform connection to one stored operations template for a given deployment
 * template type. ConnectionId and OperationTemplateId are the foreign keys to
 * PlatformConnectionData and OperationsTemplateStoreData, and the virtual navigation properties
 * let Entity Framework load those rows.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("ConnectionDeploymentTemplates")]
    public class ConnectionDeploymentTemplatesData : IConnectionDeploymentTemplateData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string ConnectionType { get; set; }

        public int ConnectionId { get; set; }

        [ForeignKey("ConnectionId")]
        public virtual PlatformConnectionData PlatformConnection { get; set; }

        public DeploymentTemplateTypeEnum DeploymentTemplateType { get; set; }

        public int OperationTemplateId { get; set; }
        
        [ForeignKey("OperationTemplateId")]
        public virtual OperationsTemplateStoreData OperationsTemplate { get; set; }
    
        /// <summary>
        /// Leaves every field at its default, because this entity has no timestamp that needs a
        /// SQL-safe value.
        /// </summary>
        public ConnectionDeploymentTemplatesData() { }

        public ConnectionDeploymentTemplatesData(IConnectionDeploymentTemplateData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
