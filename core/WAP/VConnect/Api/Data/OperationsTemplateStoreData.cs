/*
 * Entity for a stored operations template in the OperationsTemplateStore table. It is keyed by a
 * database-generated OperationTemplateId and holds a name, template JSON, a path and nullable
 * created and updated times. The deployment template entities point at it by that id.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("OperationsTemplateStore")]
    public class OperationsTemplateStoreData: IOperationsTemplateStoreData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int OperationTemplateId { get; set; }

        public string Name { get; set; }

        public DateTime? CreatedTime { get; set; }

        public DateTime? UpdatedTime { get; set; }

        public string TemplateJson { get; set; }

        public string TemplatePath { get; set; }

        public OperationsTemplateStoreData() { }

        public OperationsTemplateStoreData(IOperationsTemplateStoreData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
