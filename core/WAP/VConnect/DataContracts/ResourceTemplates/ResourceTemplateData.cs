/*
 * Maps one row of the ResourceTemplates table for Entity Framework, through the Table and Key
 * attributes. The template body and its parameters are kept as JSON text. Type and scope are kept
 * both as enums and as strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// A stored resource template (row of ResourceTemplates). The enum values are kept beside their
    /// text forms in TemplateTypeString and ScopeString.
    /// </summary>
    [Table("ResourceTemplates")]
    public class ResourceTemplateData : IResourceTemplateInfo, IResourceTemplateData
    {
        /// <summary>
        /// Database identity key: the value is assigned by the database on insert, not by the
        /// caller.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string Name { get; set; }

        public string ResourceTemplateJson { get; set; }

        public string TemplateParametersJson { get; set; }

        public ResourceTemplateType TemplateType { get; set; }

        public string TemplateTypeString { get; set; }

        public ResourceTemplateScopeType Scope { get; set; }

        public string ScopeString { get; set; }

        /// <summary>
        /// Read together with Scope to identify what the template is scoped to.
        /// </summary>
        public string ScopeId { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Both timestamps are nullable, so a row may carry no creation or update time.
        /// </summary>
        public DateTime? CreatedDateTime { get; set; }

        public DateTime? UpdatedDateTime { get; set; }
    }
}
