/*
 * Contract for a stored resource template record: its JSON body, scope, scope id and template
 * type, the last two held both as an enum and as a string, plus creator and nullable timestamps.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    using System;

    public interface IResourceTemplateInfo
    {
        long Id { get; set; }
        string Name { get; set; }
        string ResourceTemplateJson { get; set; }
        ResourceTemplateScopeType Scope { get; set; }
        string ScopeString { get; set; }
        ResourceTemplateType TemplateType { get; set; }
        string TemplateTypeString { get; set; }
        string ScopeId { get; set; }
        string CreatedBy { get; set; }
        DateTime? CreatedDateTime { get; set; }
        DateTime? UpdatedDateTime { get; set; }
    }
}
